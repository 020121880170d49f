/*
 * Starts the program on the customer price bill window built by OpenCustomerPriceBill, which the
 * tests also call to get the same window.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(OpenCustomerPriceBill());
		}

		/// <summary>
		/// 操作员取自设置（代替登录），姓名取自用户表；客户价格单以浏览状态打开，最新的单据为当前单据。
		/// </summary>
		public static Xs_CustomerPriceBill OpenCustomerPriceBill()
		{
			StaticVariable.OperationUserCode = ConfigurationManager.AppSettings["OperationUserCode"];
			// Takes the first row, so the configured code must exist in Sys_User.
			StaticVariable.OperationUserName = CommonFunction.GetDataSet("SELECT UserName FROM Sys_User WHERE UserCode=@UserCode", CommandType.Text,
				"UserCode", StaticVariable.OperationUserCode).Tables[0].Rows[0][0].ToString();

			List<string> vBillIDList = new List<string>();
			// Ordered by bill date and then ID, so the last ID is the newest bill, which
			// SetBillList makes current; the state is set after the list, so the window opens in
			// browse.
			foreach(DataRow vRow in CommonFunction.GetDataSet("SELECT PriceMainID FROM Xs_CustomerPriceMain ORDER BY BillDate, PriceMainID", CommandType.Text).Tables[0].Rows)
				vBillIDList.Add(vRow[0].ToString());

			Xs_CustomerPriceBill vBill = new Xs_CustomerPriceBill();
			vBill.SetBillList(vBillIDList);
			vBill.OperationState = 2;
			return vBill;
		}
	}
}
