namespace ALBELOR.Data {
	/// <summary>
	/// A table's description; HasDatabaseIdentity says whether the database generates its ids.
	/// </summary>
	public class Unit {
		public bool HasDatabaseIdentity;
	}
}
