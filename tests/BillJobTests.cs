/*
 * Drives the customer price bill window through its toolbar buttons and function keys, one job per
 * test, and checks both the window and the rows in the database. Each test opens a fresh
 * BillWindow holding only the bills it names; an ID containing 审 is stored approved and one
 * containing 关 closed, and the last bill named is the current one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;

namespace ZENLEREX.Client.Tests
{
	/// <summary>One test a job of the customer price bill window, each through its toolbar or keys, on the database.</summary>
	public class BillJobTests
	{
		private static object Db(string sql, string id)
		{
			return BillWindow.Sql(sql, "ID", id).Rows[0][0];
		}

		[Fact]
		public void OpenShowsTheNewestBillInBrowseState()
		{
			using(BillWindow w = new BillWindow("A1", "A2审"))
			{
				// A2审 is the newest, so it opens as current; being approved, it can be withdrawn
				// but not checked again.
				Assert.Equal("A2审", w["PriceMainID"]);
				Assert.Equal("管理员", w["CheckerName"]);
				Assert.Equal(2, w.Form.OperationState);
				Assert.True(((TextBox)w.Form.FindControl("CustomerName")).ReadOnly);
				Assert.True(w.Button("AddButton").Enabled);
				Assert.False(w.Button("SaveButton").Enabled);
				Assert.False(w.Button("CheckButton").Enabled);
				Assert.True(w.Button("AbandonCheckButton").Enabled);
				Assert.True(w.Button("CloseButton").Enabled);
				Assert.False(w.Button("OpenButton").Enabled);
			}
		}

		[Fact]
		public void AddGivesANewIdAndCodeOfTheBillDatesMonthEachTime()
		{
			using(BillWindow w = new BillWindow())
			{
				// F5 pressed in the customer field reaches the form's key handling; the code is
				// the bill date's year and month plus a four-digit counter, and the ID adds a
				// fixed prefix.
				w.Key(Keys.F5);
				Assert.Equal(0, w.Form.OperationState);
				Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), w["BillDate"]);
				Assert.Equal(DateTime.Today.ToString("yyyyMM") + "0001", w["PriceCode"]);
				Assert.Equal("011403" + w["PriceCode"], w["PriceMainID"]);
				Assert.False(w.Button("AddButton").Enabled);
				Assert.False(((TextBox)w.Form.FindControl("CustomerName")).ReadOnly);
				// Quitting does not give the number back, so the next add gets 0002.
				w.Click("QuitButton");
				w.Click("AddButton");
				Assert.Equal(DateTime.Today.ToString("yyyyMM") + "0002", w["PriceCode"]);
			}
		}

		[Fact]
		public void SaveInsertsTheNewBillWithItsGrid()
		{
			using(BillWindow w = new BillWindow())
			{
				w.Click("AddButton");
				w["CustomerName"] = "客户甲";
				// Cells follow the grid column order: the second is the start amount and the third
				// the end amount, 100 here.
				w.AddGridRow("商品一", "1", "100", "9.5");
				w.Key(Keys.F6);
				Assert.Empty(w.Messages);
				Assert.Equal(2, w.Form.OperationState);
				// CompanyID 01 comes from the first company being selected when the bill was
				// added.
				Assert.Equal("客户甲01", Db("SELECT concat(CustomerName, CompanyID) FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", w["PriceMainID"]));
				Assert.Equal(100m, Db("SELECT EndAmount FROM Xs_CustomerPriceGrid WHERE PriceMainID=@ID", w["PriceMainID"]));
				// Checking the saved bill stores the operator code.
				w.Click("CheckButton");
				Assert.Equal("admin", Db("SELECT Checker FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", w["PriceMainID"]));
			}
		}

		[Fact]
		public void EditSavesAnUpdate()
		{
			using(BillWindow w = new BillWindow("A1"))
			{
				// F3 enters edit (state 1) on the current bill.
				w.Key(Keys.F3);
				Assert.Equal(1, w.Form.OperationState);
				w["CustomerName"] = "客户乙";
				w.Click("SaveButton");
				Assert.Equal(2, w.Form.OperationState);
				Assert.Equal("客户乙", Db("SELECT CustomerName FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
			}
		}

		[Fact]
		public void QuitReloadsTheBill()
		{
			using(BillWindow w = new BillWindow("A1"))
			{
				w.Click("UpdateButton");
				w["CustomerName"] = "改过";
				// Quit throws the edit away and reloads the stored customer.
				w.Click("QuitButton");
				Assert.Equal(2, w.Form.OperationState);
				Assert.Equal("客户", w["CustomerName"]);
			}
		}

		[Fact]
		public void DeleteAsksThenRemovesTheBillAndShowsTheNext()
		{
			using(BillWindow w = new BillWindow("A1", "A2", "A3"))
			{
				// The list opens at A3, and TopRowButton steps back to A2.
				w.Click("TopRowButton");
				w.Click("DelButton", DialogResult.No);
				Assert.Equal("A2", w["PriceMainID"]);
				w.Click("DelButton", DialogResult.Yes);
				// Both questions are recorded, the refused one and the answered one; deleting A2
				// then shows the next bill, A3, and deleting the last, A3, falls back to A1.
				Assert.Equal(new[] { "是否删除当前单据？", "是否删除当前单据？" }, w.Messages);
				Assert.Equal(0L, Db("SELECT count(*) FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A2"));
				Assert.Equal("A3", w["PriceMainID"]);
				w.Click("DelButton", DialogResult.Yes);
				Assert.Equal("A1", w["PriceMainID"]);
			}
		}

		[Fact]
		public void ApproveAndWithdrawRecordAndClearTheChecker()
		{
			using(BillWindow w = new BillWindow("A1"))
			{
				w.Click("CheckButton");
				Assert.Equal("admin", Db("SELECT Checker FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
				Assert.Equal("管理员", w["CheckerName"]);
				Assert.False(w.Button("CheckButton").Enabled);
				w.Click("AbandonCheckButton");
				// Withdrawing clears the check date in the database and the checker in the window.
				Assert.Equal(DBNull.Value, Db("SELECT CheckDate FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
				Assert.Equal("", w["Checker"]);
				Assert.True(w.Button("CheckButton").Enabled);
			}
		}

		[Fact]
		public void CloseAndOpenRecordAndClearTheStoper()
		{
			using(BillWindow w = new BillWindow("A1"))
			{
				w.Click("CloseButton");
				// Closing stores the operator as stoper and enables opening.
				Assert.Equal("admin", Db("SELECT Stoper FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
				Assert.True(w.Button("OpenButton").Enabled);
				w.Click("OpenButton");
				Assert.Equal(DBNull.Value, Db("SELECT Stoper FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
				Assert.Equal("", w["Stoper"]);
				Assert.True(w.Button("CloseButton").Enabled);
			}
		}

		[Fact]
		public void NavigationStaysInsideTheList()
		{
			using(BillWindow w = new BillWindow("A1", "A2", "A3"))
			{
				List<string> shown = new List<string>();
				// From A3, Down is refused, Top goes to A2, Head to A1, Top is refused, Down goes
				// to A2 and End back to A3.
				foreach(string tag in new[] { "DownRowButton", "TopRowButton", "HeadRowButton", "TopRowButton", "DownRowButton", "EndRowButton" })
				{
					w.Click(tag);
					shown.Add(w["PriceMainID"]);
				}
				Assert.Equal(new[] { "A3", "A2", "A1", "A1", "A2", "A3" }, shown);
			}
		}

		[Fact]
		public void AUserWithoutTheCheckRightIsRefused()
		{
			using(BillWindow w = new BillWindow("A1"))
			{
				// Security reads the operator code at click time, so switching it after opening is
				// enough; the test expects this code to lack the check right and nothing to be
				// written.
				ZENLEREX.Win.Common.StaticVariable.OperationUserCode = "clerk";
				w.Click("CheckButton");
				Assert.Equal(new[] { "您没有此项操作的权限！" }, w.Messages);
				Assert.Equal(DBNull.Value, Db("SELECT Checker FROM Xs_CustomerPriceMain WHERE PriceMainID=@ID", "A1"));
			}
		}

		[Fact]
		public void HelpListsTheActionsWithTheirKeys()
		{
			using(BillWindow w = new BillWindow())
			{
				w.Key(Keys.F1);
				// The help lines follow toolbar order and show each action's key in brackets.
				Assert.Contains("新增一张单据(F5)\n修改当前单据(F3)\n删除", Assert.Single(w.Messages));
			}
		}

		[Fact]
		public void ExitClosesTheWindow()
		{
			using(BillWindow w = new BillWindow())
			{
				// Exit disposes the form; BillWindow's own Dispose then disposes it again, which
				// Windows Forms allows.
				w.Click("ExitButton");
				Assert.True(w.Form.IsDisposed);
			}
		}

		[Fact]
		public void ACopyIsANewBillWithTheSourcesCustomerAndGrid()
		{
			using(BillWindow w = new BillWindow("A1审"))
			{
				// The copy window below is built after this insert, so it sees the row.
				BillWindow.Sql("INSERT INTO Xs_CustomerPriceGrid VALUES(@ID, 1, '商品一', 1, 100, 9.5)", "ID", "A1审");
				Xs_CustomerPriceBill copy = new Xs_CustomerPriceBill();
				copy.SetBillList(new[] { "A1审" });
				copy.Copy = true;
				// With Copy set, entering new carries over the source's customer and grid while
				// giving a fresh ID, and the checker is not carried over.
				copy.OperationState = 0;
				copy.Show();
				Application.DoEvents();
				Assert.Equal("客户", copy.FindControl("CustomerName").Text);
				Assert.Equal("", copy.FindControl("Checker").Text);
				Assert.Equal("011403" + DateTime.Today.ToString("yyyyMM") + "0001", copy.FindControl("PriceMainID").Text);
				// Row 1 is the first data row, because GridInput counts one fixed header row; an
				// empty cell would read as null.
				Assert.Equal(100m, ((ZENLEREX.Win.UserControl.GridInput)copy.FindControl("Grid"))[1, "EndAmount"]);
				// This form does not belong to BillWindow, so it is disposed here.
				copy.Dispose();
			}
		}
	}
}
