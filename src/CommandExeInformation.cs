/*
 * Records one update as execution information. CommandExeInformation is an "Update" node built
 * from a parent info or an XML container, optionally with a trimmed message. Each AddDetail call
 * builds a CommandItemExeInformation ("UpdateItem") on this node's XmlElement and fills it through
 * the ExecuteInfoBase indexer.
 */
using System;
using System.Xml;
using Fetch.Common;
using Salary.Common.ExecuteInfo;
using Salary.Common.Field;

namespace Salary.DataAccess
{
    public class CommandExeInformation : ExecuteInfoBase
    {
        public override string NodeName
        {
            get { return "Update"; }
        }

        public CommandExeInformation(ExecuteInfoBase parent) : base(parent) { }
        /// <summary>
        /// Trim is called on the message, so a null message throws here rather than being stored.
        /// </summary>
        public CommandExeInformation(ExecuteInfoBase parent, string message)
            : base(parent)
        {
            Message = message.Trim();
        }
        public CommandExeInformation(XmlElement container) : base(container) { }
        public CommandExeInformation(XmlElement container, string message) : base(container)
        {
            Message = message.Trim();
        }

        public void AddDetail(DataField field, int id1, int id2, string newValue, string oldValue, DateTime fromDate, DateTime toDate)
        {
            // A new item object is built for every call, so each call records its own detail
            // instead of replacing an earlier one.
            CommandItemExeInformation itemInfo = new CommandItemExeInformation(XmlElement);
            itemInfo.AddDetail(field, id1, id2, newValue, oldValue, fromDate, toDate);
        }
    }

    class CommandItemExeInformation : ExecuteInfoBase
    {
        public override string NodeName
        {
            get { return "UpdateItem"; }
        }

        public CommandItemExeInformation(XmlElement container) : base(container) { }

        internal void AddDetail(DataField field, int id1, int id2, string newValue, string oldValue, DateTime fromDate, DateTime toDate)
        {
            this["ID1"] = id1.ToString();
            this["ID2"] = id2.ToString();
            // Only year and month are kept, so the day part of both dates is dropped.
            this["FromDate"] = DateFormat.Format(fromDate, "yyyy-MM");
            this["ToDate"] = DateFormat.Format(toDate, "yyyy-MM");
            this["Field"] = field.FieldName;
            this["OldValue"] = oldValue;
            this["NewValue"] = newValue;

        }
    }
 }
