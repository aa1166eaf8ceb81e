/*
 * Reads validated settings out of LINQ to XML trees. Each Required* helper looks up a child
 * element, attribute or CData node and throws ArgumentException naming the element and what it
 * expected when the item is missing or malformed, so callers need no null checks. Byte arrays are
 * stored as Base64: ToXmlCData writes them and FromXmlCData reads the element's text back.
 * GetXslParams uses the same attribute check to confirm an XSLT stylesheet root and collect its
 * parameter names. Helpers for lazy creation, null-safe PropertyChanged raising and a progress
 * value/maximum contract sit alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Galvator.Util
{
    public static class XmlExtensions
    {
        public static string[] GetXslParams(this XDocument xdoc)
        {
            XElement e = xdoc.Root;
            // The stylesheet namespace comes from the root's own xmlns:xsl declaration rather than
            // a fixed URI, so a root that binds the namespace to another prefix throws
            // ArgumentException here before the name check runs.
            string ns = e.RequiredAttribute(XNamespace.Xmlns.GetName("xsl"));
            if (e.Name.NamespaceName != ns || e.Name.LocalName != "stylesheet")
            {
                throw new InvalidOperationException("Document's root element is not an \"xsl:stylesheet\" element");
            }
            List<string> rgParams = new List<string>();
            // Only direct children named param are collected, so params nested inside templates
            // are skipped, and one param without a name attribute makes the whole call throw.
            foreach (XElement x in e.Elements(XName.Get("param", ns)))
            {
                rgParams.Add(x.RequiredAttribute(XName.Get("name")));
            }
            return rgParams.ToArray();
        }

        public static XCData ToXmlCData(this byte[] rgb)
        {
            return new XCData(Convert.ToBase64String(rgb));
        }

        public static byte[] FromXmlCData(this XElement xcdata)
        {
            // Uses the element's whole text value rather than a CData node alone, so Base64
            // written as plain text is accepted too, and text that is not valid Base64 throws
            // FormatException.
            return Convert.FromBase64String(xcdata.Value);
        }

        public static void RequireName(this XElement xelm, string strRootName)
        {
            // Only the local name is compared, ignoring case and namespace, so "Config" in any
            // namespace satisfies "config".
            if (!xelm.Name.LocalName.Equals(strRootName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("Root node must be named \"" + strRootName + "\"");
            }
        }

        public static void RequireAttributeAndValue(this XElement xelm, string strAttr, string strValue)
        {
            XAttribute att = xelm.Attribute(XName.Get(strAttr));
            // A missing attribute and a wrong value raise the same exception. The value comparison
            // ignores case, but the attribute name is matched exactly and without a namespace.
            if (att == null || !att.Value.Equals(strValue, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException(
                    String.Format(
                        "\"{0}\" element must have \"{1}\" attribute, with value \"{2}\"",
                        xelm.Name.LocalName,
                        strAttr,
                        strValue));
            }
        }

        public static XElement RequiredElement(this XElement xelm, string strName)
        {
            // Unlike RequireName, this lookup is case-sensitive and namespace-less, so a child in
            // a default namespace is not found.
            XElement e = xelm.Element(XName.Get(strName));
            if (e == null)
            {
                throw new ArgumentException(
                    String.Format("\"{0}\" must have \"{1}\" element", xelm.Name.LocalName, strName));
            }
            return e;
        }

        public static XElement RequiredElement(this XElement xelm, string strName, string strAttribute, string strAttrValue)
        {
            XName xname = XName.Get(strName);
            Func<XElement, bool> f = (XElement e) =>
            {
                XAttribute att = e.Attribute(XName.Get(strAttribute));
                if (att == null)
                {
                    return false;
                }
                return att.Value.Equals(strAttrValue, StringComparison.InvariantCultureIgnoreCase);
            };
            // The first match in document order wins, and later children with the same attribute
            // value are ignored.
            XElement result = xelm.Elements(xname).Where(f).FirstOrDefault();
            if (result == null)
            {
                throw new ArgumentException(
                    String.Format(
                        "\"{0}\" must have \"{1}\" element, with \"{2}\" attribute having value of \"{3}\"",
                        xelm.Name.LocalName, strName, strAttribute, strAttrValue));
            }
            return result;
        }

        public static string RequiredAttribute(this XElement xelm, XName xname)
        {
            XAttribute att = xelm.Attribute(xname);
            if (att == null)
            {
                throw new ArgumentException(
                    String.Format("\"{0}\" element must have \"{1}\" attribute", xelm.Name, xname.LocalName));
            }
            return att.Value;
        }

        public static string RequiredAttribute(this XElement xelm, XName[] rgxname)
        {
            // Names are tried in array order and the first one present wins. With {"id", "key"}
            // and both present, id's value is returned. An empty array always throws, with an
            // empty list in the message.
            foreach (XName xname in rgxname)
            {
                XAttribute xatt = xelm.Attribute(xname);
                if (xatt != null)
                {
                    return xatt.Value;
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (XName name in rgxname)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append("\"" + name.LocalName + "\"");
            }
            throw new ArgumentException(
                String.Format("\"{0}\" element must have one of the following attributes: {1}", xelm.Name, sb.ToString()));
        }

        public static int RequiredNumericAttribute(this XElement xelm, string strName)
        {
            // With the full Int32 range, only a missing or unparsable attribute can throw.
            return XmlExtensions.RequiredNumericAttribute(xelm, strName, Int32.MinValue, Int32.MaxValue);
        }

        public static int RequiredNumericAttribute(this XElement xelm, string strName, int iMin, int iMax)
        {
            string strValue = XmlExtensions.RequiredAttribute(xelm, XName.Get(strName));
            int iResult;
            // Both bounds are inclusive. Text beyond Int32 fails parsing and gets the same range
            // message. For example, with iMin 1 and iMax 10, "0" throws with "between 1 and 10
            // inclusive".
            if (!Int32.TryParse(strValue, out iResult) || iResult < iMin || iMax < iResult)
            {
                throw new ArgumentException(
                    String.Format(
                        "\"{0}\" attribute must represent an integer between {1} and {2} inclusive",
                        strName, iMin.ToString(), iMax.ToString()));
            }
            return iResult;
        }

        public static bool RequiredBoolAttribute(this XElement xelm, string strName)
        {
            bool boolResult;
            // Boolean.TryParse accepts "true" or "FALSE" in any case, with surrounding whitespace.
            // Values like "1" or "yes" throw.
            if (!Boolean.TryParse(XmlExtensions.RequiredAttribute(xelm, XName.Get(strName)), out boolResult))
            {
                throw new ArgumentException(
                    String.Format("\"{0}\" attribute must have value of \"True\" or \"False\"", strName));
            }
            return boolResult;
        }

        public static XCData RequiredCData(this XElement xelm)
        {
            // Only direct child nodes are scanned and the first CData node is returned. CData
            // deeper in the subtree is not found.
            foreach (XNode x in xelm.Nodes())
            {
                if (x is XCData)
                {
                    return (XCData)x;
                }
            }
            throw new ArgumentException(String.Format("\"{0}\" element must have CData child", xelm.Name));
        }
    }

    ///////////////////////////////////////////////////////////////////////////////

    public static class LazyF
    {
        public static Lazy<T> Create<T>(Func<T> factory)
        {
            // The single-argument Lazy constructor is thread-safe, so the factory runs at most
            // once, on the first read of Value.
            return new Lazy<T>(factory);
        }
    }

    ///////////////////////////////////////////////////////////////////////////////

    public static class PropertyChangedEventHandlerExtensions
    {
        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            // The null check and the call use the same delegate reference passed in by the caller,
            // so an unsubscribe in between cannot make the call fail. With no subscribers, nothing
            // happens.
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }

    ///////////////////////////////////////////////////////////////////////////////

    public interface IProgressIndicator
    {
        int Value { get; set; }
        int Maximum { get; set; }
    }
}
