using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins
{
    /// <summary>
    /// Reads a timeline's XML text data into T: each child element of the root sets the property of
    /// its name; an element with child elements fills a property of a class type the same way.
    /// Empty text data gives an object with no values set.
    /// </summary>
    public static class TextDataReader
    {
        public static T Read<T>(string textData) where T : new()
        {
            if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
                textData = textData.Substring(1);

            var result = new T();
            if (!string.IsNullOrEmpty(textData))
                Fill(result, XDocument.Parse(textData).Root);
            return result;
        }

        private static void Fill(object target, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var property = target.GetType().GetProperty(child.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    continue;

                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (child.HasElements && type.IsClass && type != typeof(string))
                {
                    var value = Activator.CreateInstance(type);
                    Fill(value, child);
                    property.SetValue(target, value);
                }
                else if (!child.IsEmpty)
                {
                    property.SetValue(target, TypeDescriptor.GetConverter(type).ConvertFromInvariantString(child.Value));
                }
            }
        }
    }
}
