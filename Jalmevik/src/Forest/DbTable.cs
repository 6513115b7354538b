/*
 * Three public string fields, each starting empty, with no methods.
 */
using System;


namespace Jalmevik.Forest
{
	public class DbTable
	{
		public string name = string.Empty;
		public String CreateSQL = string.Empty;
		public String KeyColumn = string.Empty;
	}
}
