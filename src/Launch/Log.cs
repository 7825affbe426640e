/*
 * Buffers log lines in a 4096-slot ring and appends them to Log.txt in the app data folder. Write
 * stores a line and calls Flush, which writes only if forced or 10 seconds have passed since the
 * last flush. After writing, Flush calls TruncateLog, which at most once every 10 minutes cuts the
 * file to its last 512000 bytes.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using EvviDor;
using System.IO.Compression;

namespace EvviDor.Launch
{
	class Log
	{
		static StreamWriter _LogWriter = null;
		/// <summary>
		/// A line's slot is _LogIndex modulo 4096, so after 4096 unflushed writes the oldest lines
		/// get overwritten.
		/// </summary>
		static string[] _LogLines = new string[4096];
		static int _LogIndex;
		static int _LastLogWriteIndex;
		static int _LastFlushTime;
		static int _LastTruncateTime;
		static int _TruncateLogSize = 512000;

		static Log()
		{
			try
			{
				if (!Directory.Exists(Program.AppDataFolder))
					Directory.CreateDirectory(Program.AppDataFolder);
				// A matching file that can't be deleted is skipped.
				string[] logFiles = Directory.GetFiles(Program.AppDataFolder, "[Debug]*.txt");
				for (int i = 0; i < logFiles.Length; i++)
				{
					try { File.Delete(logFiles[i]); }
					catch { }
				}
				// OpenOrCreate keeps existing content, so Flush seeks to the end before each
				// write.
				_LogWriter = new StreamWriter(new FileStream(Path.Combine(Program.AppDataFolder, "Log.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite));
				TruncateLog();
			}
			catch
			{
				MessageBox.Show("EvviDor won't work without write permission to folder " + Program.AppDataFolder);
			}
		}

		public static void Flush(bool force)
		{
			StreamWriter writer = _LogWriter;
			if ((!force && Environment.TickCount - _LastFlushTime < 10000) ||
				writer == null)
				return;

			lock (_LogWriter)
			{
				// The next slot to fill holds the oldest pending line, so the loop starts there.
				// For example, _LogIndex 4100 gives slot 4, and the loop visits slots 4..4095,
				// then 0..3.
				int lastLogWriteIndex = _LogIndex % _LogLines.Length;
				if (lastLogWriteIndex == _LastLogWriteIndex)
					return;

				writer.BaseStream.Position = writer.BaseStream.Length;
				try
				{
					for (int i = 0; i < _LogLines.Length; i++)
					{
						int writeIndex = (lastLogWriteIndex + i) % _LogLines.Length;
						if (_LogLines[writeIndex] != null)
						{
							writer.Write(_LogLines[writeIndex] + "\r\n");
							// Clearing a written slot stops a later flush from writing it again.
							_LogLines[writeIndex] = null;
						}
					}
					writer.Flush();
				}
				catch (System.Text.EncoderFallbackException)
				{
				}

				_LastLogWriteIndex = lastLogWriteIndex;
				TruncateLog();
			}

			_LastFlushTime = Environment.TickCount;
		}

		static void TruncateLog()
		{
			StreamWriter writer = _LogWriter;
			if (Environment.TickCount - _LastTruncateTime < 600000 ||
				writer == null)
				return;

			_LastTruncateTime = Environment.TickCount;
			if (writer.BaseStream.Length < _TruncateLogSize)
				return;

			try
			{
				byte[] buffer = new byte[_TruncateLogSize];
				// Reads the last _TruncateLogSize bytes, empties the stream, then writes them back
				// at the start.
				writer.BaseStream.Position = _LogWriter.BaseStream.Length - buffer.Length;
				writer.BaseStream.Read(buffer, 0, buffer.Length);
				writer.BaseStream.SetLength(0);
				writer.BaseStream.Write(buffer, 0, buffer.Length);
			}
			catch (IOException)
			{
			}
		}

		public static void Write(string s)
		{
			try
			{
				_LogLines[_LogIndex % _LogLines.Length] = s;
				_LogIndex++;
				// Any exception is swallowed, so logging never throws to the caller.
				Flush(false);
			}
			catch
			{
			}
		}
	}
}
