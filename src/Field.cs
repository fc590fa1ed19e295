namespace ALBELOR.Data {
	/// <summary>
	/// A column of a unit: its data type, its size, and the unit it belongs to.
	/// </summary>
	public class Field {
		public string DbType;
		public int Size;
		public Unit Unit;
	}
}
