/*
 * Checks what an update records when its caller carries an execution-info container: one XML
 * UpdateItem per changed value under an Update node. The translators fill TranslatedMessage and
 * give the same text when run twice. ExtTable records keep add, delete and modify details with a
 * summary line. The employee-delete permission is one object with one attribute. Caller(true)
 * supplies the container that the tests read back as XML.
 */
using System;
using System.Xml;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataConfig.Field;
using Salary.Purview;
using Xunit;

namespace Salary.DataAccess.Tests
{
    [Collection("db")]
    public class ExecutionLogTests
    {
        /// <summary>
        /// Formats the scope's FromDate as yyyy-MM, the form that UpdateItem FromDate attributes
        /// and translated messages are compared against.
        /// </summary>
        private static string Month(Context context)
        {
            return DateFormat.Format(new TimeScope(context).FromDate, "yyyy-MM");
        }

        [Fact]
        public void AnUpdateWithAContainerRecordsOneItemPerChangedValue()
        {
            Context context = Database.Context();
            Caller caller = new Caller(true);
            Update update = new Update(context, new Salary.Common.Etype.EtypeSelection("*0").AllEtypes);
            update.BeginUpdate();
            Employee emp = new Employee(5);
            emp.SetEnv(caller, update, new TimeScope(context));
            decimal old = (decimal)emp["基本工资"];
            // The surrounding spaces are trimmed away in the Message attribute asserted below.
            emp.SetExeInfo(" 调整工资 ");
            emp.BeginUpdate();
            emp["基本工资"] = old + 10;
            // Writing 岗位工资 its own value adds no UpdateItem, so only eud00 is recorded, with old
            // and old + 10.
            emp["岗位工资"] = emp["岗位工资"];
            emp.EndUpdate();
            update.EndUpdate();

            XmlElement node = (XmlElement)caller.ExeInfoContainer.XmlElement.SelectSingleNode("Update");
            Assert.Equal("调整工资", node.GetAttribute("Message"));
            XmlNodeList items = node.SelectNodes("UpdateItem");
            Assert.Single(items);
            XmlElement item = (XmlElement)items[0];
            Assert.Equal("eud00", item.GetAttribute("Field"));
            Assert.Equal("5", item.GetAttribute("ID1"));
            // ID2 reads 0 for an Employee, whose ids array has a single entry.
            Assert.Equal("0", item.GetAttribute("ID2"));
            Assert.Equal(Month(context), item.GetAttribute("FromDate"));
            Assert.Equal((old + 10).ToString(), item.GetAttribute("NewValue"));
            Assert.Equal(old.ToString(), item.GetAttribute("OldValue"));
        }

        [Fact]
        public void UpdateItemsOfEmployeeUnitAndSectionTranslateOnce()
        {
            Context context = Database.Context();
            Caller caller = new Caller(true);
            Update update = new Update(context, new Salary.Common.Etype.EtypeSelection("*0").AllEtypes);
            update.BeginUpdate();
            Employee emp = new Employee(6);
            emp.SetEnv(caller, update, new TimeScope(context));
            emp.SetExeInfo("改工资");
            string empOld = emp["基本工资"].ToString();
            emp["基本工资"] = (decimal)emp["基本工资"] + 1;
            string dutyOld = emp["职务"].ToString();
            emp["职务"] = dutyOld + "1";
            Department dept = new Department(4);
            dept.SetEnv(caller, update, new TimeScope(context));
            string deptOld = dept["单位预算"].ToString();
            dept["单位预算"] = (decimal)dept["单位预算"] + 1;
            Section sec = new Section(1, 4);
            sec.SetEnv(caller, update, new TimeScope(context));
            string secOld = sec["部门电话"].ToString();
            sec["部门电话"] = secOld + "1";
            update.EndUpdate();

            XmlNodeList nodes = caller.ExeInfoContainer.XmlElement.SelectNodes("Update/UpdateItem");
            Assert.Equal(4, nodes.Count);
            string month = Month(context);
            // The section message starts with its unit's name followed by its own, while the
            // employee and unit messages use just one name.
            string[] expected = new string[]
            {
                "修改：周八" + month + "的基本工资为：" + emp["基本工资"] + "；原值：" + empOld,
                "修改：周八" + month + "的职务为：" + dutyOld + "1；原值：" + dutyOld,
                "修改：空单位" + month + "的单位预算为：" + dept["单位预算"] + "；原值：" + deptOld,
                "修改：总公司空部门" + month + "的部门电话为：" + secOld + "1；原值：" + secOld
            };
            for (int i = 0; i < 4; i++)
            {
                XmlElement item = (XmlElement)nodes[i];
                // Translating twice must give the same message, not a repeated one.
                new CommandExeInformationItemTranslator(item).Translate(context);
                new CommandExeInformationItemTranslator(item).Translate(context);
                Assert.Equal(expected[i], item.GetAttribute("TranslatedMessage"));
            }
            // An item's parent is the Update node, whose translation is the SetExeInfo text.
            XmlElement command = (XmlElement)nodes[0].ParentNode;
            new CommandExeInformationTranslator(command).Translate(context);
            Assert.Equal("改工资", command.GetAttribute("TranslatedMessage"));
        }

