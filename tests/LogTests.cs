/*
 * Tests Log against one shared temporary folder. The static constructor seeds that folder, points
 * Program.AppDataFolder at it and forces one flush, so every test starts with the startup cleanup
 * already done. ReadLog opens Log.txt with shared read-write access so it can read while the log
 * may still hold the file open. The tests share one log file, so each checks only text added after
 * what was already there, or just the end of the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvviDor.Launch;
using Xunit;

namespace EvviDor.Tests
{
	public class LogTests
	{
		static string _Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		static string _OldLog;
		static int _TickAtStart;

		static LogTests()
		{
			Directory.CreateDirectory(_Folder);
			File.WriteAllText(Path.Combine(_Folder, "[Debug]old.txt"), "old");
			File.WriteAllText(Path.Combine(_Folder, "other.txt"), "other");
			// The 60000 lines come to 648890 characters, more than the 512000 kept after a cut.
			_OldLog = string.Concat(Enumerable.Range(0, 60000).Select(i => "old " + i + "\r\n"));
			File.WriteAllText(Path.Combine(_Folder, "Log.txt"), _OldLog);
			Program.AppDataFolder = _Folder;
			_TickAtStart = Environment.TickCount;
			Log.Flush(true);
		}

		static string ReadLog()
		{
			using (var reader = new StreamReader(new FileStream(Path.Combine(_Folder, "Log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}

		[Fact]
		public void StartClearsDebugFilesAndCutsOldLogByUptime()
		{
			Assert.False(File.Exists(Path.Combine(_Folder, "[Debug]old.txt")));
			Assert.True(File.Exists(Path.Combine(_Folder, "other.txt")));
			// Environment.TickCount is milliseconds since system start. At 600000 or more, only
			// the last 512000 characters of the old log should remain; otherwise the whole old log
			// should.
			Assert.StartsWith(_TickAtStart >= 600000 ? _OldLog.Substring(_OldLog.Length - 512000) : _OldLog, ReadLog());
		}

		[Fact]
		public void FlushAppendsLinesInOrderAndWaitsTenSecondsUnlessForced()
		{
			string before = ReadLog();
			Log.Write("first");
			Log.Write("second");
			Log.Flush(true);
			Assert.Equal(before + "first\r\nsecond\r\n", ReadLog());
			Log.Write("waiting");
			// Without a forced flush, the new line is not expected on disk yet.
			Assert.Equal(before + "first\r\nsecond\r\n", ReadLog());
			Log.Flush(true);
			Assert.Equal(before + "first\r\nsecond\r\nwaiting\r\n", ReadLog());
		}

		[Fact]
		public void FlushKeepsOrderWhenRingOverflows()
		{
			Log.Write("before burst");
			Log.Flush(true);
			for (int i = 0; i < 5000; i++)
				Log.Write("burst " + i);
			Log.Flush(true);
			// 5000 writes overflow the ring, so only bursts 904 through 4999 should appear, in
			// order.
			Assert.EndsWith(string.Concat(Enumerable.Range(5000 - 4096, 4096).Select(i => "burst " + i + "\r\n")), ReadLog());
		}

		[Fact]
		public void ProgramStartsAndLogsEachStart()
		{
			string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			for (int i = 0; i < 2; i++)
			{
				var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvviDor.exe") + "\"") { UseShellExecute = false };
				// Mono takes ApplicationData from XDG_CONFIG_HOME, so both runs log into the new
				// temporary folder.
				start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
				using (Process process = Process.Start(start))
				{
					process.WaitForExit();
					Assert.Equal(0, process.ExitCode);
				}
			}
			// Each run appends its own line to the same file.
			Assert.Equal("EvviDor started\r\nEvviDor started\r\n", File.ReadAllText(Path.Combine(config, "EvviDor", "Log.txt")));
		}
	}
}
