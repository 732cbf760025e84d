using System;

namespace Salary.Purview
{
    /// <summary>
    /// Something permissions can be granted on.
    /// </summary>
    public interface IPurviewObject
    {
        /// <summary>The name of the field that holds the object's id.</summary>
        string PurviewObjectIDField { get; }

        /// <summary>Whether grants on this kind of object can be limited to scopes.</summary>
        bool PurviewScopeEnabled { get; }

        /// <summary>A new ObjectPurview for this object.</summary>
        ObjectPurview CreateObjectPurview();

        /// <summary>Loads the object's details; false when they cannot be loaded.</summary>
        bool GetPurviewObjectDetail(Salary.Common.Context.Context context);

        /// <summary>All objects of this kind.</summary>
        IPurviewObject[] AllObject(Salary.Common.Context.Context context);

        /// <summary>The name of this kind of object in Chinese.</summary>
        string PurviewObjectTypeInZH { get; }

        /// <summary>The table that stores the grants on this kind of object.</summary>
        string PurviewTableName { get; }

        /// <summary>The attributes that can be granted, as caption → key.</summary>
        Fetch.Common.NameValueCollection PurviewAttribute { get; }

        /// <summary>The text that shows the object.</summary>
        string PurviewObjectDisp { get; }

        /// <summary>This object's id.</summary>
        object PurviewObjectID { get; }

        /// <summary>The object of that id.</summary>
        IPurviewObject CreatePurviewObject(object id);
    }
}
