// Stand-in for the CDA translator (MinoTia.aFine.CDATranslator): fills a template's simple types
// from the elements of a clinical document.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace MinoTia.aFine.CDATranslator
{
    public static class TranslatorCDAToSimp
    {
        /// <summary>One object per type; each public string property takes the text of the first element of its name.</summary>
        public static List<object> GenerateObjectsList(string cda, List<Type> types, bool caseSensitive)
        {
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            XDocument document = XDocument.Parse(cda);
            List<object> objects = new List<object>();
            foreach (Type type in types)
            {
                object item = Activator.CreateInstance(type);
                foreach (PropertyInfo property in type.GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                {
                    XElement element = document.Descendants().FirstOrDefault(e => string.Equals(e.Name.LocalName, property.Name, comparison));
                    if (element != null)
                        property.SetValue(item, element.Value, null);
                }
                objects.Add(item);
            }
            return objects;
        }
    }
}
