using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace ALBELOR.Data {
	/// <summary>
	/// Base of the database back ends: one shared connection, SQL execution and name quoting.
	/// </summary>
	public abstract class Database {
		public string DSN;
		public string SQLNamePrefix;
		public string SQLNameSuffix;
		public string ParamNamePrefix;
		public bool BoxedJoin;
		public int OpenCommandCount;
		IDbConnection connection;

		protected abstract IDbConnection NewConnection();
		public abstract DateTime GetCurrentDateTime();
		public abstract string SQLString(string s);
		public abstract IDbCommand GetCommand(string sql, IDbTransaction trans);
		public abstract IDbDataParameter GetParameter(int i, string datatype, bool required);
		public abstract void RenameTable(string oldname, string name);
		public abstract string IdentSQL(string table, string sql);
		public abstract void DropTable(string name);
		public abstract string DbType(Field fld);
		public abstract IList CreateTableProcs(Unit unit);
		public abstract bool TableExists(string tab);
		public abstract void Clear();
		public abstract string GetShortDbName();
		public abstract TimeSpan GetTimeSpan(IDataReader reader, int index);
		protected abstract string ListTableSQL { get; }
		protected abstract string ListViewSQL { get; }

		/// <summary>
		/// whether an exception is caused by some problem with the database (as opposed to an application error)
		/// </summary>
		protected virtual bool IsDatabaseException(Exception ex) {
			return ex is DatabaseException;
		}

		/// <summary>
		/// Opens the shared connection on the first call and hands out that one after.
		/// </summary>
		public IDbConnection GetConnection() {
			if (connection == null) {
				connection = NewConnection();
				connection.Open();
			}
			return connection;
		}

		/// <summary>
		/// Runs work on a command for sql, then disposes the command and lowers OpenCommandCount;
		/// a database error comes out as a DatabaseException that names the SQL.
		/// </summary>
		internal T Run<T>(string sql, Func<IDbCommand, T> work) {
			try {
				using (var cmd = GetCommand(sql, null)) {
					return work(cmd);
				}
			} catch (Exception ex) when (IsDatabaseException(ex)) {
				throw new DatabaseException(ex.Message + " in SQL: " + sql, ex);
			} finally {
				OpenCommandCount --;
			}
		}

		public void ExecSQL(string sql) {
			Run(sql, cmd => cmd.ExecuteNonQuery());
		}

		public object ExecSQLScalar(string sql) {
			return Run(sql, cmd => cmd.ExecuteScalar());
		}

		public string SQLName(string name) {
			return SQLNamePrefix + name + SQLNameSuffix;
		}

		public string ParamName(int i) {
			return ParamNamePrefix + "p" + i;
		}

		/// <summary>
		/// "schema.name" of each table
		/// </summary>
		public List<string> ListTables() {
			return List(ListTableSQL);
		}

		/// <summary>
		/// "schema.name" of each view
		/// </summary>
		public List<string> ListViews() {
			return List(ListViewSQL);
		}

		List<string> List(string sql) {
			var names = new List<string>();
			using (var imp = new DataImport(this, DataImport.Modes.Create, sql)) {
				while (imp.Read())
					names.Add(imp.GetString(0) + "." + imp.GetString(1));
			}
			return names;
		}
	}
}
