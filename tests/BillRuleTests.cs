/*
 * Checks the refusals the bill jobs depend on: edit and delete with no bill, a closed bill or an
 * approved one, a grid row whose end is below its start, an empty required field, a date the
 * database rejects, and adding with no company.
 */
using System.Windows.Forms;
using Xunit;

namespace ZENLEREX.Client.Tests
{
	/// <summary>The rules that the jobs rest on: what the window and the database refuse.</summary>
	public class BillRuleTests
	{
		[Fact]
		public void EditAndDeleteRefuseNoBillAClosedAndAnApprovedBill()
		{
			// Three cases: no bill, a closed bill (关) and an approved one (审); with no bill both
			// refusals are the same message, while otherwise each one names the job.
			string[][] bills = { new string[0], new[] { "A1关" }, new[] { "A1审" } };
			string[] refusals = { "当前无可操作的单据！", "当前单据已关闭,不能", "当前单据已审核,不能" };
			for(int i = 0; i < bills.Length; i++)
			{
				using(BillWindow w = new BillWindow(bills[i]))
				{
					w.Click("UpdateButton");
					w.Click("DelButton", DialogResult.Yes);
					Assert.Equal(2, w.Form.OperationState);
					Assert.Equal(i == 0 ? new[] { refusals[0], refusals[0] } : new[] { refusals[i] + "修改！", refusals[i] + "删除！" }, w.Messages);
					// count(*) comes back as a long, so the expected count is cast; it equals the
					// bills inserted, so nothing was deleted.
					Assert.Equal((long)bills[i].Length, BillWindow.Sql("SELECT count(*) FROM Xs_CustomerPriceMain").Rows[0][0]);
				}
			}
		}

		[Fact]
		public void SaveRefusesARowWhoseEndAmountIsBelowItsStartWithTheRowNumber()
		{
			using(BillWindow w = new BillWindow())
			{
				w.Click("AddButton");
				w["CustomerName"] = "客户甲";
				// The second row's end, 50, is below its start, 100, so the message names row 2
				// and nothing is stored.
				w.AddGridRow("商品一", "1", "10", "5");
				w.AddGridRow("商品二", "100", "50", "4");
				w.Click("SaveButton");
				Assert.Equal(new[] { "第(2)行,终止数量不能小于起始数量！" }, w.Messages);
				Assert.Equal(0, w.Form.OperationState);
				Assert.Equal(0L, BillWindow.Sql("SELECT count(*) FROM Xs_CustomerPriceMain").Rows[0][0]);
			}
		}

		[Fact]
		public void SaveNamesTheFirstEmptyRequiredFieldThenShowsTheDatabasesRefusal()
		{
			using(BillWindow w = new BillWindow())
			{
				w.Click("AddButton");
				// The first save stops at the empty date inside the window; the second passes that
				// check with a day February lacks, and the database's refusal is shown while the
				// window stays in new.
				w["BillDate"] = "";
				w.Click("SaveButton");
				w["BillDate"] = "2026-02-30";
				w["CustomerName"] = "客户甲";
				w.Click("SaveButton");
				Assert.Equal(new[] { "单据日期不能为空！", "单据日期不正确！" }, w.Messages);
				Assert.Equal(0, w.Form.OperationState);
			}
		}

		[Fact]
		public void AddWithoutACompanyGivesNoIdOrCode()
		{
			// Sys_Company is copied aside and emptied so the company box has no items; the finally
			// block restores it whatever the asserts do.
			BillWindow.Sql("CREATE TABLE Sys_CompanySaved AS SELECT * FROM Sys_Company");
			BillWindow.Sql("DELETE FROM Sys_Company");
			try
			{
				using(BillWindow w = new BillWindow())
				{
					w.Click("AddButton");
					Assert.Equal(0, w.Form.OperationState);
					// With no company, neither the ID nor the code is filled.
					Assert.Equal("", w["PriceMainID"] + w["PriceCode"]);
				}
			}
			finally
			{
				BillWindow.Sql("INSERT INTO Sys_Company SELECT * FROM Sys_CompanySaved");
				BillWindow.Sql("DROP TABLE Sys_CompanySaved");
			}
		}
	}
}
