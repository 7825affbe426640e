/*
 * Main logs one startup line and forces a flush; AppDataFolder is the per-user EvviDor folder.
 */
using System;
using System.IO;
using EvviDor.Launch;

namespace EvviDor
{
	static class Program
	{
		public static string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvviDor");

		[STAThread]
		static void Main()
		{
			Log.Write("EvviDor started");
			Log.Flush(true);
		}
	}
}
