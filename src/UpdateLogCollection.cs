/*
 * Keeps a list of UpdateItem field and expression pairs, with at most one item per field. Add,
 * Remove and Contains all match items by Field using ==, and values that are not UpdateItem are
 * rejected or ignored.
 */
using Salary.Common.Field;

namespace Salary.DataAccess
{
    /// <summary>
    /// 修改项。
    /// </summary>
    public class UpdateItem
    {
        public DataField Field;
        public Salary.Common.Exprescion.Expression Exp;
    }

    /// <summary>
    /// 修改项的集合。
    /// </summary>
    public class UpdateItemCollection:System.Collections.CollectionBase
    {
        public UpdateItemCollection()
        {
        }
        /// <summary>
        /// 修改项集合的第 index 项。
        /// </summary>
        /// <param name="index">指定的项。</param>
        /// <returns>获取或者设置指定的项。</returns>
        public UpdateItem this[int index]
        {
            get
            {
                return (UpdateItem)this.List[index];
            }
            // The setter replaces the entry without the duplicate check that Add makes.
            set
            {
                this.List[index] = value;
            }
        }

        /// <summary>
        /// 添加一个修改项。
        /// </summary>
        public int Add(object value)
        {
            // Returns -1, instead of a new index, both for a value that is not an UpdateItem and
            // for an item whose field is already listed.
            if(!(value is UpdateItem))
                return -1;

            for(int i=0;i<base.Count;i++)
            {
                if(this[i].Field == ((UpdateItem)value).Field)
                    return -1;
            }

            return List.Add(value);
        }

        public void Remove(object obj)
        {
            if(!(obj is UpdateItem))
                return;

            // Only the first item with a matching field is removed, and an absent item is ignored.
            for(int i=0;i<this.List.Count;i++)
            {
                if(this[i].Field == ((UpdateItem)obj).Field)
                {
                    base.List.RemoveAt(i);
                    break;
                }
            }

        }

        public bool Contains(object value)
        {
            if(!(value is UpdateItem))
                return false;

            for(int i=0;i<base.Count;i++)
            {
                if(this[i].Field == ((UpdateItem)value).Field)
                    return true;
            }

            return false;
        }
    }
}
