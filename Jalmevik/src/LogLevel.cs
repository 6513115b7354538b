/*
 * Six levels whose values double from 1 to 32, each one a single bit.
 */
namespace Jalmevik{
	public enum LogLevel{
		L0 = 1,
		L1 = 2,
		L2 = 4,
		L3 = 8,
		L4 = 16,
		L5 = 32
	}
}
