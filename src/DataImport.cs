using System;
using System.Collections.Generic;

namespace ALBELOR.Data {
	/// <summary>
	/// Walks the rows of a query. Create reads all rows when the import is created, so that the
	/// shared connection is free for other commands while the rows are walked.
	/// </summary>
	public class DataImport : IDisposable {
		public enum Modes { Create }

		List<object[]> rows = new List<object[]>();
		int row = -1;

		public DataImport(Database db, Modes mode, string sql) {
			db.Run(sql, cmd => {
				using (var reader = cmd.ExecuteReader()) {
					while (reader.Read()) {
						var values = new object[reader.FieldCount];
						reader.GetValues(values);
						rows.Add(values);
					}
				}
				return rows.Count;
			});
		}

		public bool Read() {
			return ++row < rows.Count;
		}

		public string GetString(int i) {
			return (string)rows[row][i];
		}

		public void Dispose() {
			rows.Clear();
		}
	}
}
