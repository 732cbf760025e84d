// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;

namespace Fetch.Common
{
    /// <summary>
    /// A grid of values read by 1-based row and column name.
    /// </summary>
    public interface IMatrix
    {
        int RowCount { get; }

        object this[int row, string columnName] { get; }
    }
}
