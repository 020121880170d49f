using C1.Win.C1FlexGrid;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据表格输入
	/// </summary>
	public class GridInput : C1FlexGrid
	{
	}
}
