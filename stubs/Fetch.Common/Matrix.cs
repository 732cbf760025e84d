// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;

namespace Fetch.Common
{
    /// <summary>
    /// A fixed-size grid of values addressed by 1-based row and column.
    /// </summary>
    public class Matrix
    {
        private readonly object[,] _Cells;

        public Matrix(int cols, int rows)
        {
            _Cells = new object[rows, cols];
        }

        public object this[int row, int col]
        {
            get { return _Cells[row - 1, col - 1]; }
            set { _Cells[row - 1, col - 1] = value; }
        }

        public int RowCount
        {
            get { return _Cells.GetLength(0); }
        }
    }
}
