using System;
using System.Xml;

namespace Salary.Common.ExecuteInfo
{
    /// <summary>
    /// Turns an execution-information node into a readable sentence, kept in its
    /// "TranslatedMessage" attribute.
    /// </summary>
    public class ExecuteInfoTranslator
    {
        protected XmlElement _Xml;

        public ExecuteInfoTranslator(XmlElement xml)
        {
            _Xml = xml;
        }

        /// <summary>
        /// The attribute's value; "" when it is absent.
        /// </summary>
        public string Get(string name)
        {
            return _Xml.GetAttribute(name);
        }

        /// <summary>
        /// Sets the translated sentence.
        /// </summary>
        public void Set(string message)
        {
            _Xml.SetAttribute("TranslatedMessage", message == null ? string.Empty : message);
        }

        /// <summary>
        /// Uses the raw message as the sentence while no translation has been set.
        /// </summary>
        public virtual void Translate(Salary.Common.Context.Context context)
        {
            if (Get("TranslatedMessage") == string.Empty)
            {
                Set(Get("Message"));
            }
        }
    }
}
