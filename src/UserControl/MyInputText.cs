/*
 * A text box whose TextBoxText property reads and writes its Text.
 */
using System.Windows.Forms;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 文本输入框
	/// </summary>
	public class MyInputText : TextBox
	{
		public string TextBoxText
		{
			get { return Text; }
			set { Text = value; }
		}
	}
}
