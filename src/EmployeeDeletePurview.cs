/*
 * Describes a single fixed permission object for deleting employees. It reports the same ID,
 * table, display name and one attribute whatever context it gets. AllObject returns a one-element
 * array, and both factory methods return a fresh, identical instance, so this permission shows up
 * as exactly one entry.
 */
using System.Collections.Specialized;
using Fetch.Common;
using Salary.Purview;
using Salary.Common.Context;

namespace Salary.DataAccess
{
	public class EmployeeDeletePurview : ObjectPurview, IPurviewObject
	{
		public EmployeeDeletePurview() : base(null)
		{
			// The base constructor was given null, so _IPO is pointed at this instance, which
			// supplies the IPurviewObject members.
			_IPO = this;
		}
		#region IPurviewObject 成员

		public string PurviewObjectIDField
		{
			get
			{
				return "id";
			}
		}

		public bool PurviewScopeEnabled
		{
			get
			{
				return true;
			}
		}

		public ObjectPurview CreateObjectPurview()
		{
			return new EmployeeDeletePurview();
		}

		public bool GetPurviewObjectDetail(Context context)
		{
			return true;			
		}

		/// <summary>
		/// The context is not used; the array always holds one new instance.
		/// </summary>
		public IPurviewObject[] AllObject(Context context)
		{
			EmployeeDeletePurview[] results = new EmployeeDeletePurview[1];
			results[0] = new EmployeeDeletePurview();
			return results;
		}

		public string PurviewObjectTypeInZH
		{
			get
			{
				return "人员删除权限";
			}
		}

		public string PurviewTableName
		{
			get
			{
				return "CommonPurview";
			}
		}

		public Fetch.Common.NameValueCollection PurviewAttribute
		{
			get
			{
				// A new collection is built on every read, so callers can change the one they get
				// without affecting later reads.
				Fetch.Common.NameValueCollection attrbs = new Fetch.Common.NameValueCollection();			
				// The single attribute pairs the display label with the key p1.
				Fetch.Common.NameValue curi = new Fetch.Common.NameValue("删除","p1");
				attrbs.Add(curi);
				return attrbs;
			}
		}

		public string PurviewObjectDisp
		{
			get { return string.Empty; }
		}

		public object PurviewObjectID
		{
			get
			{
				return "DeleteEmployee";
			}
		}

		/// <summary>
		/// The id argument is ignored, so every ID yields the same permission object.
		/// </summary>
		public IPurviewObject CreatePurviewObject(object id)
		{
			return new EmployeeDeletePurview();
		}

		#endregion
	}
}
