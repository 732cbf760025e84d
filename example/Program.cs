/*
 * Runs one salary change from start to finish in a console program. It opens a system context,
 * starts an update session over all employee types, and ties employee 1 to that session and to the
 * current month. It then writes a new basic salary, ends the session, and reads back the detail
 * rows logged under the session's id.
 */
using System;
using System.Data;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.ExecuteInfo;
using Salary.Common.Time;
using Salary.DataAccess;

// Loads employee 1 for the current month, raises the basic salary by 100 inside an update
// session and prints what the update log recorded.
class Program : ICommandCaller
{
    public ExecuteInfoBase ExeInfoContainer { get { return null; } }
    public string CallerDescription { get { return "example"; } }
    public int CallerStyle { get { return 1; } }

    static void Main()
    {
        Context context = new SystemContext(new Logon("example"));
        EtypeCollection etypes = new EtypeSelection("*0").AllEtypes;
        Update update = new Update(context, etypes);
        update.BeginUpdate();
        Employee emp = new Employee(1);
        emp.SetEnv(new Program(), update, new TimeScope(context));
        Console.WriteLine(emp["姓名"] + " 基本工资 " + emp["基本工资"]);
        // The indexer returns object, so the value is unboxed to decimal before 100 is added; the
        // cast throws unless the field holds a boxed decimal.
        emp["基本工资"] = (decimal)emp["基本工资"] + 100;
        update.EndUpdate();

        IDataReader log = context.ExecuteReader("select table_name, field_name, id1, old_value, new_value from UpdateLogDetail where id = " + update.ID);
        while (log.Read())
        {
            Console.WriteLine("log " + update.ID + ": " + log[0] + "." + log[1] + " of " + log[2] + ": " + log[3] + " -> " + log[4]);
        }
        log.Close();
        context.Close();
    }
}
