using System;
using System.IO;
using System.Linq;

namespace ALBELOR.Data {
	/// <summary>
	/// Base of the managers of a local database server: where its programs, data and log are,
	/// its port and its admin account.
	/// </summary>
	public abstract class AbstractDatabaseManager {
		public string BinDir;
		public string DataDir;
		public string LogFilePath;
		public int Port;
		public string AdminUser;
		public string AdminPassword;

		/// <summary>
		/// BinDir, or "" so that the server programs are found on PATH
		/// </summary>
		public string EffectiveBinDir => BinDir ?? "";

		public string EffectiveDataDir => Path.GetFullPath(DataDir);

		/// <summary>
		/// the full path of LogFilePath, or a log file inside the data directory when that is not set
		/// </summary>
		public string EffectiveLogFilePath => Path.GetFullPath(LogFilePath ?? Path.Combine(EffectiveDataDir, "server.log"));

		/// <summary>
		/// Creates the data directory and returns its path; returns null, or throws when
		/// throwIfExists, when it already holds files.
		/// </summary>
		protected string EnsureDataDir(bool throwIfExists) {
			var dir = EffectiveDataDir;
			if (Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any()) {
				if (throwIfExists)
					throw new Exception("data directory exists already: " + dir);
				return null;
			}
			Directory.CreateDirectory(dir);
			return dir;
		}

		public abstract void InstantiateServer(bool throwIfExists = false);
	}
}
