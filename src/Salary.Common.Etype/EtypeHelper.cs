using System.Data;
using Salary.Common.Context;

namespace Salary.Common.Etype
{
    /// <summary>
    /// Reads employee types from the etype table.
    /// </summary>
    public class EtypeHelper
    {
        /// <summary>
        /// The type of that ID, or null when there is none.
        /// </summary>
        public static EtypeData GetEtypeData(int id)
        {
            SystemContext context = new SystemContext(null);
            try
            {
                object name = context.GetCommand("select etype_name from etype where etype_id=@p0", id).ExecuteScalar();
                if (name == null)
                {
                    return null;
                }
                EtypeData etype = new EtypeData(id);
                etype.Name = name as string;
                return etype;
            }
            finally
            {
                context.Close();
            }
        }
    }
}
