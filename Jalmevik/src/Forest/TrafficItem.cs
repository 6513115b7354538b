/*
 * StartTime begins at a fixed DateTime set in its initializer, not MinValue.
 */
using System;

namespace Jalmevik.Forest{
	public class TrafficItem{
		public string Item = string.Empty;
		public string Name = string.Empty;
		public string SQL = string.Empty;
		public DateTime StartTime = new DateTime(2000, 1, 1);
	}
}
