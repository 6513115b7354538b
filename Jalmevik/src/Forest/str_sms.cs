/*
 * Holds a mobile number and message content as two strings, both starting empty.
 */
using System.Windows.Forms;
namespace Jalmevik.Forest
{
	public class str_sms
	{
		public string Mobile = string.Empty;
		public string Content = string.Empty;
	}
}
