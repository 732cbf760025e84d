using Salary.Common.Field;

namespace Salary.DataAccess
{
    /// <summary>
    /// A column of the data that drives a grid or query update: key columns pick the records,
    /// the others give the new values of their fields.
    /// </summary>
    public interface ICommandColumn
    {
        string ColumnName { get; set; }

        SupportedType ColumnDataType { get; }

        DataField ColumnField { get; }

        bool IsKeyColumn { get; }
    }
}
