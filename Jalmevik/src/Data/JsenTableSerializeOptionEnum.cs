/*
 * Bitwise flag values: dbtype | clrtype gives 3, and none is 0.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Data.OleDb;

namespace Jalmevik.Data {
	[Flags]
	public enum JsenTableSerializeOptionEnum{
		none = 0,
		dbtype = 1,	
		clrtype = 2,
	}

}
