using System;
using System.Xml;

namespace Salary.Common.ExecuteInfo
{
    /// <summary>
    /// One node of execution information, kept as an XML element whose attributes hold the details.
    /// </summary>
    public class ExecuteInfoBase
    {
        protected XmlElement _Xml;

        /// <summary>
        /// Appends a new node under the parent's element.
        /// </summary>
        public ExecuteInfoBase(ExecuteInfoBase parent)
            : this(parent.XmlElement)
        {
        }

        /// <summary>
        /// Appends a new node under the container element.
        /// </summary>
        public ExecuteInfoBase(XmlElement container)
        {
            _Xml = container.OwnerDocument.CreateElement(NodeName);
            container.AppendChild(_Xml);
        }

        /// <summary>
        /// The element name of this kind of node.
        /// </summary>
        public virtual string NodeName
        {
            get { return "ExecuteInfo"; }
        }

        public string Message
        {
            get { return this["Message"]; }
            set { this["Message"] = value; }
        }

        /// <summary>
        /// The attribute of that name; "" when it is absent.
        /// </summary>
        public string this[string name]
        {
            get { return _Xml.GetAttribute(name); }
            set { _Xml.SetAttribute(name, value == null ? string.Empty : value); }
        }

        public XmlElement XmlElement
        {
            get { return _Xml; }
        }
    }
}
