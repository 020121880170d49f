/*
 * Builds a bill window whose input fields come from Sys_InputStyle rows, then moves bills between
 * those fields and the server's stored procedures. Setting InputTextStylesCode loads the styles
 * into vInputStyles and creates one labelled input per non-grid field plus one grid.
 * OperationState, GetBillData, BillBrowseData, BillInputControlResume and BillDataValidity all
 * walk those same style rows, so the styles code must be set before any of them is used. vBillList
 * holds the bill IDs given to SetBillList and vBillIndex points at the current one; paging, saving
 * and deleting move that index, and QueryCondition turns it into the condition for a query. Stored
 * procedures run through PublicServerOperation, which reports a database error in a table named
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据窗体基类：按输入样式生成输入控件，经服务器的存储过程查询、保存、删除、审核单据，并在单据列表中翻页。
	/// </summary>
	public class FrmBill : Form
	{
		/// <summary>
		/// Derived windows add their buttons here; F1 help lists the buttons whose Tag is set, and
		/// the tests find buttons by Tag.
		/// </summary>
		protected System.Windows.Forms.ToolBar toolBarBase;
		protected System.Windows.Forms.ImageList imageListBase;

		private string vInputTextStylesCode;
		private DataTable vInputStyles;
		/// <summary>
		/// Starts as browse (2), but the control updates in the setter have not run yet; they run
		/// only once OperationState is assigned.
		/// </summary>
		private int vOperationState = 2;
		private List<string> vBillList = new List<string>();
		/// <summary>
		/// -1 means there is no current bill; otherwise it indexes vBillList.
		/// </summary>
		private int vBillIndex = -1;

		/// <summary>
		/// Raised at the end of every OperationState assignment, after inputs and grid have been
		/// switched, even when the value did not change.
		/// </summary>
		public event EventHandler OperationStateChange;

		public FrmBill()
		{
			this.imageListBase = new System.Windows.Forms.ImageList();
			this.toolBarBase = new System.Windows.Forms.ToolBar();
			this.toolBarBase.ImageList = this.imageListBase;
			this.toolBarBase.Dock = DockStyle.Top;
			this.Controls.Add(this.toolBarBase);
			// KeyPreview lets the form's KeyDown see F1 before the focused input does.
			this.KeyPreview = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmBill_KeyDown);
		}

		#region 单据属性
		public string BillCodeObjectCode { get; set; }
		public string BillIdNumberCode { get; set; }
		public string BillIDObjectCode { get; set; }
		public string CheckObjectCode { get; set; }
		public string GetKyYearPeriodDateObjectCode { get; set; }
		public string QueryConditionObjectCode { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public string ServerInsertOperationObjectCode { get; set; }
		public string ServerUpdateOperationObjectCode { get; set; }
		public string ServerDelOperationObjectCode { get; set; }
		public string ServerCheckOperationObjectCode { get; set; }
		public string ServerAbandonCheckOperationObjectCode { get; set; }
		public bool Copy { get; set; }

		/// <summary>
		/// 输入样式代码：设置时按数据库中的输入样式生成输入控件，每个字段一个，表格列进同一个表格。
		/// </summary>
		public string InputTextStylesCode
		{
			get { return vInputTextStylesCode; }
			set
			{
				vInputTextStylesCode = value;
				// Rows come in SortNo order, which fixes both the order of the grid columns and
				// the placement of the other fields.
				vInputStyles = CommonFunction.GetDataSet("SELECT FieldName, Caption, Kind, NotNull, CopyTake FROM Sys_InputStyle WHERE StylesCode=@StylesCode ORDER BY SortNo",
					CommandType.Text, "StylesCode", value).Tables[0];
				GridInput vGrid = new GridInput();
				vGrid.Name = "Grid";
				int vIndex = 0;
				foreach(DataRow vStyle in vInputStyles.Rows)
				{
					string vName = vStyle["FieldName"].ToString();
					Control vInput = new MyInputText();
					// Kind G only adds a grid column and skips the label and layout, so vIndex
					// counts only fields placed on the form; C swaps in a company combo box; R
					// makes the text box read-only for good, since OperationState leaves R fields
					// alone.
					switch(vStyle["Kind"].ToString())
					{
						case "G":
							vGrid.Columns.Add(vName, vStyle["Caption"].ToString());
							continue;
						case "C":
							InputComboBox vComboBox = new InputComboBox();
							vComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
							// The box shows CompanyName and yields CompanyID as SelectedValue,
							// which InputValue reads and BillBrowseData sets.
							vComboBox.DisplayMember = "CompanyName";
							vComboBox.ValueMember = "CompanyID";
							vComboBox.BindingContext = this.BindingContext;
							vComboBox.DataSource = CommonFunction.GetDataSet("SELECT CompanyID, CompanyName FROM Sys_Company ORDER BY CompanyID", CommandType.Text).Tables[0];
							vInput = vComboBox;
							break;
						case "R":
							((MyInputText)vInput).ReadOnly = true;
							break;
					}
					Label vLabel = new Label();
					vLabel.Text = vStyle["Caption"].ToString();
					// Three fields per row, 225 pixels apart across and 28 down from a top of 50:
					// the fifth field (vIndex 4) lands at x 233, y 78, with its input just right
					// of the 75-wide label.
					vLabel.SetBounds(8 + vIndex % 3 * 225, 50 + vIndex / 3 * 28, 75, 20);
					vInput.Name = vName;
					vInput.SetBounds(vLabel.Right, vLabel.Top, 140, 20);
					this.Controls.Add(vLabel);
					this.Controls.Add(vInput);
					vIndex++;
				}
				// (vIndex + 2) / 3 rounds the number of field rows up, so the grid starts below
				// the last one: 4 fields take 2 rows and the grid top is 106, while with no fields
				// it is 50.
				int vTop = 50 + (vIndex + 2) / 3 * 28;
				// The grid fills the rest of the client area with 8-pixel margins and, anchored on
				// all sides, grows with the window.
				vGrid.SetBounds(8, vTop, ClientSize.Width - 16, ClientSize.Height - vTop - 8);
				vGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.Controls.Add(vGrid);
			}
		}

		/// <summary>
		/// 0 新增，1 修改，2 浏览。浏览时输入只读；进入新增时清空输入，单据日期为今天，公司为第一个。
		/// </summary>
		public int OperationState
		{
			get { return vOperationState; }
			set
			{
				vOperationState = value;
				// Entering new first clears all inputs and the grid, then gives the date field
				// named by GetKyYearPeriodDateObjectCode today's date as yyyy-MM-dd.
				if(value == 0)
				{
					BillInputControlResume();
					FindControl(GetKyYearPeriodDateObjectCode).Text = DateTime.Today.ToString("yyyy-MM-dd");
				}
				// Combo boxes are enabled outside browse and, on entering new, select their first
				// item if they have one, so the first company becomes the default; text boxes
				// other than R become read-only exactly in browse.
				foreach(DataRow vStyle in vInputStyles.Select("Kind<>'G'"))
				{
					Control vInput = FindControl(vStyle["FieldName"].ToString());
					if(vInput is InputComboBox)
					{
						vInput.Enabled = value != 2;
						if(value == 0 && ((InputComboBox)vInput).Items.Count > 0)
							((InputComboBox)vInput).SelectedIndex = 0;
					}
					else if(vStyle["Kind"].ToString() != "R")
						((MyInputText)vInput).ReadOnly = value == 2;
				}
				// In browse the grid is read-only and has no new-row line, so GetBillData's
				// IsNewRow skip matters only while editing.
				GridInput vGrid = (GridInput)FindControl("Grid");
				vGrid.ReadOnly = value == 2;
				vGrid.AllowUserToAddRows = value != 2;

				if(OperationStateChange != null)
					OperationStateChange(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// 当前单据的查询条件（Name、Value）；没有当前单据时为 null。
		/// </summary>
		public DataTable QueryCondition
		{
			// For list A1, A2, A3 with index 1 this is one row, Name = QueryConditionObjectCode
			// and Value = A2, which PublicServerOperation passes as that named parameter.
			get { return vBillIndex < 0 ? null : Condition(QueryConditionObjectCode, vBillList[vBillIndex]); }
		}

		/// <summary>
		/// 单据数据：表 Main 一行输入，表 Grid 为表格行。
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				DataSet vBillData = new DataSet();
				DataTable vMain = vBillData.Tables.Add("Main");
				foreach(DataRow vStyle in vInputStyles.Select("Kind<>'G'"))
					vMain.Columns.Add(vStyle["FieldName"].ToString()).DefaultValue = InputValue(vStyle);
				vMain.Rows.Add(vMain.NewRow());

				// Typed as DataGridView so Rows, Columns and cells resolve to the DataGridView
				// members rather than GridInput's own Rows, which only reports counts.
				DataGridView vGrid = (GridInput)FindControl("Grid");
				DataTable vGridTable = vBillData.Tables.Add("Grid");
				foreach(DataGridViewColumn vColumn in vGrid.Columns)
					vGridTable.Columns.Add(vColumn.Name);
				foreach(DataGridViewRow vRow in vGrid.Rows)
				{
					// Skips the blank line kept for adding rows; cells are taken by position,
					// matching the column order added above.
					if(vRow.IsNewRow)
						continue;
					object[] vValues = new object[vGrid.ColumnCount];
					for(int i = 0; i < vValues.Length; i++)
						vValues[i] = vRow.Cells[i].Value;
					vGridTable.Rows.Add(vValues);
				}
				return vBillData;
			}
		}

		/// <summary>
		/// 交给窗体的单据ID列表，最后一张为当前单据。
		/// </summary>
		public void SetBillList(IList<string> vBillIDList)
		{
			// The list is copied, so later changes to the caller's list do not reach the window;
			// an empty list leaves index -1 and no current bill.
			vBillList = new List<string>(vBillIDList);
			vBillIndex = vBillList.Count - 1;
		}
		#endregion

		#region 输入控件
		public Control FindControl(string vName)
		{
			// Searches nested controls too and returns the first match by Name, or null; callers
			// cast or read the result directly, so each name they pass must belong to a created
			// control.
			Control[] vControls = this.Controls.Find(vName, true);
			return vControls.Length > 0 ? vControls[0] : null;
		}

		private string InputValue(DataRow vStyle)
		{
			Control vInput = FindControl(vStyle["FieldName"].ToString());
			// Convert.ToString gives an empty string when no company is selected, which
			// BillDataValidity then treats as empty.
			return vInput is InputComboBox ? Convert.ToString(((InputComboBox)vInput).SelectedValue) : vInput.Text;
		}

		/// <summary>
		/// 显示查询到的单据：表 0 为单据，表 1 为表格行。复制时只取复制样式中的字段。
		/// </summary>
		public void BillBrowseData(DataSet vBillData, bool vCopy)
		{
			// Only the first row of table 0 is read, and its columns must carry the same names as
			// the input fields.
			DataRow vRow = vBillData.Tables[0].Rows[0];
			foreach(DataRow vStyle in vInputStyles.Select("Kind<>'G'"))
			{
				// When copying, fields whose CopyTake is false keep whatever they already hold.
				if((vCopy || Copy) && !(bool)vStyle["CopyTake"])
					continue;
				Control vInput = FindControl(vStyle["FieldName"].ToString());
				if(vInput is InputComboBox)
					((InputComboBox)vInput).SelectedValue = vRow[vInput.Name];
				else
					vInput.Text = vRow[vInput.Name].ToString();
			}

			DataGridView vGrid = (GridInput)FindControl("Grid");
			// The grid is emptied first, and each row's values are picked by the grid's column
			// names, so table 1 may hold extra columns or another order.
			vGrid.Rows.Clear();
			foreach(DataRow vGridRow in vBillData.Tables[1].Rows)
			{
				object[] vValues = new object[vGrid.ColumnCount];
				for(int i = 0; i < vValues.Length; i++)
					vValues[i] = vGridRow[vGrid.Columns[i].Name];
				vGrid.Rows.Add(vValues);
			}
		}

		public void BillInputControlResume()
		{
			// A SelectedIndex of -1 leaves a combo with nothing chosen; OperationState replaces it
			// with the first item when entering new.
			foreach(DataRow vStyle in vInputStyles.Select("Kind<>'G'"))
			{
				Control vInput = FindControl(vStyle["FieldName"].ToString());
				if(vInput is InputComboBox)
					((InputComboBox)vInput).SelectedIndex = -1;
				else
					vInput.Text = "";
			}
			((DataGridView)FindControl("Grid")).Rows.Clear();
		}

		/// <summary>
		/// 必填的字段都已输入时为真，否则提示第一个为空的字段。表格中正在输入的单元格先结束编辑。
		/// </summary>
		public bool BillDataValidity()
		{
			((DataGridView)FindControl("Grid")).EndEdit();
			// Keeps non-grid fields marked NotNull and stops at the first empty one in SortNo
			// order, so only one message appears; whitespace counts as empty because of Trim.
			foreach(DataRow vStyle in vInputStyles.Select("Kind<>'G' AND NotNull"))
			{
				if(InputValue(vStyle).Trim() == "")
				{
					MessageWindow.Show(vStyle["Caption"] + "不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			return true;
		}
		#endregion

		#region 服务器操作
		/// <summary>
		/// Pairs the arguments in order into Name/Value rows: ("A", "1", "B", "2") gives two rows.
		/// </summary>
		private static DataTable Condition(params string[] vNameValues)
		{
			DataTable vCondition = new DataTable();
			vCondition.Columns.Add("Name");
			vCondition.Columns.Add("Value");
			for(int i = 0; i < vNameValues.Length; i += 2)
				vCondition.Rows.Add(vNameValues[i], vNameValues[i + 1]);
			return vCondition;
		}

		/// <summary>
		/// 以条件行为参数执行存储过程。成功为真；失败为假，返回数据的表 Exception 中为错误信息。
		/// </summary>
		public bool PublicServerOperation(string vObjectCode, DataTable vCondition, out DataSet vOperationData)
		{
			// The rows are flattened back into the name, value pairs that GetDataSet expects.
			List<object> vParameters = new List<object>();
			foreach(DataRow vRow in vCondition.Rows)
			{
				vParameters.Add(vRow["Name"]);
				vParameters.Add(vRow["Value"]);
			}
			// Only database errors are caught, and other exceptions propagate; on failure the
			// returned set's only table is Exception with one Message row, which callers read as
			// Tables[0].
			try
			{
				vOperationData = CommonFunction.GetDataSet(vObjectCode, CommandType.StoredProcedure, vParameters.ToArray());
				return true;
			}
			catch(System.Data.Common.DbException ex)
			{
				vOperationData = new DataSet();
				vOperationData.Tables.Add("Exception").Columns.Add("Message");
				vOperationData.Tables[0].Rows.Add(ex.Message);
				return false;
			}
		}

		public bool QueryOperation(string vObjectCode, out DataSet vQueryData)
		{
			// With no current bill the result is false and the data null, and no server call is
			// made.
			vQueryData = null;
			return QueryCondition != null && PublicServerOperation(vObjectCode, QueryCondition, out vQueryData);
		}

		/// <summary>
		/// 保存单据；新增的单据加入单据列表并成为当前单据。
		/// </summary>
		public bool SaveOperation(string vObjectCode, DataSet vBillData, out DataSet vOperationData)
		{
			// The whole bill goes to the procedure as one BillData parameter holding the DataSet's
			// XML, Main and Grid tables included.
			if(!PublicServerOperation(vObjectCode, Condition("BillData", vBillData.GetXml()), out vOperationData))
				return false;

			// Must be called while still in state 0: a new bill's ID, taken from the Main column
			// named by BillIDObjectCode, is appended and made current, while an edited bill keeps
			// its place.
			if(OperationState == 0)
			{
				vBillList.Add(vBillData.Tables["Main"].Rows[0][BillIDObjectCode].ToString());
				vBillIndex = vBillList.Count - 1;
			}
			return true;
		}

		/// <summary>
		/// 删除当前单据；其后一张成为当前单据，没有时为前一张。
		/// </summary>
		public bool DeleteOperation(string vObjectCode, out DataSet vOperationData)
		{
			// Needs a current bill, because QueryCondition is null otherwise.
			if(!PublicServerOperation(vObjectCode, QueryCondition, out vOperationData))
				return false;

			// After removal the next bill slides into the same index, which steps back only when
			// the last one was removed: with A1, A2, A3, deleting A2 shows A3, then deleting A3
			// shows A1, and deleting the only bill leaves -1.
			vBillList.RemoveAt(vBillIndex);
			if(vBillIndex == vBillList.Count)
				vBillIndex--;
			return true;
		}

		/// <summary>
		/// Check and AbandonCheck pass the caller's condition on as is.
		/// </summary>
		public bool CheckOperation(string vObjectCode, DataTable vCondition, out DataSet vOperationData)
		{
			return PublicServerOperation(vObjectCode, vCondition, out vOperationData);
		}

		public bool AbandonCheckOperation(string vObjectCode, DataTable vCondition, out DataSet vOperationData)
		{
			return PublicServerOperation(vObjectCode, vCondition, out vOperationData);
		}

		/// <summary>
		/// 从数据库的单据号计数取新的单据ID与编号（公司、单据类别、单据日期的年月）。
		/// </summary>
		public bool GetBillIdCode(string vCompanyID, string vBillIdNumberCode, string vBillDate, string vCodePrefix, bool vShowMessage, out string vBillID, out string vBillCode)
		{
			DataSet vData;
			vBillID = null;
			vBillCode = null;
			// The procedure name is fixed here, while the other operations take theirs from the
			// caller.
			if(!PublicServerOperation("Sys_GetBillIdCode", Condition("CompanyID", vCompanyID, "BillIdNumberCode", vBillIdNumberCode, "BillDate", vBillDate, "CodePrefix", vCodePrefix), out vData))
			{
				// The Exception table's message is shown only when asked, and both outputs stay
				// null.
				if(vShowMessage)
					MessageWindow.Show(vData.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			// Both values come from the first row of the procedure's first result set.
			vBillID = vData.Tables[0].Rows[0]["BillID"].ToString();
			vBillCode = vData.Tables[0].Rows[0]["BillCode"].ToString();
			return true;
		}
		#endregion

		#region 翻页
		/// <summary>
		/// Paging only moves vBillIndex, and reloading the shown bill is up to the caller through
		/// QueryOperation; HeadPage and EndPage fail only on an empty list.
		/// </summary>
		public bool HeadPage()
		{
			if(vBillList.Count == 0)
				return false;
			vBillIndex = 0;
			return true;
		}

		/// <summary>
		/// TopPage steps back and fails at the first bill or with none; DownPage steps forward and
		/// fails at the last. From A3 of A1, A2, A3, DownPage fails and TopPage moves to A2.
		/// </summary>
		public bool TopPage()
		{
			if(vBillIndex <= 0)
				return false;
			vBillIndex--;
			return true;
		}

		public bool DownPage()
		{
			if(vBillIndex >= vBillList.Count - 1)
				return false;
			vBillIndex++;
			return true;
		}

		public bool EndPage()
		{
			if(vBillList.Count == 0)
				return false;
			vBillIndex = vBillList.Count - 1;
			return true;
		}
		#endregion

		#region 帮助
		private void FrmBill_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode != Keys.F1)
				return;

			// Each button with a Tag adds one line, its tooltip or, when that is empty, its text.
			string vHelp = "";
			foreach(ToolBarButton vButton in toolBarBase.Buttons)
			{
				if(vButton.Tag != null)
					vHelp += (vButton.ToolTipText == "" ? vButton.Text : vButton.ToolTipText) + "\n";
			}
			MessageWindow.Show(vHelp, StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		#endregion
	}
}
