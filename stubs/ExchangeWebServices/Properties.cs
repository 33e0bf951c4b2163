// Stand-in for the Exchange Web Services client library and the Exchange server: property definitions,
// property sets and extended properties (stored as "Property:" lines of item.txt, see Item.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        public abstract Type Type { get; }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinitionBase Attachments = new Schema("Attachments", typeof(AttachmentCollection));

        public static readonly PropertyDefinitionBase LastModifiedTime = new Schema("LastModifiedTime", typeof(DateTime));

        private sealed class Schema : PropertyDefinitionBase
        {
            private string _name;
            private Type _type;

            internal Schema(string name, Type type)
            {
                _name = name;
                _type = type;
            }

            public override Type Type
            {
                get { return _type; }
            }

            public override string ToString()
            {
                return _name;
            }
        }
    }

    public enum MapiPropertyType
    {
        Binary
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
        }

        public string Name { get; private set; }

        public Guid? PropertySetId { get; private set; }

        public override Type Type
        {
            get { return typeof(byte[]); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition propertyDefinition)
        {
            PropertyDefinition = propertyDefinition;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }

        public object Value { get; internal set; }

        internal static ExtendedProperty Parse(string line)
        {
            string[] parts = line.Split('|');
            return new ExtendedProperty(new ExtendedPropertyDefinition(new Guid(parts[0].Trim()), parts[1].Trim(), MapiPropertyType.Binary))
            {
                Value = Convert.FromBase64String(parts[2].Trim())
            };
        }

        internal string ToLine()
        {
            return "Property: " + PropertyDefinition.PropertySetId + " | " + PropertyDefinition.Name + " | " + Convert.ToBase64String((byte[])Value);
        }
    }

    public sealed class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal ExtendedPropertyCollection()
        {
            Items = new List<ExtendedProperty>();
        }

        internal List<ExtendedProperty> Items { get; private set; }

        public IEnumerator<ExtendedProperty> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public enum BasePropertySet
    {
        FirstClassProperties
    }

    public sealed class PropertySet
    {
        /// <summary>
        /// Both arguments are dropped; with the library they decide which properties Bind loads.
        /// </summary>
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
        }
    }
}
