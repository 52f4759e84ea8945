/*
 * Holds the extra options of a reference link: a default parent object given by Guid and name, a
 * select-object dialog flag, a macro path flag with its macro text, and a folder restriction flag.
 * These options make a round trip through one XML element with attributes. Serialize writes an
 * attribute only for a value that is set. Deserialize reads the attributes of the first node back,
 * and any attribute that is missing becomes the default. Equals, GetHashCode and both operators
 * all work over the same six properties.
 */
using System;
using System.Xml;

namespace SelroLia.DOCs.Model.References
{
    public class ReferenceLinkAdditionalSettingsData : Classes.ClassGroupSettings
    {
        /// <summary>
        /// The `new` modifier hides the base class Id, so code that reaches Id through the base
        /// type still gets the base value.
        /// </summary>
        public static new readonly Guid Id = new Guid("72B82381-63D4-445C-BE4B-356E2D79808F");

        /// <summary>
        /// These defaults match what Deserialize assigns for absent attributes, so a fresh instance
        /// equals one read from an element with no attributes.
        /// </summary>
        public ReferenceLinkAdditionalSettingsData() : base()
        {
            DefaultParentObjectGuid = Guid.Empty;
            DefaultParentObjectName = string.Empty;
            ShowSelectObjectDialog = false;
            PathIsMacro = false;
            Macros = string.Empty;
            ForbidSelectionFromOtherFolders = false;
        }

        public Guid DefaultParentObjectGuid { get; set; }
        public string DefaultParentObjectName { get; set; }
        public bool ShowSelectObjectDialog { get; set; }
        public bool PathIsMacro { get; set; }
        public string Macros { get; set; }
        public bool ForbidSelectionFromOtherFolders { get; set; }

        public override bool Equals(object obj)
        {
            var settings = obj as ReferenceLinkAdditionalSettingsData;
            // The cast to object keeps this null test from calling the overloaded == operator
            // recursively.
            if ((object)settings == null)
                return false;

            // Null and empty strings are treated as different values here, even though GetHashCode
            // treats them as the same.
            return (DefaultParentObjectGuid == settings.DefaultParentObjectGuid)
                && (string.Compare(DefaultParentObjectName, settings.DefaultParentObjectName) == 0)
                && (ShowSelectObjectDialog == settings.ShowSelectObjectDialog)
                && (PathIsMacro == settings.PathIsMacro)
                && (object.Equals(Macros, settings.Macros))
                && (ForbidSelectionFromOtherFolders == settings.ForbidSelectionFromOtherFolders);
        }

        public override int GetHashCode()
        {
            // Each null string is hashed as empty before the parts are combined with XOR.
            return DefaultParentObjectGuid.GetHashCode() ^
                   (DefaultParentObjectName ?? string.Empty).GetHashCode() ^
                   ShowSelectObjectDialog.GetHashCode() ^
                   PathIsMacro.GetHashCode() ^
                   (Macros ?? string.Empty).GetHashCode() ^
                   ForbidSelectionFromOtherFolders.GetHashCode();
        }

        public static bool operator ==(ReferenceLinkAdditionalSettingsData x, ReferenceLinkAdditionalSettingsData y)
        {
            // object.Equals returns true when both are null and false when only one is null, and
            // otherwise it calls the Equals override.
            return object.Equals(x, y);
        }

        public static bool operator !=(ReferenceLinkAdditionalSettingsData x, ReferenceLinkAdditionalSettingsData y)
        {
            return !(x == y);
        }

        public override string Serialize()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(builder, settings))
            {
                xmlWriter.WriteStartElement("ReferenceLinkAdditionalSettingsData");
                // A Guid's string form is never empty, so this attribute is always written,
                // Guid.Empty included.
                if (!string.IsNullOrEmpty(DefaultParentObjectGuid.ToString()))
                    xmlWriter.WriteAttributeString("DefaultParentObject", DefaultParentObjectGuid.ToString());
                if (!string.IsNullOrEmpty(DefaultParentObjectName))
                    xmlWriter.WriteAttributeString("DefaultParentObjectName", DefaultParentObjectName);
                // Each flag is written only when it is true, with the value "True"; when the
                // attribute is absent, Deserialize reads it as false.
                if (ShowSelectObjectDialog)
                    xmlWriter.WriteAttributeString("ShowSelectObjectDialog", true.ToString());
                if (PathIsMacro)
                    xmlWriter.WriteAttributeString("PathIsMacro", true.ToString());
                if (!string.IsNullOrEmpty(Macros))
                    xmlWriter.WriteAttributeString("Macros", Macros);
                if (ForbidSelectionFromOtherFolders)
                    xmlWriter.WriteAttributeString("ForbidSelectionFromOtherFolders", true.ToString());
                xmlWriter.WriteEndElement();
            }
            return builder.ToString();
        }

        public override void Deserialize(string data)
        {
            // Null or empty data returns at once and leaves the current values as they are,
            // without resetting them to defaults.
            if (string.IsNullOrEmpty(data))
                return;

            using (var stringReader = new System.IO.StringReader(data))
            {
                using (XmlReader xmlReader = XmlReader.Create(stringReader))
                {
                    if (xmlReader.Read())
                    {
                        Guid guidTemp;
                        // GetAttribute returns null for a missing attribute, so TryParse fails and
                        // the value falls back to Guid.Empty.
                        DefaultParentObjectGuid = Guid.TryParse(xmlReader.GetAttribute("DefaultParentObject"), out guidTemp) ? guidTemp : Guid.Empty;
                        DefaultParentObjectName = xmlReader.GetAttribute("DefaultParentObjectName") ?? string.Empty;
                        // The match is exact and case-sensitive, so "true" in lowercase is read as
                        // false.
                        ShowSelectObjectDialog = xmlReader.GetAttribute("ShowSelectObjectDialog") == true.ToString();
                        PathIsMacro = xmlReader.GetAttribute("PathIsMacro") == true.ToString();
                        Macros = xmlReader.GetAttribute("Macros") ?? string.Empty;
                        ForbidSelectionFromOtherFolders = xmlReader.GetAttribute("ForbidSelectionFromOtherFolders") == true.ToString();
                        // This check runs after the properties are assigned, so a root element
                        // with another name throws but leaves those new values in place.
                        xmlReader.ReadStartElement("ReferenceLinkAdditionalSettingsData");
                    }
                }
            }
        }
    }
}
