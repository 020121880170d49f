/*
 * Opens the customer price bill window the same way Program does, on tables emptied and refilled
 * for each test, and drives it as a user would. Buttons are found in FrmBill's toolbar by Tag and
 * pressed by raising the toolbar's click, keys go to the customer field's window procedure, and a
 * message box raised meanwhile is answered by a timer that records its text. Parallel tests are
 * off for the assembly because every test shares one database and the static operator code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using ZENLEREX.Client;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.Common;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZENLEREX.Client.Tests
{
	/// <summary>The window as the program opens it, on a database holding only the bills that a test puts there.</summary>
	public class BillWindow : IDisposable
	{
		public Xs_CustomerPriceBill Form;
		public readonly List<string> Messages = new List<string>();

		public BillWindow(params string[] bills)
		{
			// Clearing Sys_BillNumber as well makes new IDs and codes start again at 0001 in each
			// test.
			foreach(string sql in new[] { "DELETE FROM Xs_CustomerPriceGrid", "DELETE FROM Xs_CustomerPriceMain", "DELETE FROM Sys_BillNumber" })
				Sql(sql);
			// Each bill gets its ID in both of its first two columns, company 01 and a later date
			// than the one before; an ID containing 审 gets admin as checker, one containing 关 gets
			// admin as stoper, and the rest get NULL.
			for(int i = 0; i < bills.Length; i++)
				Sql("INSERT INTO Xs_CustomerPriceMain VALUES(@ID, @ID, '01', @Date, '客户', @Checker, NULL, @Stoper)", "ID", bills[i],
					"Date", "2026-01-0" + (i + 1), "Checker", bills[i].Contains("审") ? "admin" : null, "Stoper", bills[i].Contains("关") ? "admin" : null);
			Form = Program.OpenCustomerPriceBill();
			// Show and one DoEvents round let the window load before the test reads it.
			Form.Show();
			Application.DoEvents();
		}

		public static DataTable Sql(string sql, params object[] parameters)
		{
			DataSet data = CommonFunction.GetDataSet(sql, CommandType.Text, parameters);
			// A statement that returns no rows gives a set with no tables, hence the null.
			return data.Tables.Count > 0 ? data.Tables[0] : null;
		}

		public string this[string name]
		{
			get { return Form.FindControl(name).Text; }
			set { Form.FindControl(name).Text = value; }
		}

		/// <summary>
		/// Adds through DataGridView's rows, since the GridInput Rows collection cannot add.
		/// </summary>
		public void AddGridRow(params object[] values)
		{
			((DataGridView)Form.FindControl("Grid")).Rows.Add(values);
		}

		public ToolBarButton Button(string tag)
		{
			// Matches Tag by string equality and returns null when no button has it.
			foreach(ToolBarButton button in Toolbar.Buttons)
				if(tag.Equals(button.Tag))
					return button;
			return null;
		}

		private ToolBar Toolbar
		{
			// toolBarBase is protected, so it is read by reflection on FrmBill.
			get { return (ToolBar)typeof(ZENLEREX.Win.Frm.FrmBill).GetField("toolBarBase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form); }
		}

		/// <summary>Clicks a toolbar button; a message box that comes up is answered and its text kept in Messages.</summary>
		public void Click(string tag, DialogResult answer = DialogResult.OK)
		{
			// OnButtonClick raises the toolbar's ButtonClick just as a real click does.
			Answering(answer, () => typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Toolbar, new object[] { new ToolBarButtonClickEventArgs(Button(tag)) }));
		}

		/// <summary>A key pressed in the customer field.</summary>
		public void Key(Keys key)
		{
			Control box = Form.FindControl("CustomerName");
			// 0x100 is the Windows key-down message; handing it to the text box's WndProc lets
			// KeyPreview pass it to the form's KeyDown first.
			object[] message = { Message.Create(box.Handle, 0x100, (IntPtr)key, IntPtr.Zero) };
			Answering(DialogResult.OK, () => typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, message));
		}

		private void Answering(DialogResult answer, Action action)
		{
			// A message box blocks action(), but its modal loop still runs this timer, which looks
			// for an open box every 50 ms, keeps its text and closes it with answer, one box per
			// tick.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach(Form open in Application.OpenForms)
				{
					if(open.GetType().Name == "MessageBoxForm")
					{
						// The type name and private field are those of the message box form in the
						// Windows Forms implementation in use.
						Messages.Add((string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open));
						open.DialogResult = answer;
						break;
					}
				}
			};
			timer.Start();
			try
			{
				action();
				// The extra DoEvents rounds let work posted by the click finish before the test
				// checks.
				for(int i = 0; i < 10; i++)
					Application.DoEvents();
			}
			finally
			{
				// The timer is disposed even when the action throws, so it cannot answer the boxes
				// of a later call.
				timer.Dispose();
			}
		}

		public void Dispose()
		{
			Form.Dispose();
		}
	}
}
