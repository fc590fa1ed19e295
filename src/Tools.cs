using System.Diagnostics;

namespace ALBELOR.Sys {
	public static class Tools {
		/// <summary>
		/// Starts a program without a shell and with its output not redirected.
		/// </summary>
		public static Process RunProgram(string program, string args) {
			return Process.Start(new ProcessStartInfo(program, args) {UseShellExecute = false});
		}
	}
}
