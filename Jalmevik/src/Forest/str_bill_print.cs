/*
 * Three empty string fields, plus bill_type, which starts as "DataWindow".
 */
namespace Jalmevik.Forest{
	public class str_bill_print {
		public string id = string.Empty;
		public string code = string.Empty;
		public string name = string.Empty;
        public string bill_type = "DataWindow";
	}
}
