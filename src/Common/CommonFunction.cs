/*
 * Gives the rest of the program a right check for the current operator and one way to run SQL text
 * or stored procedures against the MySQL connection string named ZENLEREX in the configuration.
 * Security builds on GetDataSet and reads the operator code from StaticVariable at the moment it
 * is called.
 */
using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using MySqlConnector;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公共函数：权限与数据库访问
	/// </summary>
	public class CommonFunction
	{
		#region 权限控制
		/// <summary>
		/// 操作员拥有该功能的权限时为真，否则提示并为假。
		/// </summary>
		public static bool Security(string vFuncCode)
		{
			// count(*) returns one row with one cell, and any matching right row lets the operator
			// pass.
			DataSet vData = GetDataSet("SELECT count(*) FROM Sys_UserRight WHERE UserCode=@UserCode AND FuncCode=@FuncCode", CommandType.Text,
				"UserCode", StaticVariable.OperationUserCode, "FuncCode", vFuncCode);
			if(Convert.ToInt32(vData.Tables[0].Rows[0][0]) > 0)
				return true;

			MessageWindow.Show("您没有此项操作的权限！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			return false;
		}
		#endregion

		#region 数据库访问
		/// <summary>
		/// 执行语句或存储过程，参数按名称、值成对给出；每个结果集为一张表。
		/// </summary>
		public static DataSet GetDataSet(string vCommandText, CommandType vCommandType, params object[] vParameters)
		{
			using(MySqlConnection vConnection = new MySqlConnection(ConfigurationManager.ConnectionStrings["ZENLEREX"].ConnectionString))
			{
				MySqlCommand vCommand = new MySqlCommand(vCommandText, vConnection);
				vCommand.CommandType = vCommandType;
				// Parameters come in name, value pairs, and each name gets an @ prefix:
				// ("UserCode", "admin") becomes @UserCode = admin.
				for(int i = 0; i < vParameters.Length; i += 2)
					vCommand.Parameters.AddWithValue("@" + vParameters[i], vParameters[i + 1]);

				DataSet vData = new DataSet();
				// Fill opens and closes the connection itself, and each result set becomes one
				// table; a statement that returns no rows gives a set with no tables.
				new MySqlDataAdapter(vCommand).Fill(vData);
				return vData;
			}
		}
		#endregion
	}
}
