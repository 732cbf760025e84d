using System.Xml;
using Salary.Common.ExecuteInfo;

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// A caller as a library user writes one; with a container, commands record under it.
    /// </summary>
    public class Caller : ICommandCaller
    {
        private ExecuteInfoBase _Container;

        public Caller(bool withContainer)
        {
            if (withContainer)
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Log"));
                _Container = new ExecuteInfoBase(doc.DocumentElement);
            }
        }

        public ExecuteInfoBase ExeInfoContainer { get { return _Container; } }
        public string CallerDescription { get { return "测试"; } }
        public int CallerStyle { get { return 7; } }
    }

    /// <summary>
    /// A grid as a library user hands one in: named columns, rows from 1.
    /// </summary>
    public class Grid : Fetch.Common.IMatrix
    {
        private string[] _Columns;
        private object[][] _Rows;

        public Grid(string[] columns, params object[][] rows)
        {
            _Columns = columns;
            _Rows = rows;
        }

        public int RowCount { get { return _Rows.Length; } }

        public object this[int row, string columnName]
        {
            get { return _Rows[row - 1][System.Array.IndexOf(_Columns, columnName)]; }
        }
    }
}
