/*
 * Plain column descriptor with public fields and inline defaults, covering names, types, sizes,
 * layout positions and flags, and no methods.
 */
namespace Jalmevik.Forest{
	public class DataWindowColumn{
		public string ColumnName = string.Empty;
		public string ColTitle = string.Empty;
		public string DwColumnType = string.Empty;
		public string ColumnType = string.Empty;
		public string Type = string.Empty;
		public int ColumnLength = 0;
		public int ColumnDot = 0;
		public int UserType = 0;
		public bool Visible = true;
		public string TypeName = string.Empty;
		public string KeyColumn = string.Empty;
		public string Identity = string.Empty;
		/// <summary>
		/// Starts as the text "no"; this and AutoRetreive are strings, not bools, so they are
		/// compared as text.
		/// </summary>
		public string UpdateEnabled = "no";
		public string withfh = string.Empty;
		public int dw_width = 0;
		public int dw_height = 0;
		public int x = 0;
		public int y = 0;
		public int tabsequence = 0;
		public string d_dddw_name = string.Empty;
		public string AutoRetreive = "no";
		public string Expression = string.Empty;
	}
}
