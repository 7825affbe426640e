/*
 * Holds version strings for one branch: running, downloaded and remote versions, plus remote date
 * and notes.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using EvviDor;

namespace EvviDor
{
	public class NewVersionInfo
	{
		public string Branch;
		public string RunningVersion;
		public string DownloadedVersion;
		public string RemoteVersion;
		public string RemoteDate;
		public string RemoteNotes;
	}
}
