/*
 * Loads one employee's rows from an extension table into a shared DataSet and treats them as
 * date-versioned records, each valid from implement_date to disable_date. Reads use the view-point
 * date from the constructor, while edits are stamped with currentDate. An edit to a row that
 * started on another date closes that row the day before currentDate and adds a copy starting on
 * currentDate, so earlier values are kept. Callers Select a filter, move the cursor with
 * First/Next/Pre/Last and read or write fields through the string indexer; Add and Delete re-run
 * the stored filter. Changes stay in the DataSet until SaveDirect writes the table back.
 */
namespace Salary.DataAccess{
    #region 外部引用程序

using System;
using System.Collections.Specialized;
using System.Data;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.DataConfig.Field;

    #endregion

    [Serializable]
    public partial class ExtProperty
    {
        private ExtTable extTable;                  // 扩展表对应的 ExtTable 对象
        private DataSet ds;                         // 扩展表原始数据封装在此
        private string timeSelect;                            // 缓存当前时间参数下的选择条件
        private int empid;
        private bool editAble;                      // 是否可编辑。
        /// <summary>
        /// Rows from the last Select; null until Select is called, and while null every cursor move
        /// fails and the string indexer returns null.
        /// </summary>
        private DataRow[] currRows = null;          // 当前
        /// <summary>
        /// -1 means before the first row; Next accepts -1, so the first Next after Select lands on
        /// row 0.
        /// </summary>
        private int currIndex;                      // 当前索引
        private string strSelect = null;            // 当前选择




        /// <summary>
        /// Fills props.Ds under the table's physical name with only this employee's rows, so
        /// several objects built from one ExtProperties share one DataSet, each with its own table.
        /// </summary>
        public ExtProperty(ExtProperties props, ExtTable prop, Context context)
        {

            IDbCommand cmd = context.GetCommand();

            cmd.CommandText = "select * from " + prop.PhyTableName + " where "
                + DataField.EmpID.FieldName + " = " + context.db.DBString(props.EmpId);
            this.empid = props.EmpId;
            context.db.Fill(cmd, props.Ds, prop.PhyTableName);
            this.ds = props.Ds;
            this.extTable = prop;
            this.currentDate = TimeController.CurrentDate(context);
            this.editAble = props.EditAble;

            // The view-point condition is built once here, so later changes to
            // props.Time.ViewPoint do not affect this object's reads.
            this.timeSelect = "( implement_date<='" + DateFormat.Format(props.Time.ViewPoint, "yyyy-MM-dd")
                        + "' and disable_date>='" + DateFormat.Format(props.Time.ViewPoint, "yyyy-MM-dd") + "')";
        }

        public ExtTable ExtTable
        {
            get
            {
                return this.extTable;
            }
        }

        /// <summary>
        /// Looked up by name on every access, so it always returns the table that the constructor
        /// filled.
        /// </summary>
        System.Data.DataTable table
        {
            get
            {
                return this.ds.Tables[this.extTable.PhyTableName];
            }
        }

