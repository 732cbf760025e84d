/*
 * Checks that employee 1 loads for the current month and reads the same data through a caption, a
 * DataField built from a column name, and its lazily built Department and Section.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Time;
using Xunit;

namespace Salary.DataAccess.Tests
{
    [Collection("db")]
    public class EmployeeTests
    {
        [Fact]
        public void LoadsAnEmployeeOfTheMonthAndReadsFieldsByCaptionAndByField()
        {
            Context context = Database.Context();
            Employee emp = new Employee(1);
            Assert.True(emp.SetEnv(context, new TimeScope(context)));
            Assert.Equal("张三", emp["姓名"]);
            Assert.Equal(3100m, emp["基本工资"]);
            Assert.Equal("A001", emp[new DataField("efc02", "")]);
            Assert.Equal("总公司", emp.Department[DataField.DeptName]);
            Assert.Equal("人事部", emp.Section["部门名称"]);
        }
    }
}
