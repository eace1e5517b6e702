/*
 * Extension helpers that build a new element or attribute in the parent's owner document, attach
 * it to the parent and return the new node for further chaining. A string argument selects the
 * string overloads; any other type goes to the object overloads, which convert the value with
 * ToString.
 */
using System.Xml;

namespace PELVOVAN.Internal.Core
{
    internal static class ExtensionMethods
    {
        public static XmlElement AppendChild(this XmlElement parent, string localName)
        {
            // The parent's OwnerDocument is used to create the node, so the parent must belong to
            // a document. The element is created with a local name only.
            XmlElement elem = parent.OwnerDocument.CreateElement(localName);
            // This resolves to the instance method XmlNode.AppendChild, not to this extension,
            // because instance methods take precedence.
            parent.AppendChild(elem);
            return elem;
        }

        public static XmlElement AppendTextElement(this XmlElement parent, string localName, string content)
        {
            XmlElement elem = parent.OwnerDocument.CreateElement(localName);
            elem.InnerText = content;
            parent.AppendChild(elem);
            return elem;
        }

        public static XmlElement AppendTextElement(this XmlElement parent, string localName, object content)
        {
            XmlElement elem = parent.OwnerDocument.CreateElement(localName);
            // A null object is passed on as null InnerText, without calling ToString.
            elem.InnerText = content == null ? null : content.ToString();
            parent.AppendChild(elem);
            return elem;
        }

        public static XmlAttribute AppendAttribute(this XmlElement parent, string localName, string content)
        {
            XmlAttribute elem = parent.OwnerDocument.CreateAttribute(localName);
            elem.Value = content;
            parent.Attributes.Append(elem);
            return elem;
        }

        public static XmlAttribute AppendAttribute(this XmlElement parent, string localName, object content)
        {
            XmlAttribute elem = parent.OwnerDocument.CreateAttribute(localName);
            // Unlike the element overload, a null object here becomes an empty attribute value.
            elem.Value = content == null ? string.Empty : content.ToString();
            parent.Attributes.Append(elem);
            return elem;
        }
    }
}
