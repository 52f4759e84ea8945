/*
 * Holds the settings of the system comment dialog as used in a process: whether a comment is
 * required, a default expression and an explanation. Each setter marks the object changed only on
 * a real change. The BeginChanges/CancelChanges/EndChanges cycle of BaseDialogUsing snapshots
 * these three values through CacheChangeableData, puts them back through RestoreChangeableData and
 * compares them through VerifyChanges. The values are written to XML as attributes or as child
 * elements, depending on the schema the writer or reader reports. Merge picks the usage that wins
 * when several are combined.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    /// <summary>Описывает использование системного диалога "Комментарий" в процессе.</summary>
    public class CommentDialogUsing : SystemDialogUsing
    {
        /// <summary>
        /// These names serve as attribute names in the new schema and as element names in the old
        /// one, where ReadXml expects the elements in this order.
        /// </summary>
        private const string _isRequiredString = "IsRequired";
        private const string _byDefaultString = "ByDefault";
        private const string _descriptionString = "Description";

        private bool _commentIsRequired;
        private bool _cacheCommentIsRequired;

        private string _byDefault;
        private string _cacheByDefault;

        private string _description;
        private string _cacheDescription;

        /// <summary>Создаёт новый экземпляр класса <see cref="CommentDialogUsing"/>.</summary>
        public CommentDialogUsing(SystemDialogData dialog)
            : base(dialog)
        {
        }

        /// <summary>
        /// Copies the three values but not the edit snapshots, so a clone starts outside any edit;
        /// Clone uses this.
        /// </summary>
        internal CommentDialogUsing(CommentDialogUsing source)
            : base(source)
        {
            _commentIsRequired = source._commentIsRequired;
            _byDefault = source._byDefault;
            _description = source._description;
        }

        /// <summary>Возвращает или задаёт значение, показывающее, является ли комментарий обязательным.</summary>
        public bool CommentIsRequired
        {
            get { return _commentIsRequired; }

            set
            {
                // Assigning the current value returns early, so re-setting the same flag does not
                // mark the object changed.
                if (_commentIsRequired == value)
                    return;

                _commentIsRequired = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает или задаёт выражение, по умолчанию отображаемое в комментарии.</summary>
        public string ByDefault
        {
            get { return _byDefault; }

            set
            {
                if (_byDefault == value)
                    return;

                _byDefault = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает или задаёт пояснение к комментарию.</summary>
        public string Description
        {
            get { return _description; }

            set
            {
                if (_description == value)
                    return;

                _description = value;
                IsChanged = true;
            }
        }

        /// <summary>Производит кэширование изменяемых данных.</summary>
        protected override void CacheChangeableData()
        {
            base.CacheChangeableData();

            _cacheCommentIsRequired = _commentIsRequired;
            _cacheByDefault = _byDefault;
            _cacheDescription = _description;
        }

        /// <summary>Восстанавливает изменяемые данные из кэша.</summary>
        protected override void RestoreChangeableData()
        {
            base.RestoreChangeableData();

            _commentIsRequired = _cacheCommentIsRequired;
            _byDefault = _cacheByDefault;
            _description = _cacheDescription;
        }

        /// <summary>Производит проверку внесения изменений в информацию об объекте.</summary>
        protected override bool VerifyChanges()
        {
            // True when any of the three values differs from its snapshot or the base reports a
            // change; EndChanges uses this through HaveChanges to set IsChanged.
            return base.VerifyChanges() ||
                _cacheCommentIsRequired != _commentIsRequired ||
                _cacheByDefault != _byDefault ||
                _cacheDescription != _description;
        }

        internal override BaseDialogUsing Clone()
        {
            return new CommentDialogUsing(this);
        }

        #region XmlSerialization

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            // The new schema stores the values as attributes on the current element; the old one
            // writes child elements in the fixed order IsRequired, ByDefault, Description.
            if (DataAdapterXmlHelper.IsNewSchema(writer))
            {
                writer.WriteAttribute(_isRequiredString, _commentIsRequired);
                writer.WriteAttribute(_byDefaultString, _byDefault);
                writer.WriteAttribute(_descriptionString, _description);
            }
            else
            {
                writer.WriteElementString(_isRequiredString, _commentIsRequired.ToString());
                writer.WriteElementString(_byDefaultString, _byDefault);
                writer.WriteElementString(_descriptionString, _description);
            }
        }

        internal override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                // A missing IsRequired attribute reads as false, and a missing ByDefault or
                // Description attribute gives null.
                _commentIsRequired = reader.GetBoolAttribute(_isRequiredString, false);
                _byDefault = reader.GetAttribute(_byDefaultString);
                _description = reader.GetAttribute(_descriptionString);
            }
            else
            {
                // Enters the IsRequired element, which must come first; text that is not a valid
                // boolean, such as "yes", falls back to false instead of throwing.
                reader.ReadStartElement();

                if (!bool.TryParse(reader.ReadString(), out var commentIsRequired))
                    commentIsRequired = false;

                _commentIsRequired = commentIsRequired;

                reader.ReadEndElement();

                // ByDefault and Description are optional: each is read only if the reader is on an
                // element of that name and not yet at the parent's end tag, so a file without them
                // leaves the fields unchanged.
                if (reader.NodeType != XmlNodeType.EndElement && reader.Name == _byDefaultString)
                {
                    // An empty element like <ByDefault/> has no end tag, so ReadStartElement
                    // consumes it whole and ReadEndElement must be skipped; WriteElementString
                    // produces this form for both null and empty strings, and both read back as
                    // null.
                    var isEmptyElement = reader.IsEmptyElement;

                    reader.ReadStartElement();

                    if (isEmptyElement)
                    {
                        _byDefault = null;
                    }
                    else
                    {
                        _byDefault = reader.ReadString();
                        reader.ReadEndElement();
                    }
                }

                if (reader.NodeType != XmlNodeType.EndElement && reader.Name == _descriptionString)
                {
                    var isEmptyElement = reader.IsEmptyElement;

                    reader.ReadStartElement();

                    if (isEmptyElement)
                    {
                        _description = null;
                    }
                    else
                    {
                        _description = reader.ReadString();
                        reader.ReadEndElement();
                    }
                }
            }
        }

        #endregion

        /// <summary>Объединение этого бланка с указанным набором.</summary>
        /// <param name="dialogs">Набор для объединения.</param>
        /// <returns>Объединение данного бланка с указанным набором.</returns>
        public override BaseDialogUsing Merge(IEnumerable<BaseDialogUsing> dialogs)
        {
            // Returns the first visible usage that requires a comment, as the existing instance
            // rather than a copy; e.g. of an invisible required usage, a visible optional one and
            // a visible required one, the third wins. If none qualifies, the base merge decides.
            return dialogs
                .OfType<CommentDialogUsing>()
                .FirstOrDefault(d => d.Visible && d.CommentIsRequired) ?? base.Merge(dialogs);
        }
    }
}
