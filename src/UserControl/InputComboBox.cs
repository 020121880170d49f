using System.Windows.Forms;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 下拉选择框
	/// </summary>
	public class InputComboBox : ComboBox
	{
	}
}
