/*
 * The constructor sets the table name, and sql starts empty.
 */
namespace Jalmevik.Forest{
	public class ShopeeDown{
		public string tbname = string.Empty;
		public string sql = string.Empty;
		public ShopeeDown(string name){
			tbname = name;
		}
	}
}
