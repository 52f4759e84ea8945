/*
 * Builds the string key of a search document from an object or file id. A checked-out object gets
 * the suffix _editing, so object 42 maps to "42" normally and to "42_editing" while checked out;
 * file versions and file ids never get the suffix.
 */
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    internal class DocumentId
    {
        protected DocumentId(int objectId, bool isCheckedOut)
        {
            Value = $"{objectId}" + (isCheckedOut ? "_editing" : string.Empty);
        }

        public DocumentId(ObjectData objectData) : this(objectData.Id.Value, objectData.IsCheckedOut)
        {
        }

        public DocumentId(FileVersion fileVersion) : this(fileVersion.Id.Value, false)
        {
        }

        public DocumentId(FileId fileId) : this(fileId.Value, false)
        {
        }

        public string Value { get; }

        public static implicit operator string(DocumentId id) => id.Value;

        public override string ToString() => Value;
    }
}
