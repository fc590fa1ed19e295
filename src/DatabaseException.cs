using System;

namespace ALBELOR.Data {
	/// <summary>
	/// A problem with the database, as opposed to an application error.
	/// </summary>
	public class DatabaseException : Exception {
		public DatabaseException(string message) : base(message) {
		}

		public DatabaseException(string message, Exception inner) : base(message, inner) {
		}
	}
}
