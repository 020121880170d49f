/*
 * Edits one customer price bill on top of the inherited bill form. Toolbar clicks and keyboard
 * shortcuts pass a permission check and then go to per-operation methods. Those methods call
 * base-class server operations whose names are set as ObjectCode properties in
 * InitializeComponent. The inherited OperationState drives the flow: Add sets 0, Update sets 1,
 * and a successful save or quit sets 2. The OperationStateChange handler then lays out the toolbar
 * and either fetches a new bill ID and code or applies check and close status. That status is read
 * from the Checker and Stoper field texts, where blank or the literal text "null" means not set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Data;
using System.Data.SqlClient;
using ZENLEREX.Win.Common;
using System.Collections.Generic;
using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Xs
{
	/// <summary>
	/// Xs_CustomerPriceBill
	/// </summary>
	public class Xs_CustomerPriceBill : ZENLEREX.Win.Frm.FrmBill
	{
		#region 系统工具栏
		/// <summary>
		/// Each button's Tag, set in InitializeComponent, is the string that
		/// toolBarBase_ButtonClick and SecurityOperation switch on. The buttons named
		/// toolBarButtonN are separators and have no Tag.
		/// </summary>
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton UpdateButton;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton SaveButton;
		private System.Windows.Forms.ToolBarButton QuitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton HeadRowButton;
		private System.Windows.Forms.ToolBarButton TopRowButton;
		private System.Windows.Forms.ToolBarButton DownRowButton;
		private System.Windows.Forms.ToolBarButton EndRowButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton ExitButton;
		#endregion
	
		/// <summary>
		/// The enabled state of the check, abandon-check, close and open buttons is finally decided
		/// by ToolStateData from the loaded bill's Checker and Stoper fields.
		/// </summary>
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		private System.Windows.Forms.ToolBarButton CloseButton;
		private System.Windows.Forms.ToolBarButton OpenButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.ComponentModel.IContainer components = null;

		public Xs_CustomerPriceBill()
		{
			InitializeComponent();
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		#region 初始化控件
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Xs_CustomerPriceBill));
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.UpdateButton = new System.Windows.Forms.ToolBarButton();
			this.DelButton = new System.Windows.Forms.ToolBarButton();
			this.SaveButton = new System.Windows.Forms.ToolBarButton();
			this.QuitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
			this.TopRowButton = new System.Windows.Forms.ToolBarButton();
			this.DownRowButton = new System.Windows.Forms.ToolBarButton();
			this.EndRowButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
			this.CheckButton = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.CloseButton = new System.Windows.Forms.ToolBarButton();
			this.OpenButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			// 
			// imageListBase
			// 
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			// 
			// toolBarBase
			// 
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						   this.AddButton,
																						   this.UpdateButton,
																						   this.DelButton,
																						   this.SaveButton,
																						   this.QuitButton,
																						   this.toolBarButton3,
																						   this.CheckButton,
																						   this.AbandonCheckButton,
																						   this.toolBarButton1,
																						   this.CloseButton,
																						   this.OpenButton,
																						   this.toolBarButton4,
																						   this.HeadRowButton,
																						   this.TopRowButton,
																						   this.DownRowButton,
																						   this.EndRowButton,
																						   this.toolBarButton2,
																						   this.SysHelpButton,
																						   this.ExitButton});
			this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(678, 43);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			this.AddButton.ImageIndex = 0;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			this.UpdateButton.ImageIndex = 1;
			this.UpdateButton.Tag = "UpdateButton";
			this.UpdateButton.Text = "修改";
			this.UpdateButton.ToolTipText = "修改当前单据(F3)";
			this.DelButton.ImageIndex = 3;
			this.DelButton.Tag = "DelButton";
			this.DelButton.Text = "删除";
			this.SaveButton.ImageIndex = 2;
			this.SaveButton.Tag = "SaveButton";
			this.SaveButton.Text = "保存";
			this.SaveButton.ToolTipText = "保存单据(F6)";
			this.QuitButton.ImageIndex = 4;
			this.QuitButton.Tag = "QuitButton";
			this.QuitButton.Text = "放弃";
			this.toolBarButton1.Pushed = true;
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.HeadRowButton.ImageIndex = 8;
			this.HeadRowButton.Tag = "HeadRowButton";
			this.HeadRowButton.Text = "首张";
			this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
			this.TopRowButton.ImageIndex = 9;
			this.TopRowButton.Tag = "TopRowButton";
			this.TopRowButton.Text = "上张";
			this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
			this.DownRowButton.ImageIndex = 10;
			this.DownRowButton.Tag = "DownRowButton";
			this.DownRowButton.Text = "下张";
			this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
			this.EndRowButton.ImageIndex = 11;
			this.EndRowButton.Tag = "EndRowButton";
			this.EndRowButton.Text = "末张";
			this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
			this.toolBarButton2.Pushed = true;
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.ExitButton.ImageIndex = 13;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.AbandonCheckButton.ImageIndex = 6;
			this.AbandonCheckButton.Tag = "AbandonCheckButton";
			this.AbandonCheckButton.Text = "弃审";
			this.CheckButton.ImageIndex = 5;
			this.CheckButton.Tag = "CheckButton";
			this.CheckButton.Text = "审核";
			this.SysHelpButton.ImageIndex = 12;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			this.CloseButton.ImageIndex = 16;
			this.CloseButton.Tag = "CloseButton";
			this.CloseButton.Text = "关闭";
			this.OpenButton.ImageIndex = 17;
			this.OpenButton.Tag = "OpenButton";
			this.OpenButton.Text = "打开";
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// Xs_CustomerPriceBill
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BillCodeObjectCode = "PriceCode";
			this.BillIdNumberCode = "1403";
			this.BillIDObjectCode = "PriceMainID";
			this.CheckObjectCode = "Checker";
			this.ClientSize = new System.Drawing.Size(680, 403);
			this.GetKyYearPeriodDateObjectCode = "BillDate";
			this.InputTextStylesCode = "Xs_CustomerPriceEdit";
			this.Name = "Xs_CustomerPriceBill";
			this.QueryConditionObjectCode = "PriceMainID";
			this.ServerAbandonCheckOperationObjectCode = "Xs_CustomerPrice_AbandonCheck";
			this.ServerCheckOperationObjectCode = "Xs_CustomerPrice_Check";
			this.ServerDelOperationObjectCode = "Xs_CustomerPrice_Delete";
			this.ServerInsertOperationObjectCode = "Xs_CustomerPrice_Insert";
			this.ServerQueryOperationObjectCode = "Xs_CustomerPrice_QueryOne";
			this.ServerUpdateOperationObjectCode = "Xs_CustomerPrice_Update";
			this.Text = "FrmBill---新增";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Xs_CustomerPriceBill_KeyDown);
			this.OperationStateChange += new System.EventHandler(this.Xs_CustomerPriceBill_OperationStateChange);
			this.Load += new System.EventHandler(this.Xs_CustomerPriceBill_Load);

		}
		#endregion

		#region 工具条状态控制
		/// <summary>
		/// Sets button enablement from OperationState alone. States 0 and 1 get the same layout:
		/// only Save and Quit are enabled and navigation is locked, so an unsaved edit cannot be
		/// left by paging. State 2 enables everything except Close and Open, which ToolStateData
		/// decides once a bill is shown. Any other value leaves the buttons unchanged.
		/// </summary>
		private void ToolState()
		{
			switch(OperationState)
			{
				case 0:
					AddButton.Enabled=false;
					UpdateButton.Enabled=false;
					DelButton.Enabled=false;
					SaveButton.Enabled=true;
					QuitButton.Enabled=true;
					
					HeadRowButton.Enabled=false;
					TopRowButton.Enabled=false;
					DownRowButton.Enabled=false;
					EndRowButton.Enabled=false;

					CheckButton.Enabled=false;
					AbandonCheckButton.Enabled=false;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					break;
				
				case 1:
					AddButton.Enabled=false;
					UpdateButton.Enabled=false;
					DelButton.Enabled=false;
					SaveButton.Enabled=true;
					QuitButton.Enabled=true;
					
					HeadRowButton.Enabled=false;
					TopRowButton.Enabled=false;
					DownRowButton.Enabled=false;
					EndRowButton.Enabled=false;

					CheckButton.Enabled=false;
					AbandonCheckButton.Enabled=false;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					break;
				
				case 2:
					AddButton.Enabled=true;
					UpdateButton.Enabled=true;
					DelButton.Enabled=true;
					SaveButton.Enabled=false;
					QuitButton.Enabled=false;
					
					HeadRowButton.Enabled=true;
					TopRowButton.Enabled=true;
					DownRowButton.Enabled=true;
					EndRowButton.Enabled=true;
					
					CheckButton.Enabled=true;
					AbandonCheckButton.Enabled=true;
					CloseButton.Enabled = false;
					OpenButton.Enabled = false;
					break;
			}
		}

		private void ToolStateData()
		{
			// A non-blank Checker value other than "null" means the bill is checked, so only
			// abandon-check is offered; otherwise only check is offered.
			if(FindControl(CheckObjectCode).Text.Trim()!=""&&FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				CheckButton.Enabled=false;
				AbandonCheckButton.Enabled=true;
			}
			else
			{
				CheckButton.Enabled=true;
				AbandonCheckButton.Enabled=false;
			}

			// The same rule on Stoper decides whether the bill counts as closed, which swaps Close
			// for Open.
			if(FindControl("Stoper").Text.Trim()!=""&&FindControl("Stoper").Text.Trim()!="null")
			{
				CloseButton.Enabled = false;
				OpenButton.Enabled = true;

			}
			else
			{
				CloseButton.Enabled = true;
				OpenButton.Enabled = false;

			}
		}
		#endregion

		#region 系统方法重写
		/// <summary>
		/// Loads the bill selected by the inherited query condition through the query operation and
		/// displays it.
		/// </summary>
		private void BrowseOperation()
		{
			DataSet vQueryData=null; 

			if(QueryOperation(ServerQueryOperationObjectCode,out vQueryData))
			{	
				BillBrowseData(vQueryData,false); 
				
				// When Copy is set, the check and close buttons are left as ToolState set them
				// instead of being taken from the copied bill's fields.
				if(!Copy)
					ToolStateData();
			}
			else
			{
				// On failure in browse state the inputs are reset. The server message is read from
				// the Exception table only if a dataset came back.
				if(OperationState==2)
					BillInputControlResume();

				if(vQueryData!=null)
					MessageWindow.Show(vQueryData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Validation runs first, then JudgeAmount, which returns true when a row is invalid;
		/// either one stops the save before any server call. State 0 inserts and state 1 updates,
		/// both passing GetBillData. Success moves to state 2, whose handler re-enables browsing
		/// and applies ToolStateData. In state 2 nothing is saved.
		/// </summary>
		private void SaveButtonOperation()
		{
			if(!BillDataValidity())
				return;

			if(JudgeAmount())
				return; 

			DataSet vOperationData=null;
			switch(OperationState)
			{
				case 0:
				if(SaveOperation(ServerInsertOperationObjectCode,GetBillData,out vOperationData))
					OperationState = 2;
				else
					MessageWindow.Show(vOperationData.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);				  
					break;
					
				
				case 1:
				if(SaveOperation(ServerUpdateOperationObjectCode,GetBillData,out vOperationData))
					OperationState = 2;
				else
					MessageWindow.Show(vOperationData.Tables[0].Rows[0]["Message"].ToString(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);							      
					break;
			}	
		}
	

		/// <summary>
		/// Guards run in order: a bill must be loaded (non-blank ID field), not closed and not
		/// checked. Then QueryCondition must exist and the user must confirm.
		/// </summary>
		private void DelButtonOperation()
		{			
			DataSet vOperationData=null;
			
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			if(FindControl("Stoper").Text.Trim()!=""&&FindControl("Stoper").Text.Trim()!="null")
			{
				MessageWindow.Show("当前单据已关闭,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}

			
			if(FindControl(CheckObjectCode).Text.Trim()!=""&&FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				MessageWindow.Show("当前单据已审核,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			if(QueryCondition==null)
				return;

			if(MessageWindow.Show("是否删除当前单据？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.No)
				return;//取消
			
			// After a successful delete the inputs are reset. If a query condition is still
			// present, the bill it points to is browsed again.
			if(DeleteOperation(ServerDelOperationObjectCode,out  vOperationData))//成功
			{	
				BillInputControlResume();//还原
				
				if(QueryCondition!=null)	
					BrowseOperation();
			}
			else
			{
				MessageWindow.Show(vOperationData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Uses the same loaded, not-closed and not-checked guards as delete. Passing them only
		/// switches to state 1, whose handler locks navigation and enables Save and Quit. Nothing
		/// reaches the server until SaveButtonOperation.
		/// </summary>
		private void UpdateButtonOperation()
		{
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			if(FindControl("Stoper").Text.Trim()!=""&&FindControl("Stoper").Text.Trim()!="null")
			{
				MessageWindow.Show("当前单据已关闭,不能修改！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			if(FindControl(CheckObjectCode).Text.Trim()!=""&&FindControl(CheckObjectCode).Text.Trim()!="null")
			{
				MessageWindow.Show("当前单据已审核,不能修改！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			OperationState = 1;
		}

		/// <summary>
		/// Discards edits. State 2 is set first so the toolbar returns to browse layout.
		/// BillInputControlResume then resets the inputs, and re-querying shows the saved data
		/// again, with BrowseOperation's ToolStateData call reading the reloaded fields.
		/// </summary>
		private void QuitButtonOperation()//放弃
		{
			OperationState = 2;
	
			BillInputControlResume();//还原

			if(QueryCondition!=null)	
				this.BrowseOperation();
		}

		/// <summary>
		/// Only requires a loaded bill; the toolbar state is what keeps Check away from already
		/// checked bills.
		/// </summary>
		private void CheckButtonOperation()
		{
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			// The condition table is copied so the added Name/Value rows do not change the base
			// form's own condition. For example, a condition with one PriceMainID row goes to the
			// server with three rows: PriceMainID, Checker and CheckDate.
			DataTable vQueryCondition=base.QueryCondition.Copy();

			DataRow vNewRow=vQueryCondition.NewRow();
			vNewRow["Name"]="Checker";
			vNewRow["Value"]=StaticVariable.OperationUserCode;
			vQueryCondition.Rows.Add(vNewRow);

			vNewRow=vQueryCondition.NewRow();
			vNewRow["Name"]="CheckDate";
			vNewRow["Value"]=StaticVariable.NewDateTime.ToString();
			vQueryCondition.Rows.Add(vNewRow);


			DataSet vOperationData=null;

			// On success the checker code, name and date fields are filled locally without
			// re-querying, so ToolStateData now sees a checked bill and offers abandon-check.
			if(CheckOperation(ServerCheckOperationObjectCode,vQueryCondition,out vOperationData))
			{
				((MyInputText)FindControl(CheckObjectCode)).TextBoxText=StaticVariable.OperationUserCode;
				((MyInputText)FindControl("CheckerName")).TextBoxText=StaticVariable.OperationUserName;
				((MyInputText)FindControl("CheckDate")).TextBoxText=StaticVariable.NewDateTime.ToString();
				ToolStateData();
			}
			else
			{
				MessageWindow.Show(vOperationData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Sends an unchanged copy of the condition. On success it clears the three check fields so
		/// ToolStateData offers Check again.
		/// </summary>
		private void AbandonCheckButtonOperation()
		{
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}

			DataTable vQueryCondition=base.QueryCondition.Copy();
			DataSet vOperationData=null;

			if(AbandonCheckOperation(ServerAbandonCheckOperationObjectCode,vQueryCondition,out vOperationData))
			{
				((MyInputText)FindControl(CheckObjectCode)).TextBoxText="";
				((MyInputText)FindControl("CheckerName")).TextBoxText="";
				((MyInputText)FindControl("CheckDate")).TextBoxText="";
				ToolStateData();
			}
			else
			{
				MessageWindow.Show(vOperationData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}
		/// <summary>
		/// Adds a Stoper row carrying the current user code to a copy of the condition and calls
		/// the close operation by name. On success only the Stoper field is updated, which is
		/// enough for ToolStateData to swap Close for Open.
		/// </summary>
		private void CloseButtonOperation()
		{
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}


			DataTable vQueryCondition=base.QueryCondition.Copy();

			DataRow vNewRow=vQueryCondition.NewRow();
			vNewRow["Name"]="Stoper";
			vNewRow["Value"]=StaticVariable.OperationUserCode;
			vQueryCondition.Rows.Add(vNewRow);

			DataSet vOperationData=null;

			if(PublicServerOperation("Xs_CustomerPrice_Close",vQueryCondition,out vOperationData))
			{
				FindControl("Stoper").Text=StaticVariable.OperationUserCode;
				ToolStateData();
			}
			else
			{
				MessageWindow.Show(vOperationData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}

			// The returned dataset is disposed in both outcomes, after any error message has been
			// read from it.
			if(vOperationData!=null)
				vOperationData.Dispose();
		}

		/// <summary>
		/// Mirrors CloseButtonOperation with the plain condition copy and no extra row. On success
		/// Stoper is cleared, so ToolStateData offers Close again.
		/// </summary>
		private void OpenButtonOperation()
		{
			if(FindControl(QueryConditionObjectCode).Text.Trim()=="")
			{
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return ;
			}

			DataTable vQueryCondition=base.QueryCondition.Copy();

			

			DataSet vOperationData=null;

			if(PublicServerOperation("Xs_CustomerPrice_Open",vQueryCondition,out vOperationData))
			{
				FindControl("Stoper").Text="";
				ToolStateData();
			}
			else
			{
				MessageWindow.Show(vOperationData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}

			if(vOperationData!=null)
				vOperationData.Dispose();
		}





		/// <summary>
		/// The base paging methods return a flag, and the bill is browsed only when it is true; the
		/// same pattern holds for EndRowButtonOperation.
		/// </summary>
		private void HeadRowButtonOperation()//首记录
		{
			if(HeadPage())
				BrowseOperation();
		}

		private void EndRowButtonOperation()//尾记录
		{
			if(EndPage())
				BrowseOperation();
		}
		
		/// <summary>
		/// When TopPage returns false, HeadPage is tried, and the bill is browsed if that call
		/// returns true.
		/// </summary>
		private void TopRowButtonOperation()//前一记录
		{
			if(TopPage())
				BrowseOperation();
			else
				if(HeadPage())
				BrowseOperation();
		}
		
		/// <summary>
		/// When DownPage returns false, EndPage is tried, and the bill is browsed if that call
		/// returns true.
		/// </summary>
		private void DownRowButtonOperation()//后一记录
		{
			if(DownPage())
				BrowseOperation();
			else
				if(EndPage())
				BrowseOperation();
		}

		/// <summary>
		/// Asks the base for a new bill ID and code. The request uses the company selected in
		/// CompanyID, the number in BillIdNumberCode and the text of the BillDate field, and the
		/// results are written into the PriceCode and PriceMainID fields. With no company selected,
		/// or when the call returns false, the fields keep their values.
		/// </summary>
		private void GetBillIdCodeOperation()
		{
			string vBillID=null;
			string vBillCode=null;
			InputComboBox vComboBox = (InputComboBox)FindControl("CompanyID");
			if(vComboBox.SelectedValue==null)
			return;

			if(GetBillIdCode(vComboBox.SelectedValue.ToString(),BillIdNumberCode,FindControl(GetKyYearPeriodDateObjectCode).Text,"",false,out vBillID,out vBillCode))
			{
				FindControl(BillCodeObjectCode).Text = vBillCode;
				FindControl(BillIDObjectCode).Text = vBillID;
			}
		}
		#endregion

		#region 工具栏操作
		/// <summary>
		/// Clicks on buttons without a Tag, the separators, are ignored. Every other click must
		/// pass SecurityOperation before its Tag selects the action.
		/// </summary>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button.Tag==null)
				return;

			
			if(!SecurityOperation(sender,e.Button.Tag.ToString()))
				return;

			switch(e.Button.Tag.ToString())
			{
				case "AddButton":
					// Add needs no method of its own: setting state 0 lets the state-change
					// handler lay out the toolbar and fetch a new bill ID and code.
					OperationState = 0;
					break;
				case "UpdateButton":
					UpdateButtonOperation();
					break;
				case "QuitButton":
					QuitButtonOperation();
					break;
				case "SaveButton":
					SaveButtonOperation();
					break;
				case "DelButton":
					DelButtonOperation();
					break;
				case "CheckButton":
					CheckButtonOperation();
					break;
				case "AbandonCheckButton":
					AbandonCheckButtonOperation();
					break;
				case "HeadRowButton":
					HeadRowButtonOperation();
					break;
				case "EndRowButton":
					EndRowButtonOperation();
					break;
				case "TopRowButton":
					TopRowButtonOperation();
					break;
				case "DownRowButton":
					DownRowButtonOperation();
					break;
				case "SysHelpButton":
					// Help is delivered as a simulated F1 keystroke; the KeyDown F1 case does
					// nothing itself.
					System.Windows.Forms.SendKeys.Send("{F1}");
					break;
				case "ExitButton":
					this.Close();
					break;
				case "CloseButton":
					CloseButtonOperation();
					break;
				case "OpenButton":
					OpenButtonOperation();
					break;
			}
		} 
		#endregion
		
		#region 窗体事件相应
		/// <summary>
		/// Order matters here. ToolState first sets the state's base layout, then state 0 fetches a
		/// fresh ID and code for the new bill, and state 2 lets ToolStateData override the check
		/// and close buttons.
		/// </summary>
		private void Xs_CustomerPriceBill_OperationStateChange(object sender, System.EventArgs e)
		{
			ToolState();
		
			if(OperationState==0)
				GetBillIdCodeOperation();

			if(OperationState==2)
				ToolStateData();
		}

		/// <summary>
		/// Browses as soon as the form opens in state 2 or as a copy. Copy is cleared after that
		/// first browse, so later browses apply ToolStateData normally.
		/// </summary>
		private void Xs_CustomerPriceBill_Load(object sender, System.EventArgs e)
		{
			ToolState();
			if(OperationState==2 || Copy)
			{
				BrowseOperation();
				Copy=false;
			}
		}

		/// <summary>
		/// Shortcuts act only when the matching button is enabled, so they follow ToolState. F5 and
		/// F3 repeat the toolbar's permission check. F6 and the Ctrl+navigation keys skip it, and
		/// SecurityOperation would allow those Tags anyway.
		/// </summary>
		private void Xs_CustomerPriceBill_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
					//新增
				case Keys.F5 :
					
					if(AddButton.Enabled)
					{
						if(!SecurityOperation(sender,AddButton.Tag.ToString()))
							return;	

						OperationState = 0;
					}
					break;
					
				case Keys.F3 :
					
					if(UpdateButton.Enabled)
					{
						if(!SecurityOperation(sender,UpdateButton.Tag.ToString()))
							return;

						UpdateButtonOperation();
					}
					break;
					
				case Keys.F6 :
					
					if(SaveButton.Enabled)
						SaveButtonOperation();
					break;
					
				case Keys.PageDown:
					
					// PageDown, PageUp, Home and End act only while Control is held, checked
					// through the form's ModifierKeys at the time of the key event.
					if((ModifierKeys & Keys.Control)==Keys.Control && DownRowButton.Enabled)
						DownRowButtonOperation();
					break;
					
				case Keys.PageUp:
					
					if((ModifierKeys & Keys.Control)==Keys.Control && TopRowButton.Enabled)
						TopRowButtonOperation();
					break;
					
				case Keys.Home:
					if((ModifierKeys & Keys.Control)==Keys.Control && HeadRowButton.Enabled)
						HeadRowButtonOperation();					
					break;
					
				case Keys.End:
					if((ModifierKeys & Keys.Control)==Keys.Control && EndRowButton.Enabled)
						EndRowButtonOperation();	
					break;
					
				case Keys.F1 :
					
					break;
			}
		}
		#endregion

		#region 工具条操作安全控制
		/// <summary>
		/// Maps Tags to function codes: Add, Update and Delete need the edit right, while Check and
		/// AbandonCheck need the check right. Any other Tag, and a blank one, is allowed without
		/// calling CommonFunction.Security.
		/// </summary>
		private bool SecurityOperation(object sender,string KeyString)
		{
			if(KeyString.Trim()=="")
				return true;


			string  vFuncCode="Xs_CustomerPrice_Edit";
			string  vCheckFuncCode="Xs_CustomerPrice_Check";


			switch(KeyString)
			{
				case "AddButton":
					return CommonFunction.Security(vFuncCode);
			
				case "UpdateButton":
					return CommonFunction.Security(vFuncCode);
			
				case "DelButton":
					return CommonFunction.Security(vFuncCode);

				case "CheckButton":
					return CommonFunction.Security(vCheckFuncCode);
			
				case "AbandonCheckButton":
					return CommonFunction.Security(vCheckFuncCode);
			}
			
			return true;
		}	
		#endregion

		#region 终止数量不能小于起始数量
		/// <summary>
		/// Scans the data rows below the fixed rows. At the first row whose EndAmount is below its
		/// StartAmount it shows a message and returns true; for example, start 100 and end 50 stops
		/// the save. Rows where either cell is null are skipped. The row number in the message is
		/// the grid index i.
		/// </summary>
		private bool JudgeAmount()
		{
			GridInput vGridInput=(GridInput)FindControl("Grid");

			for(int i=vGridInput.Rows.Fixed;i<vGridInput.Rows.Count;i++)
			{
				if(vGridInput[i,"StartAmount"]!=null && vGridInput[i,"EndAmount"]!=null && System.Decimal.Parse(vGridInput[i,"EndAmount"].ToString()) < System.Decimal.Parse(vGridInput[i,"StartAmount"].ToString()))
				{
					MessageWindow.Show("第("+i+")行,终止数量不能小于起始数量！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Stop);
					return true;
				}				
			}
			return false;
		}
		#endregion

	}
}
