using System.Data;
using Salary.Common.Etype;
using Salary.Common.Time;
using DataTable = Salary.Common.Field.DataTable;
using DataField = Salary.Common.Field.DataField;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// The field dictionary: the captions of the fields of each table, for every employee type
    /// (etype 0) or for one, over a range of months.
    /// </summary>
    public class FieldDictionary
    {
        private const string Select = "select field_name, field_desc, in_use, transfer_from from fielddictionary where table_name=@p0 and etype_id in (0, @p1) and bgn_date<=@p2 and end_date>=@p3";

        /// <summary>
        /// The fields of the table with that caption, for the type and period.
        /// </summary>
        public static FieldCollection GetFields(DataTable table, string desc, EtypeData etype, TimeScope time, Salary.Common.Context.Context context)
        {
            return Read(context.GetCommand(Select + " and field_desc=@p4 order by field_name", table.TableName, etype.ID, time.ToDate, time.FromDate, desc));
        }

        /// <summary>
        /// Every field of the table for the type and period.
        /// </summary>
        public static FieldCollection GetFields(DataTable table, EtypeData etype, TimeScope time, Salary.Common.Context.Context context)
        {
            return Read(context.GetCommand(Select + " order by field_name", table.TableName, etype.ID, time.ToDate, time.FromDate));
        }

        /// <summary>
        /// The dictionary entry of the field for the type and period, or null when it has none.
        /// </summary>
        public static Field GetField(DataField field, EtypeData etype, TimeScope time, Salary.Common.Context.Context context)
        {
            FieldCollection fields = Read(context.GetCommand(Select + " and field_name=@p4", field.Table.TableName, etype.ID, time.ToDate, time.FromDate, field.FieldName));
            return fields.Count == 0 ? null : fields[0];
        }

        private static FieldCollection Read(IDbCommand cmd)
        {
            FieldCollection fields = new FieldCollection();
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    Field field = new Field(reader.GetString(0), reader.GetString(1));
                    field.InUse = reader.GetBoolean(2);
                    field.TransferFrom = reader.IsDBNull(3) ? null : reader.GetString(3);
                    fields.Add(field);
                }
            }
            return fields;
        }
    }
}
