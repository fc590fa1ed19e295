using ALBELOR.Data;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ALBELOR.Data.Tests {
	/// <summary>
	/// One server for the database tests, made and started through PostgresManager, with a
	/// database "test" whose schema "test" is on its search path.
	/// </summary>
	public class ServerFixture : IDisposable {
		public PostgresManager Manager = NewManager();

		public ServerFixture() {
			Manager.InstantiateServer();
			Manager.StartServer().WaitForExit();
			var admin = new PostgresDatabase(Dsn(Manager, "postgres"));
			admin.ExecSQL("create database test");
			admin.ExecSQL("alter database test set search_path to test");
			new PostgresDatabase(Dsn(Manager, "test")).ExecSQL("create schema test");
		}

		/// <summary>
		/// a manager for a new data directory in the temp folder, on a free port
		/// </summary>
		public static PostgresManager NewManager() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var dataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			return new PostgresManager {DataDir = dataDir, Port = port, AdminUser = "admin", AdminPassword = "secret"};
		}

		public static string Dsn(PostgresManager m, string dbname) {
			return $"server=localhost;port={m.Port};user id={m.AdminUser};password={m.AdminPassword};database={dbname}";
		}

		public void Dispose() {
			Manager.StopServer();
			Directory.Delete(Manager.DataDir, true);
		}
	}
}
