using System.Data.Common;

namespace ALBELOR.Data {
	/// <summary>
	/// The keys of a connection string, looked up whatever their case.
	/// </summary>
	public class DataSourceName {
		DbConnectionStringBuilder builder;

		public DataSourceName(string dsn) {
			builder = new DbConnectionStringBuilder {ConnectionString = dsn};
		}

		/// <summary>
		/// the value of a key, null when the key is absent
		/// </summary>
		public string this[string key] {
			get {
				return builder.TryGetValue(key, out var v) ? (string)v : null;
			}
		}
	}
}
