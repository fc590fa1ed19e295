/*
 * Adapts the generic Database layer to PostgreSQL through Npgsql. It builds connection strings,
 * creates connections and commands, maps field data types to parameter types and to column DDL,
 * and supplies catalog queries against INFORMATION_SCHEMA. Identifiers are quoted with double
 * quotes and string literals with single quotes, so names and values go through SQLName and
 * SQLString before being spliced into SQL. The DSN's database key serves as the schema name in
 * TableExists and Clear, while the DbName field plays that role in the table and view listings.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace ALBELOR.Data {
	public class PostgresDatabase : Database {
		/// <summary>
		/// Schema filter for ListTableSQL and ListViewSQL; when null, every schema is listed,
		/// though the table list still skips information_schema.
		/// </summary>
		public string DbName;
		public const string InsertProcPrefix = "Insert_";

		/// <summary>
		/// Both constructors run this before DSN is set. The same double quote opens and closes a
		/// quoted identifier, so a table named Order becomes "Order".
		/// </summary>
		void Init() {
			this.SQLNamePrefix = "\"";
			this.SQLNameSuffix = this.SQLNamePrefix;
			this.ParamNamePrefix = "@";
			BoxedJoin = true;
		}

		public PostgresDatabase(string dsn, string dbName = null) {
			Init();
			this.DbName = dbName;
			DSN = dsn;
		}

		/// <summary>
		/// Builds the DSN from its parts via SqlDsn; dbname is both the connection's database key
		/// and the DbName schema filter.
		/// </summary>
		public PostgresDatabase(string server, string dbname, string user, string pwd, int port = 0) {
			Init();
			this.DbName = dbname;
			DSN = SqlDsn(server, dbname, user, pwd, port);
		}

		/// <summary>
		/// whether an exception is caused by some problem with the database (as opposed to an application error)
		/// </summary>
		protected override bool IsDatabaseException(Exception ex) {
			return ex is PostgresException || base.IsDatabaseException(ex);
		}

		/// <summary>
		/// produce a PostgreSQL connection string
		/// </summary>
		public static string SqlDsn(string server, string dbname, string user, string pwd, int port = 0) {
			// Port 0 leaves the port key out entirely, while port 5433 yields "port=5433;". The
			// pooling=false key on the next line turns off Npgsql connection pooling.
			var portPart = port != 0 ? $"port={port};" : "";
			return $"server={server};{portPart}user id={user};password={pwd};database={dbname};pooling=false";
        }

		protected override System.Data.IDbConnection NewConnection() {
			return new NpgsqlConnection(DSN);
		}

		public override DateTime GetCurrentDateTime() {
			return (DateTime)ExecSQLScalar("select now()");
		}


		/// <summary>
		/// Doubles every single quote, then wraps the result in quotes, so it's becomes 'it''s'. s
		/// must not be null, since IndexOf is called on it.
		/// </summary>
		public override string SQLString(string s) {
			if (s.IndexOf("'")>=0) {
				s = s.Replace("'","''");
			}
			return "'"+s+"'";
		}

		public override IDbCommand GetCommand(string sql, IDbTransaction trans)	{
			// A null sql returns null without raising OpenCommandCount; every command actually
			// created adds one to the count.
			if (sql == null)
				return null;
			OpenCommandCount ++;
			var cmd = new NpgsqlCommand(sql);
			if (trans == null) {
				cmd.Connection = (NpgsqlConnection)GetConnection();
			} else {
				// With a transaction, the command takes the transaction's own connection and is
				// enlisted in it; without one, it uses GetConnection.
				cmd.Connection = (NpgsqlConnection)trans.Connection;
				cmd.Transaction = (NpgsqlTransaction)trans;
			}
			return cmd;
		}

		/// <summary>
		/// Maps a field data type to an Npgsql parameter type. Any type not listed here throws.
		/// </summary>
		public override IDbDataParameter GetParameter(int i, string datatype, bool required)	{
			// Auto, Id and Int all map to Integer, and Byte shares Smallint with Short. The
			// parameter is named by ParamName for index i and is nullable only when required is
			// false.
			NpgsqlDbType sqlType = NpgsqlDbType.Integer;
			switch (datatype) {
				case DataType.Bool:sqlType = NpgsqlDbType.Boolean; break;
				case DataType.Auto:
				case DataType.Id:
				case DataType.Int:sqlType = NpgsqlDbType.Integer; break;
				case DataType.String:sqlType = NpgsqlDbType.Varchar; break;
				case DataType.Short:sqlType = NpgsqlDbType.Smallint; break;
				case DataType.Money:
					sqlType = NpgsqlDbType.Money;break;
				case DataType.Decimal:
					sqlType = NpgsqlDbType.Numeric;break;
				case DataType.Text:sqlType = NpgsqlDbType.Text; break;
				case DataType.Double:
					sqlType = NpgsqlDbType.Double;
					break;
				case DataType.Float:
					sqlType = NpgsqlDbType.Real;
					break;
				case DataType.DateTime:sqlType = NpgsqlDbType.TimestampTz; break;
				case DataType.Byte:
					sqlType = NpgsqlDbType.Smallint;
					break;
				case DataType.Guid:
					sqlType = NpgsqlDbType.Uuid;
					break;
				case DataType.Bytes:sqlType = NpgsqlDbType.Bytea; break;
				default:
					throw new DatabaseException("Unknown SQL param type: " + datatype);
			}
			return new NpgsqlParameter(ParamName(i), sqlType) {IsNullable=!required};
		}

		public override void RenameTable(string oldname, string name) {
			ExecSQL("alter table "+SQLName(oldname) + " rename to "+SQLName(name));
		}

		public override string IdentSQL(string table, string sql) {
			throw new Exception("The method or operation is not implemented.");
		}


		public override void DropTable(string name) {
			ExecSQL("DROP TABLE IF EXISTS " + SQLName(name)+" CASCADE");
		}

		public override string DbType(Field fld) {
            string dbtype;
            switch (fld.DbType) {
                case DataType.Auto:
                    // Auto columns become plain int, and a unit that expects a server-generated
                    // identity is refused.
                    if (fld.Unit.HasDatabaseIdentity)
                        throw new Exception("Postgres does not support server generated ids");
                    dbtype = "int";
                    break;
                case DataType.Id: dbtype = "int"; break;
                case DataType.Bool: dbtype = "boolean"; break;
                case DataType.Byte: dbtype = "smallint"; break;
                case DataType.Decimal:
                    dbtype = "numeric";
                    break;
                case DataType.Money:
                    dbtype = "money";
                    break;
                case DataType.DateTime: dbtype = "timestamptz"; break;
                case DataType.Double: dbtype = "float8"; break;
                case DataType.Float: dbtype = "float4"; break;
                case DataType.Short: dbtype = "smallint"; break;
                case DataType.Int: dbtype = "int"; break;
                case DataType.Text: dbtype = "text"; break;
                case DataType.String:
                    int size = fld.Size;
                    // Size 0 means unbounded varchar; a Size of 40 gives varchar(40).
                    dbtype = (size == 0) ? "varchar" : $"varchar({size})";
                    break;
                case DataType.Bytes: dbtype = "bytea"; break;
                case DataType.Guid: dbtype = "uuid"; break;
                default:
                    throw new DatabaseException("unknown type " + fld.DbType);
            }

            return dbtype;
		}
		public override IList CreateTableProcs(ALBELOR.Data.Unit unit) {
			return null;
		}

		void CreateTableProcParams(StringBuilder sql, ALBELOR.Data.Unit unit) 	{
		}

        void InsertProcNames(StringBuilder sql, ALBELOR.Data.Unit unit) {
		}
      void InsertProcValues(StringBuilder sql, ALBELOR.Data.Unit unit) {
		}

		public override bool TableExists(string tab) {
			// COUNT(*) is bigint in PostgreSQL, which Npgsql returns as long, hence the cast
			// below. The schema is the DSN's database key, or an empty string when that key is
			// absent, which matches no schema.
			var v = ExecSQLScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = "+SQLString(GetShortDbName() ?? "")+" and table_name="+SQLString(tab ?? ""));
			return(v != null && (long)v != 0);
		}
		public override void Clear() {
			// Drops each table in the schema named by the DSN's database key, one after another as
			// the import reader walks the list; views are left out, as DROP TABLE refuses them.
			using (var imp = new DataImport(this, DataImport.Modes.Create,"select TABLE_NAME from INFORMATION_SCHEMA.TABLES WHERE table_type = 'BASE TABLE' and table_schema = "
			                               +SQLString(GetShortDbName() ?? "")))	{
				while (imp.Read()) {
					var tname = imp.GetString(0);
					DropTable(tname);
				}
			}
		}
		public override string GetShortDbName() {
			// Parses the current DSN and returns its "database" key; this is the value TableExists
			// and Clear use as the schema name.
			return (new DataSourceName(DSN)) ["database"];
		}

		public override TimeSpan GetTimeSpan(System.Data.IDataReader reader, int index) {
			// The reader must be an NpgsqlDataReader, or the cast throws.
			return ((NpgsqlDataReader)reader).GetTimeSpan(index);
		}

		protected override string ListTableSQL {
			get {
				// The trailing space leaves room for the optional schema condition appended below.
				var sql = "SELECT table_schema, table_name FROM INFORMATION_SCHEMA.TABLES where table_schema<>'information_schema' ";
				if (DbName != null)
					sql += " and table_schema="+SQLString(DbName);
				return sql;
			}
		}
		protected override string ListViewSQL {
			get {
				// This query has no base condition, so the optional filter starts with where
				// rather than and.
				var sql = "SELECT table_schema, table_name FROM INFORMATION_SCHEMA.VIEWS";
				if (DbName != null)
					sql += " where table_schema="+SQLString(DbName);
				return sql;
			}
		}
	}
}