        /// <summary>
        /// Moves back only from a row after the first; at -1 or 0 it returns false and leaves the
        /// cursor where it is.
        /// </summary>
        public bool Pre()
        {
            if (currRows != null && currRows.Length > 0 && currIndex > 0 && currIndex < currRows.Length)
            {
                this.currIndex--;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// With 3 rows the cursor goes -1, 0, 1, 2, and the next call returns false with the cursor
        /// still at 2.
        /// </summary>
        public bool Next()
        {
            if (currRows != null && currRows.Length > 0 && currIndex >= -1 && currIndex < currRows.Length - 1)
            {
                this.currIndex++;
                return true;
            }
            else return false;
        }
        /// <summary>
        /// On an empty or missing selection the cursor is set to -1, so the string indexer returns
        /// null.
        /// </summary>
        public bool First()
        {
            if (currRows != null && currRows.Length > 0)
            {
                this.currIndex = 0;
                return true;
            }
            else
            {
                this.currIndex = -1;
                return false;
            }
        }
        public bool Last()
        {
            if (currRows != null && currRows.Length > 0)
            {
                this.currIndex = currRows.Length - 1;
                return true;
            }
            else
            {
                this.currIndex = -1;
                return false;
            }
        }

        /// <summary>
        /// The caller's filter is ANDed with the view-point condition and sorted by sort_index; the
        /// cursor resets to -1, so First or Next must be called before reading.
        /// </summary>
        public int Select(string select)
        {
            this.strSelect = select;
            currRows = table.Select(this.timeSelect + " and (" + select + ")", "sort_index");
            this.currIndex = -1;
            return currRows.Length;
        }


        /// <summary>
        /// The name is resolved through extTable.Fields and the field's Name is used as the column;
        /// it returns null when there is no selection, the cursor is out of range or the field is
        /// unknown.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {

                if (currRows == null) return null;

                if (currRows != null && currRows.Length > currIndex && currIndex >=0)
                {
                    ExtTableField etf = extTable.Fields[fieldName];
                    if (etf != null)
                    {
                        object v = currRows[currIndex][etf.Name];
                        // Null values become a default by type: a fixed DateTime, an empty string
                        // or 0, so callers of these types get no DBNull.
                        if (v is System.DBNull || v == null)
                        {
                            if (etf.DataType == SupportedType.DateTime)
                                v = new DateTime(1900, 1, 1);
                            else if (etf.DataType == SupportedType.String)
                                v = "";
                            else if (etf.DataType == SupportedType.Int || etf.DataType == SupportedType.Decimal)
                                v = 0;
                        }
                        if (v is string) return ((string)v).Trim();
                        return v;
                    }
                }
                return null;
            }
            // Unlike the private indexer, this setter neither checks editAble nor creates a new
            // dated version; it writes straight into the current row.
            set
            {
                if (currRows == null) return;
                if (currRows != null && currRows.Length > currIndex && currIndex >=0)
                {
                    ExtTableField etf = extTable.Fields[fieldName];
                    if (etf != null)
                    {
                        currRows[currIndex][etf.Name] = value;
                    }
                }
            }
        }
        /// <summary>
        /// Finds the row valid at the view point with this sort_index; when several match, the
        /// first one found is returned.
        /// </summary>
        private DataRow this[int sortIndex]
        {
            get
            {
                DataRow[] rs = table.Select(timeSelect + " and sort_index= " + sortIndex);
                if (rs.Length == 0) return null;
                return rs[0];
            }
        }
        private object this[int sortIndex, string fieldName]
        {
            get
            {
                ExtTableField etf = extTable.Fields[fieldName];

                if (etf != null)
                {
                    DataRow r = this[sortIndex];
                    if (r == null) return null;

                    return r[etf.Name];
                }
                return null;
            }

            // Does nothing when the object is not editable, the field or row is missing, or
            // PowerTools.ObjectCompare finds the old and new values equal; a null value is stored
            // as DBNull.
            set
            {
                if (!editAble) return;
                ExtTableField etf = extTable.Fields[fieldName];

                if (etf != null)
                {
                    DataRow r = this[sortIndex];
                    if (r == null) return;

                    object ov = r[fieldName];

                    if (PowerTools.ObjectCompare(ov, value))
                        return;
                    if (value == null) value = DBNull.Value;
                    DataRow nr;
                    // A row that started on currentDate is edited in place; any other row is
                    // copied, the copy starts on currentDate and the old row ends one day earlier.
                    if (((DateTime)r["implement_date"]) == this.currentDate)
                        nr = r;
                    else
                    {
                        nr = table.NewRow();
                        nr.ItemArray = r.ItemArray;
                        nr["implement_date"] = this.currentDate;
                        r["disable_date"] = PowerTools.DateAdd("d", -1, this.currentDate);
                        this.table.Rows.Add(nr);
                    }

                    nr[etf.Name] = value;

                }
            }
        }
        /// <summary>
        /// A sortIndex of -1 means the row under the cursor; any other value finds the row valid at
        /// the view point with that sort_index.
        /// </summary>
        public void Delete(int sortIndex)
        {
            if (!editAble) return;
            DataRow nr;
            if (sortIndex == -1)
            {
                if (currRows == null) return;

                if (currRows != null && currRows.Length > currIndex && currIndex >= 0)
                    nr = currRows[currIndex];
                else return;
            }
            else
                nr = this[sortIndex];
            if (nr == null) return;
            // A row that started on currentDate is removed outright; otherwise it is closed the
            // day before currentDate, and if that date is earlier than its start (a row starting
            // after currentDate) it is removed too.
            if (((DateTime)nr["implement_date"]) == this.currentDate)
            {
                nr.Delete();
            }
            else
            {
                nr["disable_date"] = PowerTools.DateAdd("d", -1, this.currentDate);
                if (((DateTime)nr["disable_date"]) < (DateTime)nr["implement_date"])
                    nr.Delete();
            }
            // Re-selection refreshes currRows but keeps the old position, which can now be past
            // the end, so the string indexer returns null there.
            if (this.strSelect != null)
            {
                int tcur = currIndex;
                Select(this.strSelect);
                currIndex = tcur;
            }
        }

