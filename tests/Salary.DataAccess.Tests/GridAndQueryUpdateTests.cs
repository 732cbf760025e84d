/*
 * Tests the two bulk update commands inside an `Update` batch. `MatrixCommand` takes grid rows and
 * `QueryCommand` takes the rows of a query. Both match records by the key columns and assign the
 * other columns. Each test runs `Begin` (`BeginUpdate`), builds and executes a command, then runs
 * `EndUpdate` to keep the changes or `CancelUpdate` to drop them. Results are then checked through
 * `Scalar`, which uses a separate context. Before-values are read the same way, so assertions are
 * relative to whatever the table held.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Field;
using Xunit;

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// Shares the "db" collection, so these updates never overlap the other classes' writes.
    /// </summary>
    [Collection("db")]
    public class GridAndQueryUpdateTests
    {
        /// <summary>
        /// Each column's field has the same name as the column. A test that needs a grid name
        /// different from the field overwrites `_ColumnName` afterwards.
        /// </summary>
        private static DefaultColumn Column(string name, SupportedType type, bool key)
        {
            DefaultColumn col = new DefaultColumn();
            col._ColumnName = name;
            col._ColumnDataType = type;
            col._ColumnField = new DataField(name, "");
            col._IsKeyColumn = key;
            return col;
        }

        /// <summary>
        /// Key on `emp_id` and assign `eud00`: the smallest shape a command accepts.
        /// </summary>
        private static readonly ICommandColumn[] EmpSalary = new ICommandColumn[]
        {
            Column("emp_id", SupportedType.Int, true), Column("eud00", SupportedType.Decimal, false)
        };

        /// <summary>
        /// Uses its own context and closes it, so the reads are separate from the context that
        /// holds the update.
        /// </summary>
        private static object Scalar(string sql)
        {
            Context context = Database.Context();
            object o = context.ExecuteScalar(sql);
            context.Close();
            return o;
        }

        /// <summary>
        /// Reads only the row valid today, which is the row the update commands change.
        /// </summary>
        private static decimal Current(string field, int empId)
        {
            return (decimal)Scalar("select " + field + " from employeeunfix where emp_id=" + empId
                + " and implement_date<=current_date and disable_date>=current_date");
        }

        private static Update Begin(Context context)
        {
            // Etype selection `*0`, so the batch is not limited to particular etypes.
            Update update = new Update(context, new EtypeSelection("*0").AllEtypes);
            update.BeginUpdate();
            return update;
        }

        [Fact]
        public void MatrixExecuteUpdatesEachGridRowAndLogsTheChanges()
        {
            decimal two = Current("eud00", 2), three = Current("eud00", 3);
            Context context = Database.Context();
            Update update = Begin(context);
            Grid grid = new Grid(new string[] { "emp_id", "eud00" },
                new object[] { 2, two + 10 }, new object[] { 3, (three + 20).ToString() });
            MatrixCommand command = new MatrixCommand(grid, EmpSalary, new RuntimeInfo(context), new Caller(true), "grid", update);
            // `Execute` returns the number of grid rows that updated a record.
            Assert.Equal(2, command.Execute());
            update.EndUpdate();
            Assert.Equal(two + 10, Current("eud00", 2));
            Assert.Equal(three + 20, Current("eud00", 3));
            // One log row per changed employee for `eud00` in this batch's `ID`. The test expects
            // `caller_style` 7 for this caller.
            Assert.Equal(2L, Convert.ToInt64(Scalar("select count(*) from updatelogdetail where id=" + update.ID
                + " and table_name='employeeunfix' and field_name='eud00' and id1 in (2,3) and caller_style=7")));
        }

        [Fact]
        public void MatrixExecuteInTableUpdatesThroughATemporaryTableAndDropsIt()
        {
            decimal two = Current("eud01", 2), three = Current("eud01", 3);
            Context context = Database.Context();
            Update update = Begin(context);
            ICommandColumn[] cols = new ICommandColumn[]
            {
                Column("emp_id", SupportedType.Int, true), Column("eud01", SupportedType.Decimal, false)
            };
            Grid grid = new Grid(new string[] { "emp_id", "eud01" },
                new object[] { "2", (two + 1).ToString() }, new object[] { 3, three + 2 });
            MatrixCommand command = new MatrixCommand(grid, cols, new RuntimeInfo(context), new Caller(false), "table", update);
            // An empty result means every grid row hits exactly one record.
            Assert.Empty(command.CheckNoEffect());
            Assert.Equal(2, command.ExecuteInTable());
            update.EndUpdate();
            Assert.Equal(two + 1, Current("eud01", 2));
            Assert.Equal(three + 2, Current("eud01", 3));
            // `ExecuteInTable` uses a temporary table and must drop it. The test checks that no
            // table named `temp%` is left in PostgreSQL's `pg_tables`.
            Assert.Equal(0L, Convert.ToInt64(Scalar("select count(*) from pg_tables where tablename like 'temp%'")));
        }

        [Fact]
        public void GridColumnsNamedOtherThanTheirFieldsKeyOnTheirFields()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            DefaultColumn staff = Column("efc02", SupportedType.String, true), pay = Column("eud05", SupportedType.Decimal, false);
            // The grid calls its columns `staff_no` and `pay`, but the commands must key and
            // assign by the fields `efc02` and `eud05`.
            staff._ColumnName = "staff_no";
            pay._ColumnName = "pay";
            ICommandColumn[] cols = new ICommandColumn[] { staff, pay };
            string[] names = new string[] { "staff_no", "pay" };
            Assert.Equal(1, new MatrixCommand(new Grid(names, new object[] { "A001", 5m }), cols, new RuntimeInfo(context), new Caller(false), "", update).Execute());
            // The second row goes through `ExecuteInTable`, so both paths are tested with renamed
            // columns in one batch.
            Assert.Equal(1, new MatrixCommand(new Grid(names, new object[] { "A002", 6m }), cols, new RuntimeInfo(context), new Caller(false), "", update).ExecuteInTable());
            update.EndUpdate();
            // Employees 1 and 2 are the only ones with `eud05` set after this batch.
            Assert.Equal("1 5,2 6", Scalar("select string_agg(emp_id||' '||eud05, ',' order by emp_id) from employeeunfix where eud05 is not null"));
        }

        [Fact]
        public void CheckFindsGridRowsThatHitNoRecordOrSeveral()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            ICommandColumn[] cols = new ICommandColumn[]
            {
                Column("efc02", SupportedType.String, true), Column("eud00", SupportedType.Decimal, false)
            };
            // Z999 matches no record, and A003 matches more than one.
            Grid grid = new Grid(new string[] { "efc02", "eud00" },
                new object[] { "A002", 1m }, new object[] { "Z999", 1m }, new object[] { "A003", 1m });
            MatrixCommand command = new MatrixCommand(grid, cols, new RuntimeInfo(context), new Caller(false), "check", update);
            // Both checks return 0-based grid row indexes. Neither changes data, and
            // `CancelUpdate` drops the batch.
            Assert.Equal(new int[] { 1 }, command.CheckNoEffect());
            Assert.Equal(new int[] { 2 }, command.CheckMultiEffect());
            update.CancelUpdate();
        }

        [Fact]
        public void MatrixRefusesRepeatedOrEmptyKeysAndColumnsWithoutKeyOrSetColumn()
        {
            Context context = Database.Context();
            Update update = new Update(context, new EtypeSelection("*0").AllEtypes);
            RuntimeInfo info = new RuntimeInfo(context);
            string[] names = new string[] { "emp_id", "eud00" };
            // All four failures are raised in the constructor, before anything runs. The messages
            // count rows from 1: the duplicate key is reported on row 2, and the null key on row
            // 3.
            Exception e = Assert.Throws<Exception>(() => new MatrixCommand(
                new Grid(names, new object[] { 2, 1m }, new object[] { 2, 2m }), EmpSalary, info, new Caller(false), "", update));
            Assert.Equal("第2行提供修改的数据中关键列数据有重复", e.Message);
            e = Assert.Throws<Exception>(() => new MatrixCommand(
                new Grid(names, new object[] { 2, 1m }, new object[] { 3, 1m }, new object[] { null, 1m }), EmpSalary, info, new Caller(false), "", update));
            Assert.Equal("第3行提供修改的数据中关键列数据有空", e.Message);
            e = Assert.Throws<Exception>(() => new MatrixCommand(new Grid(names, new object[] { 2, 1m }),
                new ICommandColumn[] { Column("eud00", SupportedType.Decimal, false) }, info, new Caller(false), "", update));
            // A column list with no key column, or with no assigned column, is refused with the
            // same message.
            Assert.Equal("至少有一个关键列和赋值列。", e.Message);
            e = Assert.Throws<Exception>(() => new MatrixCommand(new Grid(names, new object[] { 2, 1m }),
                new ICommandColumn[] { Column("emp_id", SupportedType.Int, true) }, info, new Caller(false), "", update));
            Assert.Equal("至少有一个关键列和赋值列。", e.Message);
        }

        [Fact]
        public void QueryExecuteUpdatesFromTheQueryRowsWithinTheRuntimeClause()
        {
            decimal two = Current("eud02", 2), three = Current("eud02", 3);
            Context context = Database.Context();
            Update update = Begin(context);
            RuntimeInfo info = new RuntimeInfo(context);
            // The query returns employees 2 and 3, but the runtime clause keeps only employee 3.
            // So one row is updated, and employee 2's value stays as it was.
            info.EmpID = 3;
            string sql = "select emp_id, eud02 + 5 as eud02 from employeeunfix where emp_id in (2,3)"
                + " and implement_date<=current_date and disable_date>=current_date";
            ICommandColumn[] cols = new ICommandColumn[]
            {
                Column("emp_id", SupportedType.Int, true), Column("eud02", SupportedType.Decimal, false)
            };
            // The names come from the query's columns.
            cols[0].ColumnName = cols[1].ColumnName = "";
            QueryCommand command = new QueryCommand(sql, cols, info.Time, info, new Caller(true), update, "query");
            Assert.Equal(1, command.Execute());
            update.EndUpdate();
            // Employee 2 is outside the runtime clause, so its `eud02` is unchanged.
            Assert.Equal(two, Current("eud02", 2));
            Assert.Equal(three + 5, Current("eud02", 3));
        }

        [Fact]
        public void QueryRefusesAQueryWhoseColumnsDifferFromTheColumnList()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            RuntimeInfo info = new RuntimeInfo(context);
            // The constructor checks the query's column count first and then each column's type.
            // `emp_name` is text where a decimal is expected.
            Exception e = Assert.Throws<Exception>(() => new QueryCommand("select emp_id from employeeunfix",
                EmpSalary, info.Time, info, new Caller(false), update, ""));
            Assert.Equal("提供的查询与列说明不符。", e.Message);
            e = Assert.Throws<Exception>(() => new QueryCommand("select emp_id, emp_name from employeefix",
                EmpSalary, info.Time, info, new Caller(false), update, ""));
            Assert.Equal("提供的查询列的数据类型与列说明的数据类型不符。", e.Message);
            update.CancelUpdate();
        }
    }
}
