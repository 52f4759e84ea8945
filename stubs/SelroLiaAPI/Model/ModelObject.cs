// Stand-in for SelroLiaAPI (the CAD program's API): the objects of a CAD document (the base
// object with its properties and attributes, variables, file links, the open options).
// Objects only come from documents, which need a CAD session; the stand-in grants none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model
{
    public class ModelObject
    {
        /// <summary>
        /// Nothing adds to these two collections in this stub. GetProperties is therefore always
        /// empty, and every Get...Property call gives null.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly List<ObjectProperty> _propertyList = new List<ObjectProperty>();

        public ModelObject(Document document)
        {
            Document = document;
            document?.Objects.Add(this);
        }

        public Document Document { get; }

        public virtual string Name { get; set; }

        public string DisplayName => Name;

        public uint ID { get; set; }

        public ObjectId ObjectId => new ObjectId(ID);

        public virtual ObjectType GroupType => ObjectType.Unknown;

        public bool Visible { get; set; } = true;

        public ObjectAttributes Attributes { get; } = new ObjectAttributes();

        public ObjectAttributes GetAttributes() => Attributes;

        public virtual bool IsKindOf(ObjectType type) => GroupType == type;

        public IEnumerable<ObjectProperty> GetProperties() => _propertyList;

        public int? GetIntProperty(string name) => _properties.TryGetValue(name, out var value) ? Convert.ToInt32(value) : (int?)null;

        public double? GetRealProperty(string name) => _properties.TryGetValue(name, out var value) ? Convert.ToDouble(value) : (double?)null;

        public RealProperty GetRealPropertyWithUnit(string name) =>
            _properties.TryGetValue(name, out var value) ? new RealProperty(Convert.ToDouble(value), null) : null;

        public string GetTextProperty(string name) => _properties.TryGetValue(name, out var value) ? Convert.ToString(value) : null;

        public virtual object Clone() => MemberwiseClone();

        /// <summary>
        /// Measure always throws in this stub, whatever the objects, parameter or options.
        /// </summary>
        public static Measure.Value Measure(ObjectArray objects, string parameter, object options) =>
            throw new InvalidOperationException("The CAD session is not initialized");
    }

    public enum ObjectPropertyType
    {
        Integer,
        Real,
        Text
    }

    public class ObjectProperty
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ObjectPropertyType Type { get; set; }
    }

    public class ObjectId : IFormattable
    {
        private readonly uint _id;

        public ObjectId(uint id)
        {
            _id = id;
        }

        public static ObjectId Create(uint id) => id == 0 ? null : new ObjectId(id);

        public static explicit operator uint(ObjectId id) => id._id;

        public static implicit operator ulong(ObjectId id) => id._id;

        public string ToString(string format, IFormatProvider formatProvider) => _id.ToString(format, formatProvider);

        public override string ToString() => _id.ToString();
    }

    public class ObjectAttributes
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string GetTextAttribute(string name) => _values.TryGetValue(name, out var value) ? value as string : null;

        public void SetTextAttribute(string name, string value) => _values[name] = value;

        public int GetIntAttribute(string name) => _values.TryGetValue(name, out var value) ? Convert.ToInt32(value) : 0;
    }

    public class DocumentAttributes : ObjectAttributes
    {
    }

    public class RealProperty
    {
        public RealProperty(double value, object unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public object Unit { get; }
    }

    public static class Measure
    {
        public class Value
        {
            public object Unit { get; set; }

            public double? RealValue { get; set; }
        }
    }

    public partial class Variable : ModelObject
    {
        public Variable(Document document) : base(document)
        {
        }

        public string Expression { get; set; }
        public string Comment { get; set; }
        public bool External { get; set; }
        public bool Hidden { get; set; }
        public bool IsConstant { get; set; }
        public bool IsText => TextValue != null;
        public bool IsReal => !IsText;
        public string TextValue { get; set; }
        public double RealValue { get; set; }
    }

    /// <summary>
    /// A link of a document to another file (fragments, pictures, inserted documents).
    /// </summary>
    public class FileLink : ModelObject, IDisposable
    {
        public FileLink(Document document, string filePath) : this(document, filePath, false)
        {
        }

        public FileLink(Document document, string filePath, bool embedded) : base(document)
        {
            FilePath = filePath;
            IsEmbedded = embedded;
        }

        public string FilePath { get; set; }

        public string FullFilePath => FilePath;

        public bool IsEmbedded { get; private set; }

        public void MakeEmbedded()
        {
            IsEmbedded = true;
        }

        /// <summary>
        /// Dispose does nothing in this stub. The link stays in the document's Objects it joined in
        /// the constructor.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class OpenDocumentOptions
    {
        public bool Import { get; set; }
        public bool ReadOnly { get; set; }
        public bool Visible { get; set; }
        public bool ThrowOnError { get; set; }
        public bool Cancellable { get; set; }
        public bool ForceNewObject { get; set; }
        public Application.FileLinksRefreshMode FileLinksRefreshMode { get; set; }
    }
}

namespace SelroLia.Model
{
    /// <summary>
    /// The documents opened for the fragments of file links, kept open by path for the next
    /// fragment of the same file until Clear closes them.
    /// </summary>
    public static class FileLinkDocumentCache
    {
        private static readonly Dictionary<string, Document> _documents = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        internal static Document GetDocument(string path)
        {
            if (!_documents.TryGetValue(path, out var document) || document.IsClosed)
            {
                document = Application.OpenDocument(path);
                _documents[path] = document;
            }
            return document;
        }

        public static void Clear()
        {
            foreach (var document in _documents.Values)
                document?.Close();
            _documents.Clear();
        }
    }
}
