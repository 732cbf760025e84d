namespace Salary.Common
{
    /// <summary>
    /// The kinds of records that can be restored.
    /// </summary>
    public enum DataTableCategoryEnum
    {
        Employee
    }
}
