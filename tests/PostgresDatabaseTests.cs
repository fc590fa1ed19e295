using ALBELOR.Data;
using System;
using Xunit;

namespace ALBELOR.Data.Tests {
	public class PostgresDatabaseTests {
		PostgresDatabase offline = new PostgresDatabase("server=localhost");

		[Fact]
		public void DbTypeGivesColumnTypes() {
			Assert.Equal("varchar", offline.DbType(new Field {DbType = DataType.String}));
			Assert.Equal("varchar(50)", offline.DbType(new Field {DbType = DataType.String, Size = 50}));
			var auto = new Field {DbType = DataType.Auto, Unit = new Unit {HasDatabaseIdentity = true}};
			Assert.Throws<Exception>(() => offline.DbType(auto));
		}

		[Fact]
		public void SQLStringDoublesQuotes() {
			Assert.Equal("'it''s'", offline.SQLString("it's"));
		}
	}
}
