/*
 * Binds the documents reference to its class tree and to typed objects. DocumentReference is built
 * either from a server connection with SystemParameterGroups.Documents or, through its Factory,
 * from a given parameter group, and the Factory also builds the matching DocumentTypes tree. When
 * an object is created for a class, whether that class inherits the ProductDocument root decides
 * between ProductDocumentObject and EngineeringDocumentObject. EngineeringDocumentObject reads and
 * writes its parameters and file links through Guid keys held in two static key classes.
 * DocumentType answers kind questions by checking inheritance from the root keys in
 * DocumentTypes.Keys.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ReferenceStrings = SelroLia.DOCs.Resources.Strings.Texts;
using PropertyDescription = SelroLia.DOCs.Resources.Strings.Texts;
using SelroLia.DOCs.Model.Internal;

namespace SelroLia.DOCs.Model.References.Documents
{
    /// <summary>
    /// Представляет справочник изделий, сборок, деталей, проектных и конструкторских документов.
    /// </summary>
    [PdmResource("Reference_DocumentReferenceText", typeof(ReferenceStrings))]
    public class DocumentReference : SpecialReference<DocumentReferenceObject>
    {
        /// <summary>
        /// Pairs DocumentReference with DocumentTypes as the reference and class-tree types of
        /// SpecialReferenceFactory; the internal constructor means only this assembly can create
        /// the factory.
        /// </summary>
        public class Factory : SpecialReferenceFactory<DocumentReference, DocumentTypes>
        {
            internal Factory()
            {
            }

            /// <summary>
            /// Goes through the private constructor, so outside this type a reference bound to an
            /// arbitrary parameter group can only be obtained through this factory.
            /// </summary>
            public override DocumentReference CreateReference(ParameterGroup masterGroup)
            {
                return new DocumentReference(masterGroup);
            }

            /// <summary>
            /// Builds a DocumentTypes tree over the given master group; it is passed the same kind
            /// of group as CreateReference, so reference and tree can describe one set of classes.
            /// </summary>
            public override DocumentTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new DocumentTypes(masterGroup);
            }
        }

        /// <summary>
        /// Used when the reference is opened from a connection; it is always bound to the fixed
        /// documents group SystemParameterGroups.Documents.
        /// </summary>
        internal DocumentReference(ServerConnection connection)
            : base(connection, SystemParameterGroups.Documents)
        {
        }

        private DocumentReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Hides the base Classes with a typed view; the cast throws InvalidCastException if the
        /// base tree is not a DocumentTypes.
        /// </summary>
        public new DocumentTypes Classes => (DocumentTypes)base.Classes;

        /// <summary>
        /// Chooses the object type for a new object of the given class; a class that is not a
        /// DocumentType yields null instead of an object.
        /// </summary>
        protected override DocumentReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (classObject is not DocumentType documentType)
                return null;

            // IsProductDocument checks inheritance, so any class under the ProductDocument root
            // gets a ProductDocumentObject; every other document class gets an
            // EngineeringDocumentObject.
            return documentType.IsProductDocument ? new ProductDocumentObject(this) : new EngineeringDocumentObject(this);
        }
    }

    /// <summary>
    /// Common base for objects of this reference; the internal constructor keeps creation inside
    /// the assembly, where CreateReferenceObjectForClass picks the concrete subclass.
    /// </summary>
    [PdmResource("Reference_DocumentObjectReferenceText", typeof(ReferenceStrings))]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class DocumentReferenceObject : SpecialReferenceObject<DocumentReference>
    {
        internal DocumentReferenceObject(DocumentReference reference) : base(reference)
        {
        }
    }

    /// <summary>
    /// Guid keys of engineering-document data: Name is read through the object indexer and File
    /// through Links.ToMany.
    /// </summary>
    public static class EngineeringDocumentFields
    {
        public static readonly Guid Name = new Guid("7e115f38-f446-40ce-8301-9b211e6ce5fd");
        public static readonly Guid File = new Guid("9eda1479-c00d-4d28-bd8e-0d592c873303");
        public static readonly Guid Report = new Guid("1a577e11-7461-4c5b-9ba6-a23ed5351731");
    }

    /// <summary>
    /// Guid keys of specification parameters that EngineeringDocumentObject properties read and
    /// write through its indexer.
    /// </summary>
    public static class SpecificationFields
    {
        public static readonly Guid Denotation = new Guid("b8992281-a2c3-42dc-81ac-884f252bd062");
        public static readonly Guid Code = new Guid("24994c9c-743a-4705-ac50-9926759ff271");
        public static readonly Guid Letter = new Guid("04f4ff77-2759-4d64-b04a-11e36a48eaea");
        public static readonly Guid Mass = new Guid("bccb1d82-8916-4eed-b392-04fcdaf944a1");
        public static readonly Guid VariantName = new Guid("4a16dd8c-1f02-4459-bf98-e40369e9dd22");
    }

    /// <summary>
    /// Представляет объект ссылки в справочнике изделий, сборок, деталей, проектных и конструкторских документов.
    /// </summary>
    [PdmResource("Reference_EngineeringDocumentObjectText", typeof(ReferenceStrings))]
    [EditorBrowsable(EditorBrowsableState.Always)]
    public class EngineeringDocumentObject : DocumentReferenceObject
    {
        internal EngineeringDocumentObject(DocumentReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Name uses the EngineeringDocumentFields key, while Denotation, Code, Letter and Mass
        /// below use SpecificationFields keys.
        /// </summary>
        [PdmResource("Reference_EngineeringDocumentObject_PropertyNameText", typeof(PropertyDescription))]
        public String Name
        {
            get
            {
                // Returns the parameter value as text via ToString(); the setter stores the given
                // string directly into Value.
                return this[EngineeringDocumentFields.Name].ToString();
            }
            set
            {
                this[EngineeringDocumentFields.Name].Value = value;
            }
        }

        /// <summary>
        /// Обозначение документа.
        /// </summary>
        [PdmResource("Reference_EngineeringDocumentObject_PropertyDenotationText", typeof(PropertyDescription))]
        public String Denotation
        {
            get
            {
                return this[SpecificationFields.Denotation].ToString();
            }
            set
            {
                this[SpecificationFields.Denotation].Value = value;
            }
        }

        /// <summary>
        /// Код продукции.
        /// </summary>
        [PdmResource("Reference_EngineeringDocumentObject_PropertyCodeText", typeof(PropertyDescription))]
        public String Code
        {
            get
            {
                return this[SpecificationFields.Code].ToString();
            }
            set
            {
                this[SpecificationFields.Code].Value = value;
            }
        }

        /// <summary>
        /// Литера для основной надписи.
        /// </summary>
        [PdmResource("Reference_EngineeringDocumentObject_PropertyLetterText", typeof(PropertyDescription))]
        public String Letter
        {
            get
            {
                return this[SpecificationFields.Letter].ToString();
            }
            set
            {
                this[SpecificationFields.Letter].Value = value;
            }
        }

        /// <summary>
        /// Масса.
        /// </summary>
        [PdmResource("Reference_EngineeringDocumentObject_PropertyMassText", typeof(PropertyDescription))]
        public Double Mass
        {
            get
            {
                // GetDouble converts the stored value to a double instead of formatting it as text
                // like the string properties.
                return this[SpecificationFields.Mass].GetDouble();
            }
            set
            {
                this[SpecificationFields.Mass].Value = value;
            }
        }

        /// <summary>
        /// Adds the file to the to-many link keyed by EngineeringDocumentFields.File; the cast
        /// throws InvalidCastException if that link is not a OneToManyLink.
        /// </summary>
        public void AddFile(FileObject file)
        {
            ((OneToManyLink)this.Links.ToMany[EngineeringDocumentFields.File]).AddLinkedObject(file);
        }

        public System.Collections.Generic.List<FileObject> GetFiles()
        {
            // OfType keeps only linked items that are FileObject, and ToList copies them into a
            // new list, so changing the returned list does not change the link.
            return ((OneToManyLink)this.Links.ToMany[EngineeringDocumentFields.File]).OfType<FileObject>().ToList();
        }

        /// <summary>
        /// Stores byte content for the given file on the to-many link keyed by
        /// FileObject.RelationKeys.Document.
        /// </summary>
        public void SaveFileContext(Byte[] context, FileObject file)
        {
            // All objects of that link are cleared first, so earlier linked objects are dropped
            // before SetContext is applied for this file.
            this.Links.ToMany[FileObject.RelationKeys.Document].Objects.Clear();
            ((OneToManyLink)this.Links.ToMany[FileObject.RelationKeys.Document]).SetContext(file, context);
        }
    }

    /// <summary>
    /// Class node of the documents tree; DocumentTypes.CreateClassObject creates every class of
    /// that tree as this type.
    /// </summary>
    public class DocumentType : ClassObject
    {
        internal DocumentType(DocumentTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Typed view of the owning tree; the cast throws InvalidCastException if the base tree is
        /// not a DocumentTypes.
        /// </summary>
        public new DocumentTypes Classes
        {
            get
            {
                return (DocumentTypes)base.Classes;
            }
        }

        /// <summary>
        /// Each Is… property below asks IsInherit about one root key from DocumentTypes.Keys, so it
        /// also holds for classes derived from that root, not just for the root class.
        /// </summary>
        public Boolean IsEngineeringDesignDocument
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.EngineeringDesignDocument);
            }
        }

        public Boolean IsProductDocument
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.ProductDocument);
            }
        }

        public Boolean IsDetail
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.Detail);
            }
        }

        public Boolean IsAssembly
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.Assembly);
            }
        }

        public Boolean IsDrawing
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.Drawing);
            }
        }

        public Boolean IsAssemblyDrawing
        {
            get
            {
                return this.IsInherit(DocumentTypes.Keys.AssemblyDrawing);
            }
        }
    }

    /// <summary>
    /// Представляет класс справочника изделий, сборок, деталей, проектных и конструкторских документов
    /// </summary>
    [PdmResource("Reference_DocumentTypesText", typeof(ReferenceStrings))]
    public class DocumentTypes : SpecialClassTree<DocumentType>
    {
        /// <summary>
        /// Представляет ключи корневых классов справочника изделий, сборок, деталей, проектных и конструкторских документов.
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// Представляет информацию о ключе в корне справочника корневого класса No 1 "Проектные и конструкторские документы".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_EngineeringDesignDocumentText", typeof(ReferenceStrings))]
            public static readonly Guid EngineeringDesignDocument = new Guid(0x89e45926, 0x0f0f, 0x4c36, 0xb6, 0x49, 0x37, 0x84, 0xd2, 0x74, 0xe3, 0x48);

            /// <summary>
            /// Представляет информацию о ключе в корне справочника корневого класса No 2 "Изделия и сборки".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_ProductDocumentText", typeof(ReferenceStrings))]
            public static readonly Guid ProductDocument = new Guid(0xf89e9648, 0xc8a0, 0x43f8, 0x82, 0xbb, 0x01, 0x5c, 0xfe, 0x14, 0x86, 0xa4);

            /// <summary>
            /// Представляет информацию о ключе в корне справочника корневого класса No 3 "Детали".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_DetailText", typeof(ReferenceStrings))]
            public static readonly Guid Detail = new Guid(0x7c41c277, 0x41f1, 0x44d9, 0xbf, 0x0e, 0x05, 0x6d, 0x93, 0x0c, 0xbb, 0x14);

            /// <summary>
            /// Представляет информацию о ключе в корне справочника корневого класса No 7 "Сборки".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_AssemblyText", typeof(ReferenceStrings))]
            public static readonly Guid Assembly = new Guid(0xdd2cb8e8, 0x48fa, 0x4241, 0x8c, 0xab, 0xaa, 0xc3, 0xd8, 0x30, 0x34, 0xa7);

            /// <summary>
            /// Представляет информацию о ключе в корне справочника корневого класса No 10 "Изделия".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_ProductText", typeof(ReferenceStrings))]
            public static readonly Guid Product = new Guid(0x11d2fb6f, 0xbaa7, 0x401c, 0xbb, 0xd9, 0x7f, 0x32, 0x22, 0xf5, 0xc5, 0xe8);

            /// <summary>
            /// Представляет информацию о ключе у корневого класса No 4 "Чертежи".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_DrawingText", typeof(ReferenceStrings))]
            public static readonly Guid Drawing = new Guid(0xd4caa669, 0xe807, 0x42cb, 0x86, 0x79, 0x09, 0xf9, 0x33, 0xd8, 0x68, 0x3e);

            /// <summary>
            /// Представляет информацию о ключе у корневого класса No 8 "Сборочные чертежи".
            /// </summary>
            [PdmResource("Reference_DocumentTypes_AssemblyDrawingText", typeof(ReferenceStrings))]
            public static readonly Guid AssemblyDrawing = new Guid(0xd6324424, 0xa39e, 0x4112, 0xa2, 0x07, 0x7e, 0x96, 0xa1, 0x97, 0x18, 0x52);
        }

        internal DocumentTypes(ParameterGroup group)
            : base(group)
        {
        }

        #region CreateClassObject
        /// <summary>
        /// Ignores classGuid and builds a DocumentType for every class, which lets
        /// CreateReferenceObjectForClass match any class of this tree as a DocumentType.
        /// </summary>
        protected override DocumentType CreateClassObject(Guid classGuid)
        {
            return new DocumentType(this);
        }
        #endregion

        /// <summary>
        /// Each property below resolves the root class for the matching key in Keys by calling Find
        /// on this tree.
        /// </summary>
        [PdmResource("Reference_DocumentTypes_EngineeringDesignDocumentText", typeof(ReferenceStrings))]
        public DocumentType EngineeringDesignDocument
        {
            get
            {
                return this.Find(Keys.EngineeringDesignDocument);
            }
        }

        [PdmResource("Reference_DocumentTypes_ProductDocumentText", typeof(ReferenceStrings))]
        [LocalizeDescription("Reference_DocumentTypes_ProductDocumentDescription", typeof(ReferenceStrings))]
        public DocumentType ProductDocument
        {
            get
            {
                return this.Find(Keys.ProductDocument);
            }
        }

        [PdmResource("Reference_DocumentTypes_DetailText", typeof(ReferenceStrings))]
        public DocumentType Detail
        {
            get
            {
                return this.Find(Keys.Detail);
            }
        }

        [PdmResource("Reference_DocumentTypes_AssemblyText", typeof(ReferenceStrings))]
        public DocumentType Assembly
        {
            get
            {
                return this.Find(Keys.Assembly);
            }
        }

        [PdmResource("Reference_DocumentTypes_ProductText", typeof(ReferenceStrings))]
        public DocumentType Product
        {
            get
            {
                return this.Find(Keys.Product);
            }
        }

        [PdmResource("Reference_DocumentTypes_DrawingText", typeof(ReferenceStrings))]
        public DocumentType Drawing
        {
            get
            {
                return this.Find(Keys.Drawing);
            }
        }

        [PdmResource("Reference_DocumentTypes_AssemblyDrawingText", typeof(ReferenceStrings))]
        public DocumentType AssemblyDrawing
        {
            get
            {
                return this.Find(Keys.AssemblyDrawing);
            }
        }
    }
}
