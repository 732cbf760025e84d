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
        /// Appends a new node under the parent's element; without a parent the node starts a
        /// document of its own.
        /// </summary>
        public ExecuteInfoBase(ExecuteInfoBase parent)
        {
            if (parent == null || parent.XmlElement == null)
            {
                XmlDocument doc = new XmlDocument();
                _Xml = doc.CreateElement(NodeName);
                doc.AppendChild(_Xml);
            }
            else
            {
                _Xml = parent.XmlElement.OwnerDocument.CreateElement(NodeName);
                parent.XmlElement.AppendChild(_Xml);
            }
        }

        /// <summary>
        /// Appends a new node under the container element.
        /// </summary>
        public ExecuteInfoBase(XmlElement container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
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
