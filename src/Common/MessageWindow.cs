/*
 * Passes a prompt straight to MessageBox.Show and returns the button the user chose.
 */
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统提示框
	/// </summary>
	public class MessageWindow
	{
		public static DialogResult Show(string vText, string vCaption, MessageBoxButtons vButtons, MessageBoxIcon vIcon)
		{
			return MessageBox.Show(vText, vCaption, vButtons, vIcon);
		}
	}
}
