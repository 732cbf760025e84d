/*
 * Tests the employee filter `RuntimeInfo` and the organisation data it draws on: unit lookups and
 * their per-period cache, unit and section trees, unit selections, and the section enum. A
 * `RuntimeInfo` is built from logon defaults, from request parameters, or from its own text, and
 * then turned into a SQL clause or a list of matching keys. The round-trip tests require that
 * `ToString`/`FromString`, `ToNameValueCollection` and `Clone` all keep the same filter. The cache
 * tests call `ResetCache` first, so they do not depend on what earlier tests loaded.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Salary.Common.Context;
using Salary.Common.Enum;
using Salary.Common.Etype;
using Salary.Common.Exprescion;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.DataConfig;
using Xunit;
using DataTable = Salary.Common.Field.DataTable;
using DbTreeNode = Fetch.Common.DbTreeNode;

namespace Salary.DataAccess.Tests
{
    /// <summary>
    /// Shares the "db" collection with the other database tests, so they never run at the same
    /// time.
    /// </summary>
    [Collection("db")]
    public class FilterAndOrganisationTests
    {
        /// <summary>
        /// `QuickIDs` returns one key array per matching row. Only the first key is kept, and it is
        /// sorted so the comparisons do not depend on query order.
        /// </summary>
        private static int[] Keys(RuntimeInfo ri, Context context)
        {
            return ri.QuickIDs(DataTable.EmployeeFix, context).Select(k => k[0]).OrderBy(k => k).ToArray();
        }

        [Fact]
        public void RuntimeInfoFromLogonDefaultsFindsTheMatchingEmployees()
        {
            Context context = Database.Context();
            context.Logon["DefaultScope"] = "2";
            // An etype with the `*` prefix expands to "1,3". The units `*1,-2` include unit 3 but
            // not unit 2.
            context.Logon["DefaultEtype"] = "*1";
            context.Logon["DefaultDepartment"] = "*1,-2";
            RuntimeInfo ri = new RuntimeInfo(context);
            Assert.Equal(2, ri.Scope.ID);
            Assert.Equal("1,3", ri.EC.ToString());
            Assert.Contains(3, ri.DeptIDs);
            Assert.DoesNotContain(2, ri.DeptIDs);
            ri.EmpIDs = new int[] { 4, 5, 6 };
            // Of employees 4, 5 and 6, only 5 and 6 also pass the scope, etype and unit defaults.
            Assert.Equal(new int[] { 5, 6 }, Keys(ri, context));
            Assert.True(ri.IsNotNull(context));
            ri.EmpNameLike = "赵";
            // `IsNotNull` is true only while at least one employee matches. No matching employee
            // has a name like 赵.
            Assert.False(ri.IsNotNull(context));
        }

        [Fact]
        public void RuntimeInfoFromRequestParametersOverridesDefaultsAndNarrowsEtypes()
        {
            Context context = Database.Context();
            // The request's `deptid` replaces the default unit. Scope 99 matches nothing, so the
            // scope falls back to 1.
            context.Logon["DefaultScope"] = "99";
            context.Logon["DefaultDepartment"] = "1";
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("fromdate", "202401");
            nvc.Add("todate", "202402");
            nvc.Add("deptid", "2");
            nvc.Add("empid", "4,5,6");
            nvc.Add("etypeid", "1,2");
            RuntimeInfo ri = new RuntimeInfo(nvc, context);
            Assert.Equal(1, ri.Scope.ID);
            Assert.Equal(2, ri.DeptID);
            // A `todate` of 202402 runs to the last day of that month, which is the 29th in the
            // leap year 2024.
            Assert.Equal(new DateTime(2024, 2, 29), ri.Time.ToDate);
            // Of the requested etypes 1 and 2, only 2 remains, and that narrows employees 4 to 6
            // down to 4.
            Assert.Equal("2", ri.EC.ToString());
            Assert.Equal(new int[] { 4 }, Keys(ri, context));
            NameValueCollection list = new NameValueCollection();
            list.Add("deptids", "2,3");
            // `deptids` sets the unit list directly, in the given order.
            Assert.Equal(new int[] { 2, 3 }, new RuntimeInfo(list, context).DeptIDs);
        }

        [Fact]
        public void ClauseAppliesEachCriterionAndNoEtypeMatchesNothing()
        {
            Context context = Database.Context();
            RuntimeInfo ri = new RuntimeInfo(context);
            // With nothing set, the clause is empty.
            Assert.Equal("", ri.Clause(context));
            ri.DeptIDs = new int[] { 1, 2 };
            ri.SecID = 3;
            // A `SecID` without a `DeptID` does not appear in the clause.
            Assert.Equal("(dept_id in ( 1,2 ))", ri.Clause(context));
            ri.DeptID = 1;
            ri.AddtionalCondition = new Expression("efc05 like '%0505%' or emp_id=4");
            ri.EmpIDs = new int[] { 4, 5, 6 };
            // The unit, section, extra condition and employee list all apply together: of 4, 5 and
            // 6 only 5 remains. Employee 4 is dropped even though the condition names it, because
            // another criterion excludes it.
            Assert.Equal(new int[] { 5 }, Keys(ri, context));
            // For sections, each key array is section then unit, so section 3 of unit 1 is the
            // single match.
            Assert.Equal(new int[] { 3, 1 }, ri.QuickIDs(DataTable.Section, context).Single());
            ri.EC = new EtypeCollection();
            // An empty etype collection gives `1=2`, so nothing matches.
            Assert.Equal("1=2", ri.Clause(context));
            Assert.False(ri.IsNotNull(context));
        }

        [Fact]
        public void ToStringAndFromStringRoundTripRawAndVersionedTime()
        {
            Context context = Database.Context();
            RuntimeInfo ri = new RuntimeInfo(context);
            ri.DeptIDs = new int[] { 1, 2 };
            ri.EmpIDs = new int[] { 4, 5 };
            ri.EC = new EtypeSelection("1,2").AllEtypes;
            ri.AddtionalCondition = new Expression("eud00>0");
            ri.Scope = ScopeDataAccess.SearchByID(2, context);
            ri.Time = new TimeScope(new DateTime(2024, 3, 1), new DateTime(2024, 5, 31), new DateTime(2024, 6, 15));
            string text = ri.ToString();
            RuntimeInfo back = new RuntimeInfo();
            back.FromString(text);
            // Comparing the text again, and comparing the generated clauses, shows that
            // `FromString` restored every part, including the three dates of the time scope.
            Assert.Equal(text, back.ToString());
            Assert.Equal(ri.Clause(context), back.Clause(context));

            ri.DeptID = 2;
            ri.SecID = 1;
            ri.Time = new RawVersionTimeScope(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
            back = new RuntimeInfo();
            back.FromString(ri.ToString());
            // A raw-version scope must stay raw after the round trip, not be rebuilt as an
            // ordinary `TimeScope`.
            Assert.True(back.Time.IsRaw());
            Assert.Equal(ri.ToString(), back.ToString());
        }

        [Fact]
        public void NameValueCollectionRoundTripGivesTheSameFilter()
        {
            Context context = Database.Context();
            RuntimeInfo ri = new RuntimeInfo(context);
            ri.DeptID = 1;
            ri.SecID = 3;
            ri.EmpIDs = new int[] { 4, 5, 6 };
            ri.Scope = ScopeDataAccess.SearchByID(2, context);
            ri.Time = new TimeScope(new DateTime(2024, 3, 1), new DateTime(2024, 4, 30), new DateTime(2024, 5, 1));
            NameValueCollection nvc = ri.ToNameValueCollection(context);
            RuntimeInfo back = new RuntimeInfo(nvc, context);
            // The collection carries no etype, so the rebuilt filter falls back to etype "1". With
            // the unit, section and scope it still picks employees 5 and 6.
            Assert.Equal("1", back.EC.ToString());
            Assert.Equal(new int[] { 5, 6 }, Keys(back, context));
        }

        [Fact]
        public void CloneIsIndependentAndKeepsRawTime()
        {
            Context context = Database.Context();
            RuntimeInfo ri = new RuntimeInfo(context);
            ri.DeptIDs = new int[] { 1, 2 };
            ri.EmpIDs = new int[] { 5 };
            ri.Time = new RawVersionTimeScope(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
            string text = ri.ToString();
            RuntimeInfo copy = ri.Clone();
            Assert.Equal(text, copy.ToString());
            Assert.True(copy.Time.IsRaw());
            // Changing the clone's arrays and etype list must leave the original's text unchanged,
            // so `Clone` copies these collections rather than sharing them.
            copy.EmpIDs[0] = 6;
            copy.DeptIDs[0] = 3;
            copy.EC.RemoveAt(0);
            Assert.Equal(text, ri.ToString());
        }

        [Fact]
        public void DeptFixDSLooksUpNamesIdsAndAnotherLoadedColumn()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(new DateTime(2024, 1, 1), context);
            // The third argument loads `dfc00` as well, so lookups by that column work. Asking by
            // `dfc01`, which was not loaded, throws a plain `Exception`.
            DeptFixDS ds = DeptFixDS.GenerateDeptFixDS(time, context, new DataField("dfc00", ""));
            Assert.Equal("分公司", ds.GetNameByID(2));
            Assert.Equal(3, ds.GetIDByName("办事处"));
            Assert.Equal(4, ds.GetIDBySpecial("dfc00", "004"));
            Assert.Equal("办事处", ds.GetNameBySpecial("dfc00", "003"));
            Assert.Throws<Exception>(() => ds.GetIDBySpecial("dfc01", "x"));
            // Enum -1 lists units by key.
            Assert.Equal("总公司", EnumDataAccess.GetEnumByID(-1, context).GetByKey("1"));
        }

        [Fact]
        public void DeptFixDSCacheIsPerPeriodAndReloadsForAFieldItLacks()
        {
            Context context = Database.Context();
            TimeScope jan = new TimeScope(new DateTime(2023, 1, 1), context);
            TimeScope feb = new TimeScope(new DateTime(2023, 2, 1), context);
            // Clears both months first, so the assertions below do not depend on an instance
            // cached by an earlier test.
            DeptFixDS.ResetCache(jan, context);
            DeptFixDS.ResetCache(feb, context);
            DeptFixDS ds = DeptFixDS.GenerateDeptFixDS(jan, context);
            // Any date in January 2023 reuses the same cached instance.
            Assert.Same(ds, DeptFixDS.GenerateDeptFixDS(new TimeScope(new DateTime(2023, 1, 20), context), context));
            // Another month, or a column the cached instance lacks, gives a different instance.
            Assert.NotSame(ds, DeptFixDS.GenerateDeptFixDS(feb, context, new DataField("dfi00", "")));
            DeptFixDS withField = DeptFixDS.GenerateDeptFixDS(jan, context, new DataField("dfi00", ""));
            // A value with no matching unit gives 0 rather than throwing.
            Assert.Equal(0, withField.GetIDBySpecial("dfi00", "7"));
            DeptFixDS.ResetCache(jan, context);
            // After `ResetCache`, the next request builds a new instance.
            Assert.NotSame(withField, DeptFixDS.GenerateDeptFixDS(jan, context));
        }

        [Fact]
        public void DeptTreeHoldsTheWholeTreeOrTheNamesFound()
        {
            Context context = Database.Context();
            DeptTree tree = new DeptTree(context);
            // The tree has unit 2 directly under the root and unit 3 under unit 2, but unit 1 is
            // not under unit 2.
            DbTreeNode two = (DbTreeNode)tree.HasChild("2");
            Assert.Equal("分公司", two.valObject["dept_name"]);
            Assert.NotNull(two.HasChild("3"));
            Assert.Null(two.HasChild("1"));
            // With a name filter, only units whose names contain the text are kept. Unit 3 is left
            // out because its name lacks "公司".
            DeptTree found = new DeptTree(context, "公司");
            Assert.NotNull(found.HasChild("2"));
            Assert.Null(found.HasChild("3"));
        }

        [Fact]
        public void DeptSelectionReadsEditsAndWritesItsItems()
        {
            Context context = Database.Context();
            DeptSelection ds = new DeptSelection("*1,-2,4", context);
            // An id without a prefix is written with "+".
            Assert.Equal("*1,-2,+4", ds.ToString());
            // Only ids up to 4 are checked, so units added to the table later do not break the
            // assertion.
            Assert.Equal(new int[] { 1, 3, 4 }, ds.AllDepts.Where(i => i <= 4).ToArray());
            ds.AddDept(new DeptSelectItem(2, "/"));
            // Adding unit 2 with "/" replaces its "-" item, and unit 3 drops out of `AllDepts`.
            Assert.Equal("*1,/2,+4", ds.ToString());
            Assert.DoesNotContain(3, ds.AllDepts);
            ds.RemoveDept(new DeptSelectItem(4, "+"));
            Assert.DoesNotContain(4, ds.AllDepts);
            ds.RemoveSons(new DeptSelectItem(1, "*"));
            // Removing the sons of unit 1 removes the item for unit 2, which sits under it.
            Assert.DoesNotContain("2", ds.ToString());
            // `AddSons(1)` returns the units under unit 1.
            Assert.Equal(new int[] { 2, 3 }, ds.AddSons(1).Cast<int>().Where(i => i <= 4).ToArray());
        }

        [Fact]
        public void DeptSelectionPutsAUnitBeforeItsSubunitsAndTellsHowEachIsHeld()
        {
            Context context = Database.Context();
            DeptSelection ds = new DeptSelection("+3", context);
            ds.AddDept(new DeptSelectItem(2, "-"));
            ds.AddDept(new DeptSelectItem(1, "*"));
            ds.AddDept(new DeptSelectItem(4, "/"));
            // The items were added as 3, 2, 1, 4, but `ToString` lists each unit before its
            // subunits.
            Assert.Equal("*1,-2,+3,/4", ds.ToString());
            Assert.Contains(3, ds.AllDepts);
            Assert.DoesNotContain(2, ds.AllDepts);
            // The test fixes the value `ContainDept` returns for each prefix and for each case of
            // removal, without naming what the values mean.
            Assert.Equal(0, ds.ContainDept(3));
            Assert.Equal(1, ds.ContainDept(1));
            Assert.Equal(2, ds.ContainDept(2));
            Assert.Equal(5, ds.ContainDept(4));
            // Only the ids up to 4 are compared, after removing duplicates.
            int[] all = new DeptSelection("*0,*1,/2", context).AllDepts;
            Assert.Equal(new int[] { 1, 4 }, all.Where(i => i <= 4).Distinct().OrderBy(i => i).ToArray());
            ds.RemoveDept(new DeptSelectItem(3, "+"));
            Assert.Equal(3, ds.ContainDept(3));
            ds.RemoveDept(new DeptSelectItem(1, "*"));
            Assert.Equal(4, ds.ContainDept(3));
        }

        [Fact]
        public void SecDSTakesConfiguredColumnsAndIsCachedPerUnit()
        {
            Context context = Database.Context();
            TimeScope time = new TimeScope(new DateTime(2024, 1, 1), context);
            // Clears the cache for unit 1 first, so the instance below is built from the current
            // configuration.
            SecDS.ResetCache(1, time, context);
            SecDS ds = SecDS.GenerateSecDS(1, time, context);
            Assert.True(ds.Tables[0].Columns.Contains("sci00") && ds.Tables[0].Columns.Contains("sec_super"));
            Assert.Equal("财务部", ds.GetNameByID(2));
            Assert.Equal(3, ds.GetIDByName("薪资组"));
            // Section names are looked up within the given unit. "综合部" belongs to unit 2, so it
            // gives 0 here.
            Assert.Equal(0, ds.GetIDByName("综合部"));
            // The cache keys on unit and time: the same pair reuses the instance, and another unit
            // builds a new one.
            Assert.Same(ds, SecDS.GenerateSecDS(1, time, context));
            Assert.NotSame(ds, SecDS.GenerateSecDS(2, time, context));
            SecDS.ResetCache(1, time, context);
            Assert.NotSame(ds, SecDS.GenerateSecDS(1, time, context));
        }

        [Fact]
        public void SecTreeHoldsTheWholeTreeOrTheNamesFound()
        {
            Context context = Database.Context();
            SecTree tree = new SecTree(1, context);
            DbTreeNode two = (DbTreeNode)tree.HasChild("2");
            Assert.Equal("财务部", two.valObject["sec_name"]);
            Assert.NotNull(two.HasChild("3"));
            // With a name filter, the tree keeps only the sections found by name. Section 4 is in
            // and section 3 is out.
            SecTree found = new SecTree(1, context, "部");
            Assert.NotNull(found.HasChild("4"));
            Assert.Null(found.HasChild("3"));
        }

        [Fact]
        public void SectionEnumListsTheSectionsOfTheProxyUnit()
        {
            Context context = Database.Context();
            // Enum -2 lists the sections of whichever unit `SetProxyKey` selected. The same key 1
            // names a different section under unit 2 than under unit 1.
            ProxyEnum e = (ProxyEnum)EnumDataAccess.GetEnumByID(-2, context);
            Assert.True(e.SetProxyKey("2", context));
            Assert.Equal("综合部", e.GetByKey("1"));
            Assert.True(e.SetProxyKey("1", context));
            Assert.Equal("人事部", e.GetByKey("1"));
            Assert.Equal("3", e.GetByName("薪资组"));
            Assert.Equal("人事部", e[0].Name);
            Assert.Equal(e.Count, e.GetProxyKeys().Count);
            // `GetProxyKeys` has one entry per section of the current unit, and its first name is
            // "1".
            Assert.Equal("1", e.GetProxyKeys()[0].Name);
        }
    }
}