        /// <summary>
        /// Values are looked up first by each field's Desc and then by its Name; missing numeric
        /// fields become 0 and other missing fields become DBNull.
        /// </summary>
        private void SetRowFromListDictionary(DataRow row, ListDictionary values)
        {
            bool editable = false;
            DataRow nr;

            // A row with no start date (a new row) or one that started on currentDate is updated
            // in place; otherwise a copy takes the new values.
            if (row["implement_date"] is DBNull || (DateTime)row["implement_date"] == this.currentDate)
            {
                nr = row;
                nr["implement_date"] = this.currentDate;
                nr["disable_date"] = TimeController.MaxDate();
                nr["emp_id"] = this.empid;
            }
            else
            {
                nr = table.NewRow();
                nr.ItemArray = row.ItemArray;
                nr["implement_date"] = this.currentDate;
                nr["disable_date"] = TimeController.MaxDate();
                nr["emp_id"] = this.empid;
            }

            for (int i = 0; i < extTable.Fields.Count; i++)
            {
                object v = row[extTable.Fields[i].Name];
                object nv = values[extTable.Fields[i].Desc];
                if (nv == null) nv = values[extTable.Fields[i].Name];
                if (nv == null || nv == System.DBNull.Value)
                    if (extTable.Fields[i].DataType == SupportedType.Decimal || extTable.Fields[i].DataType == SupportedType.Int)
                        nv = 0;

                if (nv == null) nv = DBNull.Value;
                // Both branches write the value; they differ only in setting editable, which
                // decides whether the copy is kept.
                if (PowerTools.ObjectCompare(v, nv))
                {
                    nr[extTable.Fields[i].Name] = nv;
                }
                else
                {
                    nr[extTable.Fields[i].Name] = nv;
         	 		editable = true;
                }
            }
            // The copy is added and the old row closed only if some field changed; when nothing
            // differs the copy is dropped.
            if (editable && row != nr)
            {
                row["disable_date"] = PowerTools.DateAdd("d", -1, this.currentDate);
                if (((DateTime)row["disable_date"]) < (DateTime)row["implement_date"])
                    row.Delete();
                this.table.Rows.Add(nr);
            }
        }
        /// <summary>
        /// Derives the sort index from the key field: FourChar gives the year, Option and SixChar
        /// give year*100+month, EightChar gives year*10000+month*100+day or a numeric string or int
        /// as is. A null key gives 0 in the first three modes, and any other case returns the row's
        /// current sort_index.
        /// </summary>
        public int getSortIndex(DataRow row)
        {
            if (extTable.KeyMode == ExtTable.KeyModeEnum.FourChar)
            {
                object v = row[extTable.KeyField];
                if (v == null || v is DBNull)
                    return 0;
                if (v is DateTime)
                {
                    DateTime dt = (DateTime)v;
                    return dt.Year;
                }
            }
            if (extTable.KeyMode == ExtTable.KeyModeEnum.Option
                || extTable.KeyMode == ExtTable.KeyModeEnum.SixChar)
            {
                object v = row[extTable.KeyField];
                if (v == null || v is DBNull)
                    return 0;
                if (v is DateTime)
                {
                    DateTime dt  = (DateTime)v;
                    return dt.Year * 100 + dt.Month;
                }
            }
            if (extTable.KeyMode == ExtTable.KeyModeEnum.EightChar)
            {
                object v = row[extTable.KeyField];
                if (v is string && PowerTools.IsInteger((string)v))
                    return int.Parse((string)v);
                if (v is DateTime)
                {
                    DateTime dt = (DateTime)v;
                    return dt.Year*10000+ dt.Month*100 + dt.Day;
                }
                if (v is int)
                    return (int)v;
            }
            return (int)row["sort_index"];
        }
        /// <summary>
        /// In UnLimit mode every row with sort_index at or above the target, across all dates,
        /// moves up by one, taken in descending order, to free the slot; other modes use Add,
        /// because there the key decides the position.
        /// </summary>
        private int InsertBefore(int sortIndex, ListDictionary values)
        {
            if (extTable.KeyMode == ExtTable.KeyModeEnum.UnLimit)
            {
                DataRow[] rs = table.Select("sort_index>=" + sortIndex.ToString(), "sort_index desc");
                for (int i=0;i<rs.Length;i++)
                {
                    rs[i]["sort_index"] = (int)rs[i]["sort_index"] + 1;
                }
                DataRow row = table.NewRow();
                row["sort_index"] = sortIndex;
                row["emp_id"] = this.empid;
                row["implement_date"] = this.currentDate;
                row["disable_date"] = TimeController.MaxDate();
                // The row already starts on currentDate, so SetRowFromListDictionary fills it in
                // place before it is added.
                this.SetRowFromListDictionary(row, values);
                table.Rows.Add(row);
                return sortIndex;
            }
            else
                return Add(values);
        }
        /// <summary>
        /// Starts from the largest sort_index in the table plus one (if the largest is 4 the new
        /// row gets 5, and an empty table gives 1). getSortIndex then replaces it with a
        /// key-derived value or keeps it as the fallback.
        /// </summary>
        public int Add(ListDictionary values)
        {

            DataRow[] rs = table.Select("", "sort_index desc");

            DataRow r = table.NewRow();

            if (rs.Length > 0) r["sort_index"] = (int)rs[0]["sort_index"] + 1;
            else r["sort_index"] = 1;
            r["emp_id"] = this.empid;
            r["implement_date"] = this.currentDate;
            r["disable_date"] = TimeController.MaxDate();
            SetRowFromListDictionary(r, values);
            int index = getSortIndex(r);
            r["sort_index"] = index;


            for (int i = 0; i < extTable.Fields.Count; i++)
            {
                if (extTable.Fields[i].DataType == SupportedType.Decimal || extTable.Fields[i].DataType == SupportedType.Int)
                {
                    if (r[extTable.Fields[i].Name] is DBNull) r[extTable.Fields[i].Name] = 0;
                }
            }

            table.Rows.Add(r);
            // Re-runs the stored filter so the new row is visible to the cursor, then restores the
            // old position.
            if (this.strSelect != null)
            {
                int tcur = currIndex;
                Select(this.strSelect);
                currIndex = tcur;
            }

            return index;
        }



