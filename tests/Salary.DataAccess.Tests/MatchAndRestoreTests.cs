/*
 * Exercises ObjectMatch and ObjectRestore against the shared test database. Match calls return the
 * array of matching ids, or null when nothing matches, and set IsMatch only when exactly one id
 * comes back. A single match is cached per instance, so later database edits do not change what
 * that instance returns. Restore tests run inside transactions that are always rolled back in
 * finally, so the seeded rows the other tests rely on stay as they were.
 */
using System;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Xunit;

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one after another, so these tests never touch
    /// the same rows at the same time.
    /// </summary>
    [Collection("db")]
    public class MatchAndRestoreTests
    {
        [Fact]
        public void MatchesAnEmployeeInEachMode()
        {
            ObjectMatch m = new ObjectMatch(Database.Context());
            // Para4 passes all four key values. The Para3 modes leave one of the last two empty,
            // and Para2 leaves the first two empty.
            Assert.Equal(new int[] { 1 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para4, "001", "A001", "张三", "110101199001011234"));
            Assert.True(m.IsMatch);
            Assert.Equal(new int[] { 5 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para3_name, "001", "A003", "孙七", ""));
            Assert.True(m.IsMatch);
            Assert.Equal(new int[] { 6 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para3_sfzhm, "001", "A003", "", "110101199006061234"));
            Assert.True(m.IsMatch);
            Assert.Equal(new int[] { 4 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para2, "", "", "赵六", "110101195004041234"));
            Assert.True(m.IsMatch);
            // ID mode matches on the extra fifth argument, an id given as a string, and ignores
            // the four empty values.
            Assert.Equal(new int[] { 3 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.ID, "", "", "", "", "3"));
            Assert.True(m.IsMatch);
            Assert.Equal(new int[] { 2 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Default, "001", "A002", "李四", "110101199002021234"));
            Assert.True(m.IsMatch);
        }

        [Fact]
        public void MatchesADepartmentByUnitCode()
        {
            ObjectMatch m = new ObjectMatch(Database.Context());
            // A department is matched on one value only.
            Assert.Equal(new int[] { 2 }, m.DataObjectMatch("department", ObjectMatch.MatchMode.Default, "002"));
            Assert.True(m.IsMatch);
        }

        [Fact]
        public void MatchesASectionByUnitCodeAndName()
        {
            ObjectMatch m = new ObjectMatch(Database.Context());
            Assert.Equal(new int[] { 1 }, m.DataObjectMatch("section", ObjectMatch.MatchMode.Default, "002", "综合部"));
            Assert.True(m.IsMatch);
            // A unit code that finds no section gives null, not an empty array.
            Assert.Null(m.DataObjectMatch("section", ObjectMatch.MatchMode.Default, "1", "财务部"));
        }

        [Fact]
        public void CachesASingleMatchUnderItsValuesQuotesIncluded()
        {
            Context context = Database.Context();
            ObjectMatch m = new ObjectMatch(context);
            Assert.Equal(new int[] { 4 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.ID, "0'1", "B'2", "O'Brien", "1'2", "4"));
            Assert.Equal(new int[] { 4 }, m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para2, "0'1", "B'2", "O'Brien", "1'2"));
            Assert.True(m.IsMatch);
            Assert.Equal(new int[] { 3 }, m.DataObjectMatch("department", ObjectMatch.MatchMode.Default, "003"));
            Assert.Equal(new int[] { 2 }, m.DataObjectMatch("section", ObjectMatch.MatchMode.Default, "001", "财务部"));
            // The edits run in a transaction that is rolled back, so the seeded department and
            // section rows are restored after the test.
            context.BeginTrans();
            try
            {
                context.ExecuteNonQuery("update departmentfix set dfc00='x' where dept_id=3");
                context.ExecuteNonQuery("update section set sec_name='x' where dept_id=1 and sec_id=2");
                // A new instance starts with an empty cache, so it queries the edited rows and
                // finds nothing.
                ObjectMatch fresh = new ObjectMatch(context);
                Assert.Null(fresh.DataObjectMatch("department", ObjectMatch.MatchMode.Default, "003"));
                Assert.False(fresh.IsMatch);
                Assert.Null(fresh.DataObjectMatch("section", ObjectMatch.MatchMode.Default, "001", "财务部"));
                Assert.False(fresh.IsMatch);
                // The original instance still returns its cached ids even though the rows no
                // longer match.
                Assert.Equal(new int[] { 3 }, m.DataObjectMatch("department", ObjectMatch.MatchMode.Default, "003"));
                Assert.True(m.IsMatch);
                Assert.Equal(new int[] { 2 }, m.DataObjectMatch("section", ObjectMatch.MatchMode.Default, "001", "财务部"));
                Assert.True(m.IsMatch);
            }
            finally
            {
                context.Rollback();
            }
        }

        [Fact]
        public void SeveralOrNoMatchesLeaveIsMatchFalse()
        {
            Context context = Database.Context();
            ObjectMatch m = new ObjectMatch(context);
            context.BeginTrans();
            try
            {
                // This copies employee 5 as id 7 with the same fields, so the Para4 key below
                // matches two rows.
                context.ExecuteNonQuery("insert into employeefix (emp_id, emp_name, etype_id, dept_id, sec_id, efc02, efc05, bgn_date, end_date, implement_date, disable_date)"
                    + " select 7, emp_name, etype_id, dept_id, sec_id, efc02, efc05, bgn_date, end_date, implement_date, disable_date from employeefix where emp_id=5");
                int[] several = m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para4, "001", "A003", "孙七", "110101199005051234");
                // Sorting before the comparison keeps the assertion independent of the order in
                // which the ids come back.
                Array.Sort(several);
                Assert.Equal(new int[] { 5, 7 }, several);
                // Several ids are returned, yet IsMatch stays false because the match is not
                // unique.
                Assert.False(m.IsMatch);
            }
            finally
            {
                context.Rollback();
            }
            // This runs after the rollback. A name that matches no row gives null and clears
            // IsMatch.
            Assert.Null(m.DataObjectMatch("employee", ObjectMatch.MatchMode.Para3_name, "001", "A003", "O'Brien", ""));
            Assert.False(m.IsMatch);
        }

        [Fact]
        public void RestoresAnEmployeeIntoAPastMonthAsTheCurrentVersion()
        {
            Context context = Database.Context();
            // The first day of the current month, two years back.
            DateTime month = new DateTime(DateTime.Today.Year - 2, DateTime.Today.Month, 1);
            context.BeginTrans();
            try
            {
                // The id array holds the employee id followed by a unit id. The 10th and 20th of
                // the month are passed as the dates.
                Assert.True(ObjectRestore.Restore(DataTableCategoryEnum.Employee, new int[] { 4, 2 }, month.AddDays(9), month.AddDays(19), context));
                // The restored record still spans the whole month, from the 1st to its last day,
                // given by adding one month and then subtracting one day; for March that is March
                // 1 to March 31. It runs from today's implement date to the maximum disable date.
                string where = " where emp_id=4 and bgn_date=" + context.db.DBString(month) + " and end_date=" + context.db.DBString(month.AddMonths(1).AddDays(-1))
                    + " and implement_date=" + context.db.DBString(DateTime.Today) + " and disable_date=" + context.db.DBString(TimeController.MaxDate());
                Assert.Equal("赵六B002", context.ExecuteScalar("select emp_name || efc02 from employeefix" + where));
                Assert.Equal("3400,0,0,5", context.ExecuteScalar("select concat_ws(',', eud00, eud01, eud02, eui00) from employeeunfix" + where));
                Employee emp = new Employee(4);
                // The employee loaded through SetEnv must see the restored values under these
                // keys.
                Assert.True(emp.SetEnv(context, new TimeScope(context)));
                Assert.Equal(3400m, emp["基本工资"]);
                Assert.Equal(4, emp["工龄"]);
            }
            finally
            {
                context.Rollback();
            }
        }

        [Fact]
        public void RestoreCopiesTheLatestVariableRecordOnce()
        {
            Context context = Database.Context();
            DateTime month = new DateTime(DateTime.Today.Year - 2, DateTime.Today.Month, 1);
            context.BeginTrans();
            try
            {
                // This adds an open-ended variable record that starts a year before the target
                // month, so it is the latest one in force at that month.
                context.ExecuteNonQuery("insert into employeeunfix (emp_id, eud00, eui00, bgn_date, end_date, implement_date, disable_date) values (4, 7000, 9, "
                    + context.db.DBString(month.AddYears(-1)) + ", '9999-12-31', " + context.db.DBString(month.AddYears(-1)) + ", '9999-12-31')");
                Assert.True(ObjectRestore.Restore(DataTableCategoryEnum.Employee, new int[] { 4, 2 }, month, month, context));
                // Aggregating every record that starts at the month yields one entry, so the
                // record was copied once. eui00 comes back as 10, not the 9 that was inserted.
                Assert.Equal("7000,10", context.ExecuteScalar("select string_agg(concat_ws(',', eud00, eui00), ';') from employeeunfix where emp_id=4 and bgn_date=" + context.db.DBString(month)));
            }
            finally
            {
                context.Rollback();
            }
        }

        [Fact]
        public void RestoreThrowsWithoutAUnitIdAndFailsOnAnIdWithoutAFixedRecord()
        {
            Context context = Database.Context();
            DateTime month = new DateTime(DateTime.Today.Year - 3, DateTime.Today.Month, 1);
            // An array without a unit id throws, and so does a unit id of zero.
            Assert.Throws<Exception>(() => ObjectRestore.Restore(DataTableCategoryEnum.Employee, new int[] { 4 }, month, month, context));
            Assert.Throws<Exception>(() => ObjectRestore.Restore(DataTableCategoryEnum.Employee, new int[] { 4, 0 }, month, month, context));
            // Employee 99 has no fixed record, so Restore returns false instead of throwing.
            Assert.False(ObjectRestore.Restore(DataTableCategoryEnum.Employee, new int[] { 99, 4 }, month, month, context));
            // No transaction wraps these calls, so this count confirms that the failed calls wrote
            // no fixed record for employee 4 in that month.
            Assert.Equal(0L, context.ExecuteScalar("select count(*) from employeefix where emp_id=4 and bgn_date=" + context.db.DBString(month)));
        }
    }
}
