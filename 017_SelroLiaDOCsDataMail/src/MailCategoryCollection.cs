/*
 * Models a mail category and a list of them, and builds that list from an XML string. Deserialize
 * does not use the contract serializer. It walks every node after the root element and reads the
 * category from the PK, Guid, Name, Color and UserID attributes. Only nodes whose PK parses as an
 * int and whose Guid parses as a Guid become categories, and all others are skipped without error.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailCategory
    {
        public MailCategory()
        { 
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual int UserId { get; set; }

        /// <summary>
        /// Nullable, so a category with no color is distinct from color 0.
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual int? Color { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Deserialize never sets this, so parsed categories keep false.
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual bool Deleted { get; set; }
    }

    /// <summary>
    /// CollectionDataContract makes the list serialize as a sequence of MailCategory items.
    /// </summary>
    [CollectionDataContract]
    public class MailCategoryCollection : List<MailCategory>
    {
        public MailCategoryCollection()
        {
        }

        public MailCategoryCollection(int capacity) : base(capacity)
        {
        }

        public static MailCategoryCollection Deserialize(string xml)
        {
            // Null or empty input yields an empty collection; non-empty malformed text is not
            // caught here, so XmlReader throws XmlException.
            if (string.IsNullOrEmpty(xml))
            {
                return new MailCategoryCollection();
            }

            MailCategoryCollection result = new MailCategoryCollection();

            const string IdName = @"PK";
            const string GuidName = @"Guid";
            const string NameName = @"Name";
            const string ColorName = @"Color";
            const string UserIdName = @"UserID";

            // Dropping whitespace, comments and processing instructions leaves fewer non-element
            // nodes for the loop; any that remain have no attributes and fail the parse check.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreComments = true;

            using (StringReader stringReader = new StringReader(xml))
            using (XmlReader reader = XmlReader.Create(stringReader, settings))
            {
                // The reader now sits on the root element, and the first Read moves past it, so
                // the root's own attributes are never read as a category.
                reader.MoveToContent();

                while (reader.Read())
                {
                    // GetAttribute returns null when the attribute is absent or the node is not an
                    // element, for example an end tag; TryParse then fails and the node is
                    // skipped.
                    string idString = reader.GetAttribute(IdName);
                    string guidString = reader.GetAttribute(GuidName);
                    string name = reader.GetAttribute(NameName);
                    string colorString = reader.GetAttribute(ColorName);
                    string userIdString = reader.GetAttribute(UserIdName);

                    int id;
                    System.Guid guid;
                    // For example, an element with PK="5" and a well-formed Guid adds a category
                    // with Id 5, while PK="x" or a missing Guid drops that element.
                    if (int.TryParse(idString, out id) && System.Guid.TryParse(guidString, out guid))
                    {
                        MailCategory category = new MailCategory
                        {
                            Key = new GuidKey
                            {
                                Id = id,
                                Guid = guid
                            },
                            Name = name
                        };

                        // t is reused for both optional fields, and each is assigned only on a
                        // successful parse, so a bad Color leaves Color null and a bad UserID
                        // leaves UserId 0.
                        int t;

                        if (!string.IsNullOrEmpty(colorString) && int.TryParse(colorString, out t))
                        {
                            category.Color = t;
                        }

                        if (!string.IsNullOrEmpty(userIdString) && int.TryParse(userIdString, out t))
                        {
                            category.UserId = t;
                        }

                        // Categories are added in document order, with no check for a repeated PK
                        // or Guid.
                        result.Add(category);
                    }
                }
            }

            return result;
        }
    }
}