        [Fact]
        public void ExtTableChangesAreRecordedAndTranslated()
        {
            Context context = Database.Context();
            Caller caller = new Caller(true);
            ExtTable table = new ExtTable("调薪记录", context);
            ExtInfoExeInformation info = new ExtInfoExeInformation(caller.ExeInfoContainer, " 年度调薪 ");
            info.Set(5, table, new TimeScope(context).FromDate);
            info.AddDetail(new string[] { "2025-01-15", "800" });
            // Six values are passed, but the translation shows five labelled ones, so the value
            // beyond the table's fields is dropped.
            info.DelDetail(new string[] { "2024-01-15", "500", "1", "1", "1", "extra" });
            // The second array holds the original key values; the translation lists it after 原值为.
            info.ModiDetail(new string[] { "2025-01-15", "900" }, new string[] { "2025-01-15" });

            XmlElement node = info.XmlElement;
            new ExtInfoExeInformationTranslator(node).Translate(context);
            new ExtInfoExeInformationTranslator(node).Translate(context);
            // The message is trimmed and counts all 3 detail records.
            Assert.Equal("修改孙七调薪记录的值：年度调薪，共修改了3项", node.GetAttribute("TranslatedMessage"));

            string[] expected = new string[]
            {
                "增加调薪日期:2025-01-15;调薪金额:800;",
                "删除调薪日期:2024-01-15;调薪金额:500;职级:1;单位:1;部门:1;",
                "修改调薪日期:2025-01-15;调薪金额:900;原值为：调薪日期:2025-01-15;"
            };
            for (int i = 0; i < 3; i++)
            {
                XmlElement item = (XmlElement)node.ChildNodes[i];
                new ExtInfoExeInformationItemTranslator(item).Translate(context);
                Assert.Equal(expected[i], item.GetAttribute("TranslatedMessage"));
            }

            // With no detail added, the summary reports that nothing was changed.
            ExtInfoExeInformation empty = new ExtInfoExeInformation(caller.ExeInfoContainer, "无人");
            empty.Set(99, table, new TimeScope(context).FromDate);
            new ExtInfoExeInformationTranslator(empty.XmlElement).Translate(context);
            Assert.Equal("无人，未修改任何数据", empty.XmlElement.GetAttribute("TranslatedMessage"));
        }

        [Fact]
        public void EmployeeDeletePurviewIsOneObjectWithTheDeleteAttribute()
        {
            Context context = Database.Context();
            IPurviewObject[] all = new EmployeeDeletePurview().AllObject(context);
            Assert.Single(all);
            IPurviewObject ipo = all[0];
            Assert.Equal("DeleteEmployee", ipo.PurviewObjectID);
            Assert.Equal("CommonPurview", ipo.PurviewTableName);
            Assert.True(ipo.GetPurviewObjectDetail(context));
            Assert.Single(ipo.PurviewAttribute);
            // The single attribute pairs the label 删除 with the value p1.
            Assert.True(ipo.PurviewAttribute.Contains(new NameValue("删除", "p1")));
            Assert.IsAssignableFrom<ObjectPurview>(ipo.CreateObjectPurview());
            // The argument 7 still gives an object with the same id DeleteEmployee.
            Assert.Equal("DeleteEmployee", ipo.CreatePurviewObject(7).PurviewObjectID);
        }
    }
}
