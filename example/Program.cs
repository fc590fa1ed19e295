/*
 * PostgresManager owns the server process and its data directory, while each PostgresDatabase
 * keeps one connection to one database that opens on first use. The finally block stops the server
 * and deletes the directory even when a step fails.
 */
using ALBELOR.Data;
using System;
using System.IO;

namespace ALBELOR.Data.Example {
	/// <summary>
	/// Runs the library from start to end: a server on a new data directory, a database "shop",
	/// a table with two rows, the listings, a rename, Clear, and the server's stop.
	/// </summary>
	class Program {
		static void Main() {
			var manager = new PostgresManager {DataDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), Port = 54329, AdminUser = "admin", AdminPassword = "secret"};
			manager.InstantiateServer();
			// WaitForExit blocks until the started program ends, so the server is awaited before
			// IsRunning and the first connection.
			manager.StartServer().WaitForExit();
			Console.WriteLine("running: " + manager.IsRunning());
			try {
				var admin = new PostgresDatabase("localhost", "postgres", manager.AdminUser, manager.AdminPassword, manager.Port);
				admin.ExecSQL("create database shop");
				// This must come before any shop connection opens: that connection opens lazily on
				// its first ExecSQL, so its session gets this search path and the unqualified name
				// item resolves to schema shop.
				admin.ExecSQL("alter database shop set search_path to shop");
				var db = new PostgresDatabase("localhost", "shop", manager.AdminUser, manager.AdminPassword, manager.Port);
				db.ExecSQL("create schema shop");
				var fields = new[] {new Field {DbType = DataType.Int}, new Field {DbType = DataType.String, Size = 40}, new Field {DbType = DataType.Money}};
				var sql = $"create table item (id {db.DbType(fields[0])}, name {db.DbType(fields[1])}, price {db.DbType(fields[2])})";
				Console.WriteLine(sql);
				db.ExecSQL(sql);
				foreach (var row in new[] {new object[] {1, "tea", 3.5m}, new object[] {2, "cake", 4.25m}}) {
					var cmd = db.GetCommand($"insert into item values ({db.ParamName(0)}, {db.ParamName(1)}, {db.ParamName(2)})", null);
					for (int i = 0; i < fields.Length; i++) {
						// Placeholder i and parameter i share the index i: ParamName(i) yields
						// ParamNamePrefix plus "p" plus i, and fields[i] supplies the matching
						// column type.
						var p = db.GetParameter(i, fields[i].DbType, true);
						p.Value = row[i];
						cmd.Parameters.Add(p);
					}
					Console.WriteLine("rows inserted: " + cmd.ExecuteNonQuery());
				}
				Console.WriteLine("tables: " + string.Join(", ", db.ListTables()));
				Console.WriteLine("item exists: " + db.TableExists("item"));
				db.RenameTable("item", "product");
				Console.WriteLine($"after the rename, item exists: {db.TableExists("item")}, product exists: {db.TableExists("product")}");
				db.Clear();
				Console.WriteLine("after Clear, tables: " + string.Join(", ", db.ListTables()));
			} finally {
				manager.StopServer();
				Console.WriteLine("running: " + manager.IsRunning());
				Directory.Delete(manager.DataDir, true);
			}
		}
	}
}
