/*
 * Each constant's value is its own name. Field.DbType holds one of these strings, and
 * Database.DbType(Field) turns such a field into the SQL column type used in a create table.
 */
namespace ALBELOR.Data {
	/// <summary>
	/// The data types of a field.
	/// </summary>
	public static class DataType {
		public const string Auto = "Auto";
		public const string Id = "Id";
		public const string Bool = "Bool";
		public const string Byte = "Byte";
		public const string Short = "Short";
		public const string Int = "Int";
		public const string Money = "Money";
		public const string Decimal = "Decimal";
		public const string Double = "Double";
		public const string Float = "Float";
		public const string DateTime = "DateTime";
		public const string Text = "Text";
		public const string String = "String";
		public const string Bytes = "Bytes";
		public const string Guid = "Guid";
	}
}
