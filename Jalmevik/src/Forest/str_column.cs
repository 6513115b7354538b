/*
 * Column fields with integer sizes starting at 0 and alow_null starting true.
 */
namespace Jalmevik.Forest{
	public class str_column{
		public string name = string.Empty;
		public int usertype = 0;
		public string coltype = string.Empty;
		public int length = 0;
		public int prec = 0;
		public int scale = 0;
		public bool alow_null = true;
	}
}
