/*
 * Reads the whole etype table through a new system context, then applies the selection items in
 * order to a list of chosen IDs. For "*" and "/" items, AddSons walks etype_super down from the
 * item's ID to collect its sub-types. The result lists the chosen rows in the order the query
 * returned them, which is etype_id order.
 */
using System.Collections;
using System.Data;
using Salary.Common.Context;

namespace Salary.Common.Etype
{
    /// <summary>
    /// A choice of employee types written like a department choice: comma-separated items of a
    /// style and an ID, "+3" the type, "*3" the type and its sub-types, "-3" not the type, "/3" not
    /// the type nor its sub-types; a bare "3" is "+3". "*0" is every type.
    /// </summary>
    public class EtypeSelection
    {
        private string _Selection;

        public EtypeSelection(string selection)
        {
            _Selection = selection;
        }

        /// <summary>
        /// The chosen types in ID order, the items applied one after another.
        /// </summary>
        public EtypeCollection AllEtypes
        {
            get
            {
                SystemContext context = new SystemContext(null);
                System.Data.DataTable types = new System.Data.DataTable();
                try
                {
                    // The rows are copied into the table here, so the context can be closed before
                    // the selection is parsed.
                    types.Load(context.GetCommand("select etype_id, etype_name, etype_super from etype order by etype_id").ExecuteReader());
                }
                finally
                {
                    context.Close();
                }
                // Order matters: "*3,-5" keeps 3's sub-types except 5, while "-5,*3" ends up with
                // 5 chosen again.
                ArrayList chosen = new ArrayList();
                foreach (string item in (_Selection == null ? "" : _Selection).Split(','))
                {
                    string s = item.Trim();
                    if (s == "") continue;
                    // Any first character other than a digit is taken as the style; every style
                    // but "+" and "*" removes IDs.
                    string style = char.IsDigit(s[0]) ? "+" : s.Substring(0, 1);
                    int id;
                    // An item whose number does not parse is skipped.
                    if (!int.TryParse(char.IsDigit(s[0]) ? s : s.Substring(1), out id)) continue;
                    ArrayList ids = new ArrayList();
                    // ID 0 is never chosen itself; "*0" adds the types whose etype_super is 0, and
                    // their sub-types.
                    if (id > 0) ids.Add(id);
                    if (style == "*" || style == "/") AddSons(types, id, ids);
                    foreach (int i in ids)
                    {
                        if (style == "+" || style == "*")
                        {
                            if (!chosen.Contains(i)) chosen.Add(i);
                        }
                        else
                        {
                            chosen.Remove(i);
                        }
                    }
                }
                EtypeCollection result = new EtypeCollection();
                foreach (DataRow row in types.Rows)
                {
                    if (!chosen.Contains((int)row["etype_id"])) continue;
                    EtypeData etype = new EtypeData((int)row["etype_id"]);
                    etype.Name = row["etype_name"] as string;
                    result.Add(etype);
                }
                return result;
            }
        }

        private static void AddSons(System.Data.DataTable types, int id, ArrayList ids)
        {
            foreach (DataRow row in types.Rows)
            {
                // A null etype_super is not an int, so that row is skipped; a type that is its own
                // super is not followed.
                if (row["etype_super"] is int && (int)row["etype_super"] == id && (int)row["etype_id"] != id)
                {
                    ids.Add((int)row["etype_id"]);
                    AddSons(types, (int)row["etype_id"], ids);
                }
            }
        }
    }
}
