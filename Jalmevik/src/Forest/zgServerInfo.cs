/*
 * A host and port pair; Host starts empty and Port at 0.
 */
namespace Jalmevik.Forest{
	public class zgServerInfo{
		public string Host = string.Empty;
		public int Port = 0;
	}
}
