/*
 * Stores a navigation-panel shortcut as a string-to-string parameter map, and picks the concrete
 * subclass by shortcut type through a static registry. The shortcut type is itself kept as one of
 * the parameters. SaveToString writes each parameter as an attribute on its own Par element.
 * LoadFromString finds the element that carries the type, creates the registered subclass and
 * replays every attribute through SetValue, which makes the subclass refresh its name and icon. A
 * type must be registered before a description of it is created, loaded or cloned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
    [Serializable]
    public abstract class ShortcutDescription : ICloneable
    {
        /// <summary>
        /// Parameters starts with only the type key, so any map set earlier is replaced here.
        /// </summary>
        public ShortcutDescription(ServerConnection connection, ShortcutType shortcutType)
        {
            Parameters = new Dictionary<string, string>
            {
                {ShortcutTypeKey, shortcutType.ToString()}
            };

            Connection = connection;
        }

        public static void RegisterDescriptionType(ShortcutType shType, Type type)
        {
            // The indexer assignment means registering a type again replaces the earlier subclass
            // instead of throwing.
            RegisteredTypes[shType] = type;
        }

        public static ShortcutDescription CreateDescription(ShortcutType shType, ServerConnection connection)
        {
            // An unregistered type throws KeyNotFoundException. The subclass needs a public
            // constructor that takes just the connection.
            return Activator.CreateInstance(RegisteredTypes[shType], connection) as ShortcutDescription;
        }

        private static Dictionary<ShortcutType, Type> RegisteredTypes = 
            new Dictionary<ShortcutType, Type>();

        public abstract void RefreshName();

        public abstract void RefreshIcon();

        public string Name { get; protected set; }

        public IconImage Icon { get; protected set; }

        public string SaveToString()
        {
            XDocument doc = new XDocument(string.Empty);
            doc.Add(new XElement("Root"));
            foreach (var item in Parameters)
            {
                XElement element = new XElement("Par");
                // Each element holds one attribute named after the key, for example <Par
                // ShortcutType="Reference" />, so every key must be a valid XML name.
                element.SetAttributeValue(item.Key, item.Value);
                doc.Root.Add(element);
            }

            return doc.ToString();
        }

        internal static ShortcutDescription LoadFromString(string value, ServerConnection connection)
        {
            // Null, empty or whitespace input gives null rather than a description.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            ShortcutDescription desc = null;
            // Any failure in parsing or creation is swallowed. The result is then null, or a
            // description whose parameters are only partly replayed.
            try
            {
                XDocument doc = XDocument.Parse(value);
                // Picks the first element that has any attribute named by the type key.
                XElement element = doc.Root.Elements().FirstOrDefault((el) => el.Attributes().Any((attr) => attr.Name == ShortcutTypeKey));
                if (element == null)
                    return desc;

                ShortcutType shType;
                if (Enum.TryParse(element.Attribute(ShortcutTypeKey).Value, out shType))
                {
                    desc = CreateDescription(shType, connection);
                    // Replays each element's first attribute, the type included, with an
                    // empty-string default. An attribute with an empty value therefore removes its
                    // key instead of storing it.
                    foreach (var i in doc.Root.Elements())
                        desc.SetValue(i.FirstAttribute.Name.LocalName, i.FirstAttribute.Value, string.Empty);
                }
            }
            catch (Exception)
            {
            }

            return desc;
        }

        public ServerConnection Connection { get; private set; }

        public const string ShortcutTypeKey = "ShortcutType";

        public ShortcutType ShortcutType
        {
            get
            {
                ShortcutType shType;
                // A missing or unparseable type value falls back to Reference.
                if (Enum.TryParse(GetStringValue(ShortcutTypeKey), out shType))
                    return shType;

                return ShortcutType.Reference;
            }
            set
            {
                SetValue(ShortcutTypeKey, value);
            }
        }

        public virtual bool Validate(out string validationResultMessage)
        {
            validationResultMessage = null;
            return true;
        }

        [XmlArray]
        public Dictionary<string, string> Parameters { get; set; }

        protected Guid GetGuidValue(string key)
        {
            string value;
            if (!Parameters.TryGetValue(key, out value))
                return Guid.Empty;

            // A malformed string makes the Guid constructor throw. Unlike the int getter, there is
            // no fallback here.
            return new Guid(value);
        }

        protected string GetStringValue(string key)
        {
            string value;
            if (!Parameters.TryGetValue(key, out value))
                return String.Empty;

            return value;
        }

        protected int GetIntValue(string key)
        {
            string value;
            if (!Parameters.TryGetValue(key, out value))
                return 0;

            // A non-numeric value such as "abc" returns 0, the same as a missing key.
            if (!Int32.TryParse(value, out int result))
                return 0;

            return result;
        }

        protected bool GetBoolValue(string key)
        {
            string value;
            // Boolean.Parse throws for any text other than true or false, ignoring case.
            return Parameters.TryGetValue(key, out value) ? Boolean.Parse(value) : false;
        }

        protected object GetObjectValue(string key)
        {
            string value;
            return Parameters.TryGetValue(key, out value) ? value : null;
        }

        protected void SetValue(string key, object value, object defaultValue = null)
        {
            // A value equal to its default removes the key, so defaults are not stored. For
            // example, SetValue("Count", 0, 0) deletes Count.
            if (value == null || value.Equals(defaultValue))
            {
                Parameters.Remove(key);
            }
            else if (!Parameters.ContainsKey(key))
            {
                Parameters.Add(key, value.ToString());
            }
            else
            {
                Parameters[key] = value.ToString();
            }

            // Name and icon are refreshed after every change, removals included.
            RefreshName();
            RefreshIcon();
        }

        public static bool operator ==(ShortcutDescription o1, ShortcutDescription o2)
        {
            if ((object)o2 == null)
                return (object)o1 == null;

            if ((object)o1 == null)
                return false;

            // Compares entries pairwise in the order each dictionary enumerates them.
            return o1.Parameters.SequenceEqual(o2.Parameters);
        }

        public static bool operator !=(ShortcutDescription o1, ShortcutDescription o2)
        {
            return !(o1 == o2);
        }

        public override int GetHashCode()
        {
            // Equals and GetHashCode stay reference-based, while == compares parameters.
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return base.ToString();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual ShortcutDescription Clone()
        {
            // Copies the parameters into a new dictionary, so the clone's map is independent of
            // this one. Name and Icon are copied as they are, after the constructor has reset
            // Parameters.
            ShortcutDescription desc = CreateDescription(this.ShortcutType, Connection);
            desc.Parameters = new Dictionary<string, string>(this.Parameters);
            desc.Name = Name;
            desc.Icon = Icon;
            return desc;
        }
    }
}
