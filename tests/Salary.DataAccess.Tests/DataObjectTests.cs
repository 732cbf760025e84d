/*
 * Exercises DataObject and UpdateCommand against a shared test database. The tests cover reading
 * fields by caption and by DataField, following unit and section relations, and versioned writes
 * with their log rows. They also check new-id inserts, guarded deletes, and bulk assignments with
 * their ambiguity and locked-field checks. xUnit's db collection keeps these tests from running in
 * parallel, since they read and change the same rows. Writing tests open sessions through Begin
 * and close them with EndUpdate to keep changes or CancelUpdate to drop them.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Exprescion;
using Salary.Common.Field;
using Salary.Common.Time;
using Xunit;

namespace Salary.DataAccess.Tests
{
    [Collection("db")]
    public class DataObjectTests
    {
        private static object Scalar(Context context, string sql, params object[] values)
        {
            return context.GetCommand(sql, values).ExecuteScalar();
        }

        private static Update Begin(Context context)
        {
            Update update = new Update(context, new EtypeSelection("*0").AllEtypes);
            update.BeginUpdate();
            return update;
        }

        [Fact]
        public void LoadsUnitsSectionsAndFixedFieldObjectsAndFollowsTheirRelations()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(context);
            Department dept = new Department(2);
            Assert.True(dept.SetEnv(context, time));
            Assert.Equal("分公司", dept["单位名称"]);
            Assert.Equal(100000m, dept["单位预算"]);
            Section sec = new Section(1, 3);
            Assert.True(sec.SetEnv(context, time));
            Assert.Equal("薪资组", sec[DataField.SecName]);
            // sec.Department is built lazily from the section's unit id 1, the constructor's
            // deptid.
            Assert.Equal("总公司", sec.Department["单位名称"]);

            BaseInfoEmployee emp = new BaseInfoEmployee(3);
            Assert.True(emp.SetEnv(context, time));
            Assert.Equal("王五", emp["姓名"]);
            Assert.Equal("分公司", emp.Department[DataField.DeptName]);
            Assert.Equal("综合部", emp.Section[DataField.SecName]);
            // A BaseInfoEmployee ignores writes, so the name reads back unchanged.
            emp["姓名"] = "改名";
            Assert.Equal("王五", emp["姓名"]);
        }

        [Fact]
        public void AUnitAndASectionReadTheirOwnUnitIdByTheSameCaption()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(context);
            Department dept = new Department(2);
            dept.SetEnv(context, time);
            // The caption 单位ID gives 2 for Department(2) and 1 for Section(1, 3), whose unit id is
            // its first constructor argument.
            Assert.Equal(2, dept["单位ID"]);
            Section sec = new Section(1, 3);
            sec.SetEnv(context, time);
            Assert.Equal(1, sec["单位ID"]);
            Assert.Equal("总公司", sec.Department["单位名称"]);
        }

        [Fact]
        public void MissingKeysAndCaptionsWithNoFieldOrSeveralFieldsFail()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(context);
            // A key with no row makes SetEnv return false rather than throw, for both the full and
            // fixed-only employee.
            Assert.False(new Employee(999).SetEnv(context, time));
            Assert.False(new BaseInfoEmployee(999).SetEnv(context, time));
            Employee emp = new Employee(1);
            emp.SetEnv(context, time);
            Assert.Equal("", emp["职务"]);
            Assert.Equal("根据标题:\"没有的项目\"无法得到项目。", Assert.Throws<Exception>(() => emp["没有的项目"]).Message);
            Assert.Equal("根据标题:\"津贴\"无法得到唯一项目。", Assert.Throws<Exception>(() => emp["津贴"]).Message);
            Employee retired = new Employee(4);
            retired.SetEnv(context, time);
            // The caption that reads as an empty string for employee 1 throws for employee 4.
            Assert.Throws<Exception>(() => retired["职务"]);
        }

        [Fact]
        public void ChangesInAnUpdateSessionBecomeANewVersionAndAreLogged()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            Employee emp = new Employee(1);
            Assert.True(emp.SetEnv(new Caller(false), update, new TimeScope(context)));
            emp.BeginUpdate();
            emp["岗位工资"] = 650m;
            emp.EndUpdate();
            update.EndUpdate();

            // Saving closes the old version: the row implemented before today gets yesterday as
            // disable_date, and a new row implemented today holds 650.
            Assert.Equal(DateTime.Today.AddDays(-1), Scalar(context, "select disable_date from employeeunfix where emp_id=1 and implement_date<@p0", DateTime.Today));
            Assert.Equal(650m, Scalar(context, "select eud01 from employeeunfix where emp_id=1 and implement_date=@p0", DateTime.Today));
            Assert.Equal("tester", Scalar(context, "select update_logon from UpdateLog where id=@p0", update.ID));
            // One detail row records the table, column eud01, employee 1, old 500 and new 650.
            Assert.Equal("employeeunfix eud01 1 500 650 7", Scalar(context, "select table_name||' '||field_name||' '||id1||' '||old_value||' '||new_value||' '||caller_style from UpdateLogDetail where id=@p0", update.ID));

            // A second session on the same day changes the row made today instead of adding a
            // third, so the count stays 2 and eud01 becomes 700.
            update = Begin(context);
            emp = new Employee(1);
            emp.SetEnv(new Caller(false), update, new TimeScope(context));
            emp["岗位工资"] = 700m;
            update.EndUpdate();
            Assert.Equal(2L, Scalar(context, "select count(*) from employeeunfix where emp_id=1"));
            Assert.Equal(700m, Scalar(context, "select eud01 from employeeunfix where emp_id=1 and implement_date=@p0", DateTime.Today));
        }

        [Fact]
        public void CancelledChangesAndChangesToAnOldVersionLeaveNothing()
        {
            Context context = Database.Context();
            object logs = Scalar(context, "select count(*) from UpdateLogDetail");
            Update update = Begin(context);
            Employee emp = new Employee(2);
            emp.SetEnv(new Caller(false), update, new TimeScope(context));
            emp["基本工资"] = 1m;
            // Cancelling leaves eud00 at 3200 and adds no log rows.
            update.CancelUpdate();
            Assert.Equal(3200m, Scalar(context, "select eud00 from employeeunfix where emp_id=2"));
            Assert.Equal(logs, Scalar(context, "select count(*) from UpdateLogDetail"));
            // The same Update object is started again after cancelling.
            update.BeginUpdate();
            UpdateCommand cmd = new UpdateCommand(new Caller(false), "", new TimeScope(context), update);
            cmd.Set(new DataField("eud06", ""), 5);
            cmd.Where = new Expression("emp_id=2");
            cmd.Execute();
            update.EndUpdate();
            // Only eud06 appears among this session's log rows, written through UpdateCommand with
            // an empty message.
            Assert.Equal("eud06", Scalar(context, "select string_agg(field_name, ',') from UpdateLogDetail where id=@p0", update.ID));

            TimeScope current = new TimeScope(context);
            Employee old = new Employee(2);
            // A scope built with yesterday as its third argument gives data that, as the assertion
            // shows, is not the current version, so any write throws.
            old.SetEnv(context, new TimeScope(current.FromDate, current.ToDate, DateTime.Today.AddDays(-1)));
            Assert.Equal("非当前版本的数据不可以修改！", Assert.Throws<Exception>(() => old["基本工资"] = 1m).Message);
        }

        [Fact]
        public void NewUnitsEmployeesAndSectionsAreInsertedWithTheNextIds()
        {
            Context context = Database.Context();
            // The expected unit id is the highest stored one, leaving out 1000 and 999, plus 1.
            int next = (int)Scalar(context, "select max(dept_id) from departmentfix where dept_id not in (1000,999)") + 1;
            Update update = Begin(context);
            Department dept = new Department(0);
            Assert.True(dept.SetEnv(new Caller(false), update, new TimeScope(context)));
            dept.BeginUpdate();
            dept["单位名称"] = "新单位";
            dept.EndUpdate();
            Employee emp = new Employee(0);
            emp.SetEnv(new Caller(false), update, new TimeScope(context));
            emp["姓名"] = "新员工";
            emp[DataField.DeptID] = 3;
            emp.EndUpdate();
            Section sec = new Section(3, 0);
            sec.SetEnv(new Caller(false), update, new TimeScope(context));
            sec["部门名称"] = "新部门";
            sec.EndUpdate();
            update.EndUpdate();

            // The placeholder id 0 is replaced by the stored id after dept.EndUpdate.
            Assert.Equal(next, dept.IDS[0]);
            // Default sections were created for the new unit, ordered by sec_id: 999 离退, then 1000
            // 其他.
            Assert.Equal("离退,其他", Scalar(context, "select string_agg(sec_name, ',' order by sec_id) from section where dept_id=@p0", next));
            Assert.Equal("新员工", Scalar(context, "select emp_name from employeefix where emp_id=@p0 and dept_id=3", emp.EmpID));
            Assert.Equal(1L, Scalar(context, "select count(*) from employeeunfix where emp_id=@p0", emp.EmpID));
            // The section made with secid 0 is stored under unit 3 as sec_id 1.
            Assert.Equal("新部门", Scalar(context, "select sec_name from section where dept_id=3 and sec_id=1"));

            update = Begin(context);
            // With unit 998 in the table, even on a row dated in 2000, the next id would be 999;
            // 999 and 1000 are both skipped, so 1001 comes out.
            context.ExecuteNonQuery("insert into departmentfix (dept_id, bgn_date, end_date, implement_date, disable_date) values (998, '2000-01-01', '2000-01-31', '2000-01-01', '2000-01-31')");
            dept = new Department(0);
            dept.SetEnv(new Caller(false), update, new TimeScope(context));
            dept.EndUpdate();
            Assert.Equal(1001, dept.IDS[0]);
            update.CancelUpdate();
        }

        [Fact]
        public void UnitsAndSectionsAreDeletedOnlyWithoutEmployees()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(context);
            Department full = new Department(1);
            full.SetEnv(context, time);
            // Unit 1 still has employees this month, so Delete throws before anything is removed.
            Assert.Equal("该单位还有员工，不能删除！", Assert.Throws<ArgumentException>(() => full.Delete()).Message);
            Section busy = new Section(1, 1);
            busy.SetEnv(context, time);
            Assert.Throws<ArgumentException>(() => busy.Delete());

            Department empty = new Department(4);
            empty.SetEnv(context, time);
            empty.Delete();
            Section unused = new Section(1, 4);
            unused.SetEnv(context, time);
            unused.Delete();
            // After deletion both objects fail to load for the current scope, yet departmentunfix
            // keeps its row with yesterday as disable_date.
            Assert.False(new Department(4).SetEnv(context, new TimeScope(context)));
            Assert.False(new Section(1, 4).SetEnv(context, new TimeScope(context)));
            Assert.Equal(DateTime.Today.AddDays(-1), Scalar(context, "select disable_date from departmentunfix where dept_id=4"));
        }

        [Fact]
        public void UpdateCommandSetsValuesAndExpressionsWhereItsConditionHolds()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            UpdateCommand cmd = new UpdateCommand(new Caller(false), "调整", new TimeScope(context), update);
            cmd.Set(new DataField("eud03", ""), 700);
            // An expression value is computed per row: eui01 = eui00 + 10 gives 15 and 16, so
            // employees 5 and 6 held 5 and 6.
            cmd.Set(new DataField("eui01", ""), new Expression("eui00+10"));
            cmd.Where = new Expression("sec_id=3");
            // Check is true when rows match; AffectedSingle is false since sec_id=3 matches two
            // employees.
            Assert.True(cmd.Check());
            Assert.False(cmd.AffectedSingle);
            Assert.Equal(2L, cmd.Execute());
            update.EndUpdate();
            Assert.Equal("5 700 15,6 700 16", Scalar(context, "select string_agg(emp_id||' '||eud03||' '||eui01, ',' order by emp_id) from employeeunfix where emp_id in (5,6) and disable_date>@p0", DateTime.Today));

            update = Begin(context);
            cmd = new UpdateCommand(new Caller(false), "无", new TimeScope(context), update);
            cmd.Set(new DataField("eud03", ""), 1);
            cmd.Where = new Expression("emp_id=999");
            // No employee 999, so Check is false and Execute changes 0 rows.
            Assert.False(cmd.Check());
            Assert.Equal(0L, cmd.Execute());
            update.CancelUpdate();
        }

        [Fact]
        public void UpdateCommandKeepsAnOrConditionWithinItsOtherCriteria()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            UpdateCommand cmd = new UpdateCommand(new Caller(false), "或", new TimeScope(context), update);
            cmd.Set(new DataField("eud04", ""), 9);
            cmd.Where = new Expression("dept_id=2 or sec_id=3");
            // The OR stays grouped within the command's other criteria, so exactly 4 rows,
            // employees 3 to 6, change.
            Assert.Equal(4L, cmd.Execute());
            update.EndUpdate();
            Assert.Equal("3,4,5,6", Scalar(context, "select string_agg(emp_id::text, ',' order by emp_id) from employeeunfix where eud04=9"));
        }

        [Fact]
        public void AmbiguousAndWorkflowLockedUpdatesAreRefused()
        {
            Context context = Database.Context();
            Update update = Begin(context);
            UpdateCommand cmd = new UpdateCommand(new Caller(false), "", new TimeScope(context), update);
            // The extra table yields two rows, v = 1 and 2, so employee 1 would get two different
            // eud03 values and Execute throws DateUpdateAmbiguousException.
            cmd.AddExtTable("(select 1 as v union select 2)", "x");
            cmd.Set(new DataField("eud03", ""), new Expression("x.v"));
            cmd.Where = new Expression("emp_id=1");
            string message = Assert.Throws<DateUpdateAmbiguousException>(() => cmd.Execute()).Message;
            Assert.StartsWith("修改数据操作出现二义性：对同一目标赋予不同值，修改者：测试修改目标：employeeunfix,人员ID:1 试图修改eud03为:", message);
            update.CancelUpdate();

            // A session built on a collection holding only employee type 2 refuses eud09 in Set
            // itself but accepts eud08.
            EtypeCollection retired = new EtypeCollection();
            retired.Add(new EtypeData(2));
            Update locked = new Update(context, retired);
            cmd = new UpdateCommand(new Caller(false), "", new TimeScope(context), locked);
            Assert.Equal("当前状态下不能修改项目：eud09", Assert.Throws<Exception>(() => cmd.Set(new DataField("eud09", ""), 1)).Message);
            Assert.True(cmd.Set(new DataField("eud08", ""), 1));
        }
    }
}
