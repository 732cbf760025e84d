/*
 * Tests, against the shared test database, how one employee's rows of the extended property `Name`
 * are read, navigated, added, deleted, saved and shown. Each test opens its own context. Tests
 * that write first delete that employee's rows, so a rerun starts from the same state. `Load`
 * builds a fresh `ExtProperties` each time, so a reload after `SaveDirect` shows what actually
 * reached the table rather than the in-memory rows. One test changes the table's `key_mode` and
 * restores it in a `finally` block, so the other tests still see mode 1.
 */
using System;
using System.Collections.Specialized;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Xunit;

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// Belongs to the "db" xunit collection, so it never runs in parallel with the other classes
    /// that write to the same database.
    /// </summary>
    [Collection("db")]
    public class ExtPropertyTests
    {
        private const string Name = "调薪记录";

        /// <summary>
        /// Builds a new `ExtProperties` for the employee and takes the `Name` property, so every
        /// call reads the rows as they are now stored.
        /// </summary>
        private static ExtProperty Load(int empId, Context context)
        {
            return new ExtProperties(empId, context).GetProperty(Name, context);
        }

        private static void Sql(Context context, string sql, params object[] values)
        {
            context.GetCommand(sql, values).ExecuteNonQuery();
        }

        /// <summary>
        /// The date goes in under the title that `GetTitleMatrix` reports for column 1, and `Add`
        /// derives the sort index from it: with the default mode, 2024-03-10 gives 202403.
        /// </summary>
        private static ListDictionary Values(DateTime changeDate, decimal amount)
        {
            ListDictionary ld = new ListDictionary();
            ld.Add("调薪日期", changeDate);
            ld.Add("amount", amount);
            return ld;
        }

        [Fact]
        public void SelectsAndMovesThroughTheRowsOfAnEmployee()
        {
            // Goes through `Employee.SetEnv` and `GetExtProperty` instead of `Load`, which checks
            // that both routes reach the same rows.
            Context context = Database.Context();
            Employee emp = new Employee(1);
            Assert.True(emp.SetEnv(context, new TimeScope(context)));
            ExtProperty prop = emp.GetExtProperty(Name);
            // `Select` returns how many rows match and sets the set that `First`, `Next`, `Pre`
            // and `Last` move through. Employee 1 has two rows with a positive amount.
            Assert.Equal(2, prop.Select("amount>0"));
            Assert.True(prop.First());
            Assert.Equal(500m, prop["amount"]);
            Assert.True(prop.Next());
            Assert.Equal("2", prop["grade"]);
            // `Next` past the last row returns false. `Pre` still works afterwards, so the cursor
            // stays on the last row.
            Assert.False(prop.Next());
            Assert.True(prop.Pre());
            Assert.Equal(new DateTime(2024, 1, 15), prop["change_date"]);
            Assert.True(prop.Last());
            Assert.Equal(800m, prop["amount"]);
        }

        [Fact]
        public void AddsAndDeletesRowsAndSavesThemDirectly()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=5");
            ExtProperty prop = Load(5, context);
            // `Add` returns the sort index it derived: 2024-03-10 gives 202403.
            Assert.Equal(202403, prop.Add(Values(new DateTime(2024, 3, 10), 600m)));
            prop.SaveDirect(context);

            // Reloading proves that `SaveDirect` wrote the row, rather than only keeping it in
            // memory.
            prop = Load(5, context);
            Assert.Equal(1, prop.Select("sort_index=202403"));
            Assert.True(prop.First());
            Assert.Equal(600m, prop["amount"]);
            prop.Delete(202403);
            prop.SaveDirect(context);
            // A filter of `1=1` counts every row, so 0 means the delete was saved.
            Assert.Equal(0, Load(5, context).Select("1=1"));
        }

        [Fact]
        public void AcceptsARowOnlyWhenItsKeyIsNotThere()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=6");
            ExtProperty prop = Load(6, context);
            // Both dates fall in May 2024, so both map to key 202405. The second call sees that
            // key already taken and returns false, which keeps the 100 amount.
            Assert.True(prop.AcceptSingleListDictionaryIfNotExist(Values(new DateTime(2024, 5, 1), 100m), context));
            Assert.False(prop.AcceptSingleListDictionaryIfNotExist(Values(new DateTime(2024, 5, 20), 200m), context));
            prop.SaveDirect(context);

            prop = Load(6, context);
            Assert.Equal(1, prop.Select("sort_index=202405"));
            Assert.True(prop.First());
            Assert.Equal(100m, prop["amount"]);
        }

        [Fact]
        public void ShowsTitlesAndValuesWithDatesAndEnumNames()
        {
            Context context = Database.Context();
            ExtProperty prop = Load(1, context);
            // Indexes are 1-based. Column 6 has an empty title even though the value matrix fills
            // it with the sort index.
            Matrix title = prop.GetTitleMatrix();
            Assert.Equal("调薪日期", title[1, 1]);
            Assert.Equal("部门", title[1, 5]);
            Assert.Equal("", title[1, 6]);

            Matrix m = prop.GetValueMatrix(context);
            Assert.Equal(2, m.RowCount);
            // The same date appears twice: as "20240115" in column 1 and as "2024-01-15" in column
            // 7. The sort index in column 6 stays an int, while amounts become strings.
            Assert.Equal("20240115", m[1, 1]);
            Assert.Equal("500", m[1, 2]);
            Assert.Equal(202401, m[1, 6]);
            Assert.Equal("2024-01-15", m[1, 7]);
            Assert.Equal("初级", m[1, 9]);
            Assert.Equal("总公司", m[1, 10]);
            Assert.Equal("人事部", m[1, 11]);
            // Row 2 shows a different section name than row 1, so the section is resolved per row.
            Assert.Equal("财务部", m[2, 11]);
        }

        [Fact]
        public void ShowsEachSectionByTheDepartmentOfItsRowAndEmptyOrUnknownValuesAsTheyAre()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=4");
            // Row 1 leaves the date and amount null, gives an unknown grade '9', and uses unit 2
            // with section 1. Row 2 uses unit 1 with section 3. Matching the section enum test,
            // section 1 under unit 2 must name unit 2's section, not unit 1's.
            Sql(context, "insert into ext_salarychange values (4, 1, '2000-01-01', '9999-12-31', '', null, null, '9', 2, 1)");
            Sql(context, "insert into ext_salarychange values (4, 2, '2000-01-01', '9999-12-31', '', '2024-02-01', 5, '3', 1, 3)");
            Matrix m = Load(4, context).GetValueMatrix(context);
            // Null date and null amount show as empty strings, and the unknown grade shows as its
            // raw key.
            Assert.Equal("", m[1, 7]);
            Assert.Equal("", m[1, 8]);
            Assert.Equal("9", m[1, 9]);
            Assert.Equal("分公司", m[1, 10]);
            Assert.Equal("综合部", m[1, 11]);
            Assert.Equal("高级", m[2, 9]);
            Assert.Equal("薪资组", m[2, 11]);
        }

        [Fact]
        public void ReadsEmptyValuesAsTypedDefaultsAndStringsTrimmed()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=4");
            // Only the key and validity columns are set, so every other field is null.
            Sql(context, "insert into ext_salarychange (emp_id, sort_index, implement_date, disable_date) values (4, 1, '2000-01-01', '9999-12-31')");
            Sql(context, "insert into ext_salarychange (emp_id, sort_index, implement_date, disable_date, grade) values (4, 2, '2000-01-01', '9999-12-31', ' 2 ')");
            ExtProperty prop = Load(4, context);
            Assert.Equal(2, prop.Select("1=1"));
            Assert.True(prop.First());
            // Reading a null gives a typed default rather than null: 1900-01-01 for a date, 0 for
            // the amount, and "" for a string. Only a field the property does not have yields
            // null.
            Assert.Equal(new DateTime(1900, 1, 1), prop["change_date"]);
            Assert.Equal(0, prop["amount"]);
            Assert.Equal("", prop["grade"]);
            Assert.Null(prop["no_such_field"]);
            Assert.True(prop.Last());
            // The stored ' 2 ' is read back trimmed.
            Assert.Equal("2", prop["grade"]);
        }

        [Fact]
        public void AddTakesTheSortIndexFromTheKeyMode()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=4");
            DateTime key = new DateTime(2023, 7, 15);
            // Pairs each mode with the sort index `Add` must give for 2023-07-15: 2023 for mode 0,
            // 20230715 for mode 2 and 202307 for mode 3. Mode 4 gives 20230716, one past the
            // 20230715 that mode 2 had already saved.
            int[] modes = { 0, 2, 3, 4 };
            int[] expected = { 2023, 20230715, 202307, 20230716 };
            try
            {
                for (int i = 0; i < modes.Length; i++)
                {
                    // The mode is read when the property loads, so each pass updates `exttable`
                    // before calling `Load`.
                    Sql(context, "update exttable set key_mode=@p0 where table_name=@p1", modes[i], Name);
                    ExtProperty prop = Load(4, context);
                    Assert.Equal(expected[i], prop.Add(Values(key, i)));
                    prop.SaveDirect(context);
                }
                // The loop leaves mode 4 set. With 20230715 and 20230716 already taken, the
                // accepted row lands on 20230717.
                ExtProperty unlimit = Load(4, context);
                Assert.True(unlimit.AcceptSingleListDictionaryIfNotExist(Values(key, 9m), context));
                Assert.Equal(1, unlimit.Select("sort_index=20230717 and amount=9"));
                Sql(context, "update exttable set key_mode=0 where table_name=@p0", Name);
                // With no date in the dictionary, mode 0 gives 0 while mode 2 gives 20230717.
                Assert.Equal(0, Load(4, context).Add(new ListDictionary()));
                Sql(context, "update exttable set key_mode=2 where table_name=@p0", Name);
                Assert.Equal(20230717, Load(4, context).Add(new ListDictionary()));
            }
            finally
            {
                // Puts back mode 1, which the other tests in this class depend on.
                Sql(context, "update exttable set key_mode=1 where table_name=@p0", Name);
            }
        }

        [Fact]
        public void DeleteKeepsTheHistoryOfAnOlderRowAndAPastViewIsReadOnly()
        {
            Context context = Database.Context();
            Sql(context, "delete from ext_salarychange where emp_id=5");
            Sql(context, "insert into ext_salarychange values (5, 202001, '2000-01-01', '9999-12-31', '', '2020-01-01', 10, '1', 1, 1)");
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // A scope whose three dates are all yesterday views the rows as they stood then.
            TimeScope past = new TimeScope(yesterday, yesterday, yesterday);

            ExtProperty old = new ExtProperties(5, past, context).GetProperty(Name, context);
            // A delete made through the past view is not saved: the row is still there after
            // reload.
            old.Delete(202001);
            old.SaveDirect(context);
            Assert.Equal(1, Load(5, context).Select("1=1"));

            ExtProperty prop = Load(5, context);
            prop.Select("1=1");
            Assert.True(prop.First());
            // After `First`, `Delete(-1)` removes the row the cursor is on. The removal is visible
            // at once to `Select`, before saving.
            prop.Delete(-1);
            Assert.Equal(0, prop.Select("1=1"));
            prop.SaveDirect(context);
            Assert.Equal(0, Load(5, context).Select("1=1"));
            old = new ExtProperties(5, past, context).GetProperty(Name, context);
            // The current view is empty, but yesterday's view still finds the row with its
            // `disable_date` set to yesterday. Deleting therefore ends the row's validity instead
            // of erasing it.
            Assert.Equal(1, old.Select("disable_date='" + yesterday.ToString("yyyy-MM-dd") + "'"));
        }
    }
}
