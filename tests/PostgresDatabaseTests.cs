using ALBELOR.Data;
using System;
using System.Data;
using Xunit;

namespace ALBELOR.Data.Tests {
	/// <summary>
	/// Every test here shares one server and the "test" database, so each test uses its own table
	/// and view names and drops its views.
	/// </summary>
	public class PostgresDatabaseTests : IClassFixture<ServerFixture> {
		PostgresManager m;
		PostgresDatabase db;

		public PostgresDatabaseTests(ServerFixture server) {
			m = server.Manager;
			db = new PostgresDatabase("localhost", "test", m.AdminUser, m.AdminPassword, m.Port);
		}

		[Fact]
		public void DbTypeGivesColumnTypes() {
			Assert.Equal("varchar", db.DbType(new Field {DbType = DataType.String}));
			Assert.Equal("varchar(50)", db.DbType(new Field {DbType = DataType.String, Size = 50}));
			var auto = new Field {DbType = DataType.Auto, Unit = new Unit {HasDatabaseIdentity = true}};
			// An Auto field whose unit has a database identity gets no column type; DbType throws
			// instead.
			Assert.Throws<Exception>(() => db.DbType(auto));
		}

		[Fact]
		public void SQLStringDoublesQuotes() {
			Assert.Equal("'it''s'", db.SQLString("it's"));
		}

		[Fact]
		public void ConnectsFromPartsAndFromDsn() {
			foreach (var d in new[] {db, new PostgresDatabase(ServerFixture.Dsn(m, "test"))}) {
				// A five-minute window is used because the server and the test read their clocks
				// at different moments.
				Assert.InRange(d.GetCurrentDateTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
				Assert.Equal("test", d.GetShortDbName());
			}
		}

		[Fact]
		public void WritesTypedParametersAndRollsBack() {
			db.ExecSQL("create table typed (id int, data bytea, at timestamptz)");
			// The time is given in UTC to match the timestamptz column, so the value read back
			// compares equal.
			var values = new object[] {1, new byte[] {0, 7, 255}, new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc)};
			using (var trans = db.GetConnection().BeginTransaction()) {
				Insert(trans, values);
				// The row with id 1 is rolled back, so only the row with id 2 may be read back.
				trans.Rollback();
			}
			values[0] = 2;
			Insert(null, values);
			using (var reader = db.GetCommand("select * from typed", null).ExecuteReader()) {
				Assert.True(reader.Read());
				Assert.Equal(values, new[] {reader[0], reader[1], reader[2]});
				Assert.False(reader.Read());
			}
		}

		void Insert(IDbTransaction trans, object[] values) {
			var cmd = db.GetCommand($"insert into typed values ({db.ParamName(0)}, {db.ParamName(1)}, {db.ParamName(2)})", trans);
			var types = new[] {DataType.Int, DataType.Bytes, DataType.DateTime};
			for (int i = 0; i < types.Length; i++) {
				var p = db.GetParameter(i, types[i], true);
				p.Value = values[i];
				cmd.Parameters.Add(p);
			}
			cmd.ExecuteNonQuery();
		}

		[Fact]
		public void ChecksRenamesDropsAndClearsTables() {
			db.ExecSQL("create table a (id int)");
			db.ExecSQL("create table b (id int)");
			Assert.True(db.TableExists("a"));
			db.RenameTable("a", "c");
			Assert.False(db.TableExists("a"));
			Assert.True(db.TableExists("c"));
			db.DropTable("c");
			Assert.False(db.TableExists("c"));
			db.ExecSQL("create view v as select 1 as one");
			// Clear leaves views in place, so dropping v afterwards must still succeed.
			db.Clear();
			Assert.False(db.TableExists("b"));
			db.ExecSQL("drop view v");
		}

		[Fact]
		public void ListsTablesAndViews() {
			db.ExecSQL("create table listed (id int)");
			db.ExecSQL("create view listed_view as select 1 as one");
			// db lists only objects in its own schema. The instance built from a DSN also lists
			// pg_catalog and information_schema.
			var all = new PostgresDatabase(ServerFixture.Dsn(m, "test"));
			Assert.Contains("test.listed", db.ListTables());
			Assert.DoesNotContain("pg_catalog.pg_class", db.ListTables());
			Assert.Contains("pg_catalog.pg_class", all.ListTables());
			// Exactly one view is expected, which holds only because other tests drop their views.
			Assert.Equal(new[] {"test.listed_view"}, db.ListViews());
			Assert.Contains("test.listed_view", all.ListViews());
			Assert.Contains("information_schema.tables", all.ListViews());
			db.ExecSQL("drop view listed_view");
		}

		[Fact]
		public void ReadsIntervalAsTimeSpan() {
			using (var reader = db.GetCommand("select interval '1 day 2 hours'", null).ExecuteReader()) {
				reader.Read();
				Assert.Equal(new TimeSpan(1, 2, 0, 0), db.GetTimeSpan(reader, 0));
			}
		}

		[Fact]
		public void ErrorsComeOutAsDatabaseExceptions() {
			Assert.Throws<DatabaseException>(() => db.GetParameter(0, "Blob", true));
			var ex = Assert.Throws<DatabaseException>(() => db.ExecSQL("select * from missing"));
			// The failing SQL text is carried in the exception message.
			Assert.Contains("select * from missing", ex.Message);
		}
	}
}
