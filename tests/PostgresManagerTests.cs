/*
 * Drives one manager through its whole life on a free port and a new directory: instantiate,
 * start, query, stop, then clean up.
 */
using ALBELOR.Data;
using System;
using System.IO;
using Xunit;

namespace ALBELOR.Data.Tests {
	public class PostgresManagerTests {
		[Fact]
		public void CreatesStartsChecksAndStopsServer() {
			var m = ServerFixture.NewManager();
			// A relative path is resolved against the current directory, so the log lands outside
			// the data directory and is deleted on its own.
			m.LogFilePath = Path.GetRandomFileName();
			Assert.False(m.IsRunning());
			var password = m.AdminPassword;
			m.AdminPassword = "";
			Assert.Throws<Exception>(() => m.InstantiateServer());
			m.AdminPassword = password;
			m.InstantiateServer();
			Assert.True(File.Exists(Path.Combine(m.DataDir, "PG_VERSION")));
			// With throwIfExists false, a second call on the filled directory must not throw; with
			// true it must.
			m.InstantiateServer();
			Assert.Throws<Exception>(() => m.InstantiateServer(true));
			Assert.False(m.IsRunning());
			m.StartServer().WaitForExit();
			try {
				Assert.True(m.IsRunning());
				var db = new PostgresDatabase(ServerFixture.Dsn(m, "postgres"));
				Assert.InRange(db.GetCurrentDateTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
			} finally {
				m.StopServer();
			}
			Assert.False(m.IsRunning());
			Assert.True(File.Exists(m.LogFilePath));
			File.Delete(m.LogFilePath);
			Assert.Throws<Exception>(() => m.StopServer());
			Directory.Delete(m.DataDir, true);
		}
	}
}