        /// <summary>
        /// Uses the same start and end date condition as the view-point filter, but for any date,
        /// sorted by sort_index.
        /// </summary>
        public DataRow[] GetRows(DateTime viewPoint)
        {
            String tmp = "implement_date<='" + DateFormat.Format(viewPoint, "yyyy-MM-dd")
                        + "' and disable_date>='" + DateFormat.Format(viewPoint, "yyyy-MM-dd") + "'";

            DataRow[] rs = table.Select(tmp, "sort_index");
            return rs;
        }


        /// <summary>
        /// The Matrix takes (columns, rows) and is indexed from 1 as [row, column]; the blank last
        /// column lines up with the sort_index column of GetValueMatrix.
        /// </summary>
        public Matrix GetTitleMatrix()
        {
            Matrix m = new Matrix(ExtTable.Fields.Count + 1, 1);
            for (int i = 0; i < ExtTable.Fields.Count; i++)
            {
                m[1, i + 1] = ExtTable.Fields[i].Desc; 
            }
            m[1, ExtTable.Fields.Count + 1] = "";
            return m;
        }

        /// <summary>
        /// Each row valid at currentDate fills one matrix row: raw values in columns 1..n,
        /// sort_index in n+1, display values in n+2..2n+1. With 3 fields that is raw 1-3,
        /// sort_index 4 and display 5-7. Dates are shown raw as yyyyMMdd and for display as
        /// yyyy-MM-dd.
        /// </summary>
        public Matrix GetValueMatrix(Context context)
        {
            DataRow[] rs = this.GetRows(TimeController.CurrentDate(context));
            Matrix m = new Matrix(ExtTable.Fields.Count * 2 + 1, rs.Length);
            for (int i = 0; i < rs.Length; i++)
            {
                for (int j = 0; j < ExtTable.Fields.Count; j++)
                {
                    object o = rs[i][this.ExtTable.Fields[j].Name];
                    // DBNull gives an empty string here, so null values skip date formatting and
                    // enum lookup.
                    string s = o.ToString();
                    string es = s;
                    if (s != "" && this.ExtTable.Fields[j].DataType == SupportedType.DateTime)
                    {
                        s = DateFormat.Format((DateTime)o, "yyyyMMdd");
                        es = DateFormat.Format((DateTime)o, "yyyy-MM-dd");
                    }
                    if (s != "" && this.ExtTable.Fields[j].EnumID != 0)
                    {
                        Salary.Common.Enum.Enum ee = null;
                        // The enum is loaded once and cached on the field, so later rows and calls
                        // reuse it.
                        if (this.ExtTable.Fields[j].Enum == null)
                            this.ExtTable.Fields[j].Enum = Salary.Common.Enum.EnumDataAccess.GetEnumByID(this.ExtTable.Fields[j].EnumID, context);
                        if (this.ExtTable.Fields[j].Enum is Salary.Common.Enum.ProxyEnum)
                        {
                            Salary.Common.Enum.ProxyEnum pe = (Salary.Common.Enum.ProxyEnum)this.ExtTable.Fields[j].Enum;
                            // The linked field's position is found once by name; -2 marks it as
                            // not found, so the search is not repeated.
                            if (this.ExtTable.Fields[j].EnumFieldIndex == -1 && this.ExtTable.Fields[j].EnumField != "")
                            {
                                int index = 0;
                                for (; index < this.ExtTable.Fields.Count; index++)
                                {
                                    if (this.ExtTable.Fields[index].Name == this.ExtTable.Fields[j].EnumField) break;
                                }
                                if (index < this.ExtTable.Fields.Count)
                                    this.ExtTable.Fields[j].EnumFieldIndex = index;
                                else
                                    this.ExtTable.Fields[j].EnumFieldIndex = -2;
                            }
                            if (this.ExtTable.Fields[j].EnumFieldIndex >= 0)
                            {
                                // The proxy key is read from the column at the linked field's
                                // index plus five; if SetProxyKey fails, no label is looked up and
                                // the raw value is shown.
                                string extkey = rs[i][this.ExtTable.Fields[j].EnumFieldIndex + 5].ToString();
                                if (pe.SetProxyKey(extkey, context))
                                    ee = pe;
                                else
                                    ee = null;
                            }
                        }
                        else
                            ee = this.ExtTable.Fields[j].Enum;
                        if (ee != null)
                        {
                            es = ee.GetByKey(s);
                            // An empty label falls back to the raw key.
                            if (es == string.Empty) es = s;
                        }
                    }
                    m[i + 1, j + 1] = s;
                    m[i + 1, j + 2 + this.ExtTable.Fields.Count] = es;
                }
                m[i + 1, this.ExtTable.Fields.Count + 1] = rs[i]["sort_index"];
            }
            return m;
        }

        public bool AcceptSingleListDictionaryIfNotExist(ListDictionary ld, Context context)
        {

            DataRow r = table.NewRow();
            SetRowFromListDictionary(r, ld);
            // -99 survives getSortIndex only when it falls back to the row's own sort_index, so it
            // marks rows whose key gives no index; these get the next number after the last row
            // valid at currentDate.
            r["sort_index"] = -99;
            r["sort_index"] = getSortIndex(r);
            if ((int)r["sort_index"] == -99)
            {
                DataRow[] rs = GetRows(TimeController.CurrentDate(context));
                if (rs.Length > 0)
                    r["sort_index"] = (int)rs[rs.Length - 1]["sort_index"] + 1;
                else
                    r["sort_index"] = 1;
            }


            // The row is added only if no row valid at the view point already has this sort index;
            // otherwise nothing is added and false is returned.
            DataRow row = this[(int)r["sort_index"]];
            if (row == null)
            {
                table.Rows.Add(r);
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Passes only this object's table, with the context's connection and transaction, to
        /// context.db.Update.
        /// </summary>
        public void SaveDirect(Context context)
        {
            context.db.Update(context.Connection,ds.Tables[ExtTable.PhyTableName], context.GetTransaction());
        }
    }
}
