// Stand-in for ComponentOne's C1FlexGrid, a commercial grid that no registry here serves: only the members
// that the client calls, built on DataGridView. As in the grid it stands for, row 0 is the fixed header row.
using System;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : DataGridView
	{
		public new RowCollection Rows
		{
			get { return new RowCollection(this); }
		}

		/// <summary>The cell of a row and a column's name; null for an empty cell.</summary>
		public object this[int row, string columnName]
		{
			get
			{
				object value = base.Rows[row - Rows.Fixed].Cells[columnName].Value;
				return value == null || value is DBNull || value.ToString() == "" ? null : value;
			}
		}
	}

	public class RowCollection
	{
		private readonly DataGridView grid;

		internal RowCollection(DataGridView grid)
		{
			this.grid = grid;
		}

		public int Fixed
		{
			get { return 1; }
		}

		public int Count
		{
			get { return grid.RowCount + Fixed; }
		}
	}
}

namespace C1.Win.C1FlexGrid.Util
{
	// The client imports this namespace and calls nothing in it.
	internal class NamespaceHolder
	{
	}
}
