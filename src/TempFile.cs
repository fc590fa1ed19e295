using System;
using System.IO;

namespace ALBELOR.Sys {
	/// <summary>
	/// A new file in the temp folder with the given content, deleted on Dispose.
	/// </summary>
	public class TempFile : IDisposable {
		public readonly string FilePath;

		public TempFile(string prefix, string content) {
			FilePath = Path.Combine(Path.GetTempPath(), prefix + Path.GetRandomFileName());
			File.WriteAllText(FilePath, content);
		}

		public void Dispose() {
			File.Delete(FilePath);
		}
	}
}
