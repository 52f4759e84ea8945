/*
 * Rule action that moves mail into a folder given either by numeric id or by path, written and
 * read as attributes on the action's element.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class SortMailAction : MailRuleAction
    {
        public SortMailAction()
        {
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public int FolderId { get; set; }
        [DataMember(Order = 101, EmitDefaultValue = false)]
        virtual public string FolderPath { get; set; }

        /// <summary>
        /// A parsable FolderId takes precedence; FolderPath is read only when FolderId is missing
        /// or not an integer, and the other property keeps its current value.
        /// </summary>
        protected internal override void Read(XmlReader reader)
        {
            base.Read(reader);

            string attrValue = reader.GetAttribute("FolderId");
            int folderId;
            if (!string.IsNullOrEmpty(attrValue) && int.TryParse(attrValue, out folderId))
                FolderId = folderId;
            else
                FolderPath = reader.GetAttribute("FolderPath");
        }

        /// <summary>
        /// Writes at most one of the two: FolderId when it is positive, otherwise FolderPath when
        /// it is not empty. A FolderId of 0 with a path set writes only FolderPath.
        /// </summary>
        protected internal override void Write(XmlWriter writer)
        {
            base.Write(writer);

            if (FolderId > 0)
                writer.WriteAttributeString("FolderId", FolderId.ToString());
            else if (!string.IsNullOrEmpty(FolderPath))
                writer.WriteAttributeString("FolderPath", FolderPath);
        }
    }
}
