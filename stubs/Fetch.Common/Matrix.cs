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
            if (cols < 0)
            {
                throw new ArgumentOutOfRangeException("cols");
            }
            if (rows < 0)
            {
                throw new ArgumentOutOfRangeException("rows");
            }
            _Cells = new object[rows, cols];
        }

        public object this[int row, int col]
        {
            get
            {
                Check(row, col);
                return _Cells[row - 1, col - 1];
            }
            set
            {
                Check(row, col);
                _Cells[row - 1, col - 1] = value;
            }
        }

        public int RowCount
        {
            get { return _Cells.GetLength(0); }
        }

        public int ColCount
        {
            get { return _Cells.GetLength(1); }
        }

        private void Check(int row, int col)
        {
            if (row < 1 || row > RowCount || col < 1 || col > ColCount)
            {
                throw new IndexOutOfRangeException("Matrix cell (" + row + "," + col + ") is outside " + RowCount + " rows by " + ColCount + " columns.");
            }
        }
    }
}
