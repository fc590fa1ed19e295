/*
 * Drives a local PostgreSQL server through its command-line tools. InstantiateServer runs initdb
 * to create a data directory with a password-authenticated admin user, and the start, stop and
 * status calls all run pg_ctl on the same effective data directory.
 */
using ALBELOR.Sys;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace ALBELOR.Data {
public class PostgresManager : AbstractDatabaseManager {


     public override void InstantiateServer(bool throwIfExists = false) {
			var dataDir = EnsureDataDir(throwIfExists);
			if (dataDir == null)
				return;
			var bin = Path.Combine(EffectiveBinDir, "initdb");
			var authArgs ="-U "+AdminUser+" -A password";
            // The admin password reaches initdb only through a temporary file, disposed once
            // initdb has exited.
            using(var f = new TempFile("pwFile", AdminPassword)) {
                var cmd = $"{authArgs} --pwfile={ProcessRunner.QuotedPath(f.FilePath)} -E utf8 -D {ProcessRunner.QuotedPath(dataDir)}";
                var p = Tools.RunProgram(bin, cmd);
                // Waiting here lets the exit code be checked while the password file still exists.
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception($"cannot create db, error code {p.ExitCode}");
            }
		}


		Process ControlServer(String command, String args = null) {
			return Tools.RunProgram(Path.Combine(EffectiveBinDir, "pg_ctl"), $"-D {ProcessRunner.QuotedPath(EffectiveDataDir)} {args} {command}");
		}

		public Process StartServer()	{
			Directory.CreateDirectory(Path.GetDirectoryName(EffectiveLogFilePath));
			var args = new List<String>();
			args.Add("-l " + ProcessRunner.QuotedPath(EffectiveLogFilePath));
			if (Port != 0)
				args.Add($"-o \"-p {Port}\"");
			// Returns without waiting, leaving the process to the caller.
			return ControlServer("start", String.Join(" ", args));
		}

		public void StopServer() {
			using Process p = ControlServer("stop");
			p.WaitForExit();
			if (p.ExitCode != 0) {
				throw new Exception($"cannot stop db, error code {p.ExitCode}");
			}
		}

		public bool IsRunning()	{
			using Process p = ControlServer("status");
			p.WaitForExit();
			// Only exit code 0 counts as running; 3 is no server running, 4 no data directory.
			return p.ExitCode == 0;
		}

	}
}
