/*
 * Holds process-wide values: the prompt title, and the operator's code and name filled in at
 * startup.
 */
using System;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统公共变量：操作员与提示框标题
	/// </summary>
	public class StaticVariable
	{
		public static string MessageBoxTitle = "系统提示";
		public static string OperationUserCode;
		public static string OperationUserName;

		public static DateTime NewDateTime
		{
			// Read afresh on each access, so it gives the current local time.
			get { return DateTime.Now; }
		}
	}
}
