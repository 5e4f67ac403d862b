/*
 * Wraps an XElement so that dynamic member access steps down through child elements by local name,
 * ignoring namespaces, and converting to string gives the element text.
 */
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Alnotor.Core.Xml
{
    /// <summary>
    /// XML-элемент, дочерние элементы которого читаются как члены dynamic: doc.success.input_id.
    /// Отсутствующий элемент даёт пустой DynamicXml, который как строка равен null.
    /// </summary>
    public class DynamicXml : DynamicObject
    {
        readonly XElement _element;

        DynamicXml(XElement element)
        {
            _element = element;
        }

        public static dynamic Parse(string xml)
        {
            return new DynamicXml(XElement.Parse(xml));
        }

        public void Save(string path)
        {
            _element.Save(path);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Takes the first matching child. A missing child still yields a wrapper around null,
            // so a chain like a.b.c never throws and ends as null.
            result = new DynamicXml(_element?.Elements().FirstOrDefault(x => x.Name.LocalName == binder.Name));
            return true;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type == typeof(string))
            {
                result = _element?.Value;
                return true;
            }
            // Conversions to any type other than string fall back to the base behaviour, which
            // fails them.
            return base.TryConvert(binder, out result);
        }

        public override string ToString() => _element?.Value;
    }
}
