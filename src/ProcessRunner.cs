namespace ALBELOR.Sys {
	public static class ProcessRunner {
		/// <summary>
		/// the path in double quotes, as one argument of a command line
		/// </summary>
		public static string QuotedPath(string path) {
			return "\"" + path + "\"";
		}
	}
}
