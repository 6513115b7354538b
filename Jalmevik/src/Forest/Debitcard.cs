/*
 * Two data holders with public fields and no methods. DebitCard carries one card's record, with
 * amounts as double and its two date fields starting at DateTime.MinValue. wudebit bundles
 * terminal, login, card and sale values as strings, plus one double amount.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Jalmevik.Forest{
	/// <summary>
	/// 借记卡类 
	/// </summary>
	public class DebitCard{
		public string Id = string.Empty;
		public string Card_face = string.Empty;
		public string Password = string.Empty;
		public string Guest_id = string.Empty;
		public string Card_type = string.Empty;
		public string Card_stat = string.Empty;
		public double Card_value = 0;
		public double Card_money = 0;
		public double Card_use = 0;
		public double Card_min = 0;
		/// <summary>
		/// Starts at DateTime.MinValue like MODITIME, so a date that was never assigned reads as
		/// that minimum.
		/// </summary>
		public DateTime Losedate = DateTime.MinValue;
		public string Remark = string.Empty;
		public double Card_pre = 0;
		public DateTime MODITIME = DateTime.MinValue;
		public string ORGAN = string.Empty;
		public string CHECKIN = string.Empty;
		public double frozen = 0;
		public int DEBITCHECK = 0;
		/// <summary>
		/// Starts at -1 rather than 0, unlike the other int field DEBITCHECK.
		/// </summary>
		public int status = -1;
		public string Errmsg = string.Empty;
		public string mess_a = string.Empty;
		public string mess_b = string.Empty;
	}
	public class wudebit{
		public string POSID = string.Empty;
		public string LogID = string.Empty;
		public string LogPass = string.Empty;
		public string IpAddress = string.Empty;
		public string MAC = string.Empty;
		public string FunCode = string.Empty;
		public string CardID = string.Empty; //卡ID
		public string CardFace = string.Empty; //卡面
		public string Password = string.Empty; //卡密码
		/// <summary>
		/// The only numeric field in wudebit; every other value is a string.
		/// </summary>
		public double Money = 0;
		/// <summary>
		/// Kept as a string, not a DateTime, so its format is whatever the caller writes.
		/// </summary>
		public string SaleDate = string.Empty; //销售日期
		public string RecedNum = string.Empty; //销售编号
		public string Receipt = string.Empty;
		public string Organ = string.Empty;
		public string Resume = string.Empty;	//卡备注
		public string Billid = string.Empty;	//原始单号
		public string comm_code = string.Empty;
	}
}
