using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Linq.Expressions;
using SelroLia.PdmFramework.Structure;
using SelroLia.PdmFramework;
namespace SelroLia.PdmFramework.Nomenclature
{
    [XmlType("TreeNodeData")]
    public sealed class NomenclatureObjectData : ICloneable
    {
        /// <summary>
        /// Объект номенклатуры
        /// </summary>
        [XmlIgnore]
        public INomenclatureItem Item { get; set; }
        /// <summary>
        /// Флаги указывающие какие пользовательские изменения были сделаны в колонках таблицы
        /// Объявлен здесь, сделан обязательным для сериализации, что бы не добавлялся в файлы
        /// </summary>   
        [Flags]
        public enum UserChangesEnum { No = 0, Name = 1, Denotation = 2, Mass = 4, Type = 8 }
        /// <summary>
        /// Наименование объекта номенклатуры.
        /// </summary>
        [XmlAttribute]
        public String Name { get; set; }
        /// <summary>
        /// Обозначение объекта номенклатуры.
        /// </summary>
        [XmlAttribute]
        public String Denotation { get; set; }

        /// <summary>
        /// Код обозначения объекта номенклатуры.
        /// </summary>
        [Obsolete( "Will be removed in next version. Use List<PDMParameterValue> Parameters" )]
        public String Code { get; set; }
        /// <summary>
        /// Буквенный код документации объекта номенклатуры.
        /// </summary>
        [Obsolete( "Will be removed in next version. Use List<PDMParameterValue> Parameters" )]
        public String Letter { get; set; }
        /// <summary>
        /// Масса объекта номенклатуры.
        /// </summary>
        [Obsolete( "Will be removed in next version. Use List<PDMParameterValue> Parameters" )]
        public Double Mass { get; set; }
        /// <summary>
        /// Формат объекта номенклатуры.
        /// </summary>
        [Obsolete( "Will be removed in next version. Use List<PDMParameterValue> Parameters" )]
        public String Format { get; set; }
        /// <summary>
        /// Раздел, в который входит объект номенклатуры.
        /// </summary>
        [XmlAttribute]
        public String BomSection { get; set; }
        [Obsolete( "Will be removed in next version. To work with Type use IPDMType interface." )]
        public TypeEnum Type { get; set; }
        /// <summary>
        /// PDM тип, класификатор, обекта в дереве номенклатуры.
        /// </summary>
        [XmlIgnore]
        public IPDMType PDMType { get; set; }
        /// <summary>
        /// Путь к исходному файлу САПР, полученный от интерфейса детали IParentPart.FilePath.
        /// </summary>
        [XmlIgnore]
        public String FilePath { get; set; }

        /// <summary>
        /// Параметры объекта номенклатуры.
        /// </summary>
        [XmlArray( "Parameters" )]
        [XmlArrayItem( "PDMParameter" )]
        public List<PDMParameterValue> Parameters { get; set; }


        /// <summary>
        /// Параметры объекта номенклатуры заданные через ассоциации
        /// </summary>
        [XmlArray( "AssociationParameters" )]
        [XmlArrayItem( "PDMAssociationParameter" )]
        public List<PDMAssociationParameterValue> AssociationParameters { get; set; }

        /// <summary>
        /// Контекст салмого документа САПР.                
        /// </summary>                        
        [XmlIgnore]
        public Byte[] CadDocumentContext { get; set; }
        /// <summary>
        /// Дополнительные файлы, загруженные в хранилище.        
        /// </summary>
        [XmlIgnore]
        public List<KeyValuePair<String, Byte[]>> AdditionalFiles { get; set; }
        /// <summary>
        /// Возвращает или задает информацию о пользовательских изменениях выделенных объектов.
        /// </summary>
        [XmlAttribute]
        [DefaultValue( UserChangesEnum.No )]
        public UserChangesEnum UserChanges { get; set; }
        [XmlAttribute]
        public Boolean AttachAssemblyFile { get; set; }
        /// <summary>
        /// Документ с выпущенной разработанной конструкторской документацией.
        /// </summary>
        [XmlIgnore]
        public IReferenceItem DocumentItem { get; set; }

        public NomenclatureObjectData()
        {
            Name = "";
            Denotation = "";
            FilePath = "";
            BomSection = "";
            AdditionalFiles = new List<KeyValuePair<String, Byte[]>>();
            Parameters = new List<PDMParameterValue>();
            AttachAssemblyFile = true;
            AssociationParameters = new List<PDMAssociationParameterValue>();
        }
        public Object Clone()
        {
            NomenclatureObjectData newData = new NomenclatureObjectData();
            newData.FilePath = FilePath;
            newData.Name = Name;
            newData.Denotation = Denotation;
            newData.BomSection = BomSection;
            newData.PDMType = PDMType;
            newData.UserChanges = UserChanges;
            newData.AttachAssemblyFile = AttachAssemblyFile;
            newData.CadDocumentContext = CadDocumentContext;
            newData.AdditionalFiles = AdditionalFiles;
            newData.Item = Item;

            Parameters.ForEach(delegate (PDMParameterValue param)
            {
                newData.Parameters.Add(param);
            });

            AssociationParameters.ForEach(delegate(PDMAssociationParameterValue p)
            {
                newData.AssociationParameters.Add(p);
            });

            return newData;
        }
        public enum TypeEnum
        {
            Unknown = 0,
            Standart = 1,
            Detail = 2,
            Assembly = 3,
            Drawing = 4,
            Material = 5,
            ElectronicComponent = 6,
            BillOfMaterials = 7,
            MaterialObject = 8,
            OtherProduct = 9
        }
    }

    /// <summary>
    /// Представляет ключ структуры документа.
    /// </summary>
    [XmlType("AssemblyTreeKey")]
    public sealed class AssemblyKey : ICloneable, IComparable
    {
        /// <summary>
        /// Имя структуры документа.
        /// </summary>
        [XmlAttribute]
        public String Name { get; set; }

        /// <summary>
        /// Обозначение структуры документа.
        /// </summary>
        [XmlAttribute]
        public String Denotation { get; set; }

        /// <summary>
        /// Вариант структуры документа.
        /// </summary>
        [XmlAttribute]
        public String Variant { get; set; }

        /// <summary>
        /// Инциализирует новый экземпляр класса AssemblyKey.
        /// </summary>
        public AssemblyKey()
        {
            Name = String.Empty;
            Denotation = String.Empty;
            Variant = String.Empty;
        }

        /// <summary>
        /// Инциализирует новый экземпляр класса AssemblyKey с указанными параметрами.
        /// </summary>
        /// <param name="name"> Имя структуры документа. </param> 
        /// <param name="denotation"> Обозначение структуры документа. </param> 
        /// <param name="variant"> Вариант структуры документа. </param>
        public AssemblyKey(String name, String denotation, String variant)
        {
            Name = name;
            Denotation = denotation;
            Variant = variant;
        }

        /// <summary>
        /// Создает новый объект AssemblyKey, который является копией текущего экземпляра.
        /// </summary> 
        /// <returns> 
        /// Новый объект AssemblyKey, являющийся копией этого экземпляра. 
        /// </returns> 
        public Object Clone()
        {
            return new AssemblyKey( Name, Denotation, Variant );
        }

        /// <summary>
        /// Сравнивает текущий экземпляр с указанным объектом и возвращает целое число, указывающее, 
        /// является ли текущий экземпляр предшествующим, следующим или находится в той же позиции 
        /// сортировки, что и указанный в списке.
        /// </summary> 
        /// <param name="obj"> 
        /// Объект, сравниваемый с текущим экземпляром.
        /// </param> 
        /// <returns> 
        /// Знаковое целое число, указывающее относительный порядок сравниваемых объектов.
        /// </returns> 
        public Int32 CompareTo(Object obj)
        {
            AssemblyKey assemblyKey = obj as AssemblyKey;
            if (assemblyKey == null)
            {
                return -1;
            }

            Int32 result = Name.CompareTo( assemblyKey.Name );
            if (result != 0)
            {
                return result;
            }

            result = Denotation.CompareTo( assemblyKey.Denotation );
            if (result != 0)
            {
                return result;
            }

            result = Variant.CompareTo( assemblyKey.Variant );
            return result;
        }
    }

    /// <summary>
    /// Словарь, содержащий структуру документа.
    /// </summary>
    public sealed class AssemblyDictionary : ICloneable
    {
        /// <summary> 
        /// Возвращает словарь узлов <see cref="NomenclatureTreeNode"/> по ключам <see cref="AssemblyKey"/>. 
        /// </summary>
        public SortedList<AssemblyKey, NomenclatureTreeNode> Dictionary { get; private set; }

        /// <summary>
        /// Инциализирует новый экземпляр класса AssemblyDictionary.
        /// </summary>
        public AssemblyDictionary()
        {
            Dictionary = new SortedList<AssemblyKey, NomenclatureTreeNode>();
        }

        /// <summary>
        /// Читает дерево структуры документа из указанного <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">Входной поток, из которого необходимо считать данные.</param>
        public void Read(Stream stream)
        {
#if !PDM_WEB_SERVICE
            XmlReader reader = XmlSerializerManager.CreateReader(stream);
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "AssembliesList")
            {
                return;
            }

            reader.ReadStartElement( "AssembliesList" );
            Read( reader );
#endif
        }

        /// <summary>
        /// Записывает дерево структуры документа в указанный <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">Выходной поток, в который необходимо записать данные.</param>
        public void Write(Stream stream)
        {
#if !PDM_WEB_SERVICE
            XmlWriter writer = XmlSerializerManager.CreateWriter(stream);
            writer.WriteStartElement("AssembliesList");
            Write(writer);
            writer.WriteEndElement();
            writer.Close();
#endif
        }

        /// <summary> 
        /// Читает древовидную структуру из указанного объекта <see cref="XmlReader"/>. 
        /// </summary> 
        /// <param name="reader"> 
        /// <see cref="XmlReader"/>, из которого необходимо считать данные.
        /// </param> 
        internal void Read(XmlReader reader)
        {
#if !PDM_WEB_SERVICE
            reader.ReadStartElement("AssemblyDictionary");

            if (reader.Name == "Dicitionary")
            {
                reader.ReadStartElement();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    AssemblyKey key = XmlSerializerManager.Deserialize(reader, typeof(AssemblyKey)) as AssemblyKey;
                    NomenclatureTreeNode tree = new NomenclatureTreeNode(null);
                    tree.Read(reader);
                    if (key != null)
                    {
                        Dictionary[key] = tree;
                    }
                }

                reader.ReadEndElement();
            }

            reader.ReadEndElement();
#endif
        }

        /// <summary> 
        /// Записывает древовидную структуру в указанный объект <see cref="XmlWriter"/>. 
        /// </summary> 
        /// <param name="writer"> 
        /// <see cref="XmlWriter"/>, в который необходимо записать данные.
        /// </param> 
        internal void Write(XmlWriter writer)
        {
#if !PDM_WEB_SERVICE
            writer.WriteStartElement("AssemblyDictionary");

            if (Dictionary.Count > 0)
            {
                writer.WriteStartElement("Dicitionary");
                foreach (var pair in Dictionary)
                {
                    XmlSerializerManager.Serialize(writer, pair.Key, typeof(AssemblyKey));
                    pair.Value.Write(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
#endif
        }

        /// <summary>
        /// Создает новый объект AssemblyDictionary, который является копией текущего экземпляра.
        /// </summary> 
        /// <returns> 
        /// Новый объект AssemblyDictionary, являющийся копией этого экземпляра. 
        /// </returns> 
        public Object Clone()
        {
            return new AssemblyDictionary { Dictionary = new SortedList<AssemblyKey, NomenclatureTreeNode>( Dictionary ) };
        }
    }


    public sealed class NomenclatureTreeNode : ICloneable
    {
        // Guid узла, должен быть присвоен при создании и ни в коем случае не меняться более!
        public Guid Guid { get; set; } = Guid.Empty;
        private ICADObjectIdentifier _CADIdentifier;
        private NomenclatureTreeNode _parent;
        private readonly List<NomenclatureTreeNode> _children;
        private readonly List<ICADObjectIdentifier> _allLinkedIdentifiers;

        public enum NodeMarker
        {
            Unmarked,
            Created,    // создана пользователем в при создании стуктуры
            Hidden      // скрыта процессом создания стуктуры DocsFlow интеграции           
        }

        /// <summary>
        /// Создает новый узел дерева конструкторской номенклатуры.
        /// </summary>
        /// <param name="id"> Идентификатор узла. </param> 
        public NomenclatureTreeNode(ICADObjectIdentifier id)
        {
            _children = new List<NomenclatureTreeNode>();
            _allLinkedIdentifiers = new List<ICADObjectIdentifier>();
            Identifier = id;
        }
        /// <summary>
        /// Читает древовидную структуру из указанного <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">Входной поток, из которого необходимо считать данные.</param>
        public void Read(Stream stream)
        {
#if !PDM_WEB_SERVICE
            XmlReader reader = XmlSerializerManager.CreateReader(stream);
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "PDMFramework")
            {
                return;
            }

            reader.ReadStartElement("PDMFramework");
            Read(reader);
#endif
        }

        /// <summary>
        /// Записывает древовидную структуру в указанный <see cref="Stream"/>.
        /// </summary>
        /// <param name="stream">Выходной поток, в который необходимо записать данные.</param> 
        public void Write(Stream stream)
        {
#if !PDM_WEB_SERVICE
            XmlWriter writer = XmlSerializerManager.CreateWriter(stream);
            writer.WriteStartElement("PDMFramework");
            Write(writer);
            writer.WriteEndElement();
            writer.Close();
#endif
        }

        /// <summary>
        /// Читает узел дерева конструкторской номенклатуры из указанного <see cref="XmlReader"/> 
        /// и до тех пор, пока не доберется до всех его дочерних элементов.
        /// </summary>
        /// <param name="reader"><see cref="XmlReader"/>, из которого необходимо считать данные.</param>
        internal void Read(XmlReader reader)
        {
#if !PDM_WEB_SERVICE
            double param = 1.0;
            Amount = double.TryParse(reader.GetAttribute("Amount"), out param) ? param : 1.0;

            var attr = reader.GetAttribute("Marker");
            Marker = (attr != null && attr != String.Empty) ? (NomenclatureTreeNode.NodeMarker)Enum.Parse(Marker.GetType(), reader.GetAttribute("Marker")) : 0;

            reader.ReadStartElement("TreeNode");

            if (reader.Name == "NodeIdentifier")
            {
                String type = reader.GetAttribute("IdentifierType");
                reader.ReadStartElement();

                if (!String.IsNullOrEmpty(type))
                {
                    Type identifierType = Type.GetType(type, false);
                    if (identifierType != null && typeof(ICADObjectIdentifier).IsAssignableFrom(identifierType))
                    {
                        Identifier = XmlSerializerManager.Deserialize(reader, identifierType) as ICADObjectIdentifier;
                    }

                    reader.ReadEndElement();
                }
            }

            Data = XmlSerializerManager.Deserialize(reader, typeof(NomenclatureObjectData)) as NomenclatureObjectData;

            if (reader.Name == "PDMType")
            {
                string type = reader.GetAttribute("PDMTypesName");
                reader.ReadStartElement();

                if (!String.IsNullOrEmpty(type))
                {
                    Data.PDMType = XmlSerializerManager.Deserialize(reader, typeof(DocsTypeBase)) as IPDMType;
                    reader.ReadEndElement();
                }
            }

            if (reader.Name == "Children")
            {
                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    NomenclatureTreeNode child = new NomenclatureTreeNode(null);
                    child.Read(reader);
                    if (child.Identifier != null || child.Marker == NomenclatureTreeNode.NodeMarker.Created)
                    { // Чтобы убрать несоответствующие узлы
                        child.Parent = this;
                    }
                }
                reader.ReadEndElement();
            }

            if (reader.Name == "Identifiers")
            {
                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    String type = reader.GetAttribute("IdentifierType");
                    reader.ReadStartElement();
                    if (!String.IsNullOrEmpty(type))
                    {
                        Type identifierType = Type.GetType(type, false);
                        if (identifierType != null && typeof(ICADObjectIdentifier).IsAssignableFrom(identifierType))
                        {
                            ICADObjectIdentifier allLinkedIdentifiers = XmlSerializerManager.Deserialize(reader, identifierType) as ICADObjectIdentifier;
                            if (_allLinkedIdentifiers.FirstOrDefault(i => i.Equals(allLinkedIdentifiers)) == null)
                            {
                                _allLinkedIdentifiers.Add(allLinkedIdentifiers);
                            }
                        }
                    }
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
            }

            reader.ReadEndElement();
#endif
        }

        /// <summary>
        /// Создает дерева документа  в указанном  <see cref="XmlWriter"/>. 
        /// </summary>
        /// <param name="writer">  <see cref="XmlWriter"/>, в который необходимо записать данные. </param> 
        internal void Write(XmlWriter writer)
        {
#if !PDM_WEB_SERVICE
            writer.WriteStartElement("TreeNode");
            writer.WriteAttributeString("Amount", Amount.ToString());

            writer.WriteAttributeString("Marker", Marker.ToString());

            writer.WriteStartElement("NodeIdentifier");
            if (Identifier != null)
            {
                Type identifierType = Identifier.GetType();
                writer.WriteAttributeString("IdentifierType", identifierType.AssemblyQualifiedName);
                XmlSerializerManager.Serialize(writer, Identifier, identifierType);
            }
            writer.WriteEndElement();

            XmlSerializerManager.Serialize(writer, Data, typeof(NomenclatureObjectData));

            writer.WriteStartElement( "PDMType" );
            if ( Data.PDMType != null )
            {
                Type pdmType = typeof(DocsTypeBase);
                writer.WriteAttributeString( "PDMTypesName", pdmType.AssemblyQualifiedName );
                XmlSerializerManager.Serialize( writer, ((DocsTypeBase)Data.PDMType).GetNewInstance(), pdmType );
            }
            writer.WriteEndElement();

            if (Children.Count > 0)
            {
                writer.WriteStartElement("Children");
                foreach (NomenclatureTreeNode child in Children)
                {
                    child.Write(writer);
                }
                writer.WriteEndElement();
            }

            if (_allLinkedIdentifiers.Count > 0)
            {
                writer.WriteStartElement("Identifiers");
                foreach (ICADObjectIdentifier allLinkedIdentifiers in _allLinkedIdentifiers)
                {
                    writer.WriteStartElement("NodeIdentifier");
                    Type identifierType = allLinkedIdentifiers.GetType();
                    writer.WriteAttributeString("IdentifierType", identifierType.AssemblyQualifiedName);
                    XmlSerializerManager.Serialize(writer, allLinkedIdentifiers, identifierType);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
#endif
        }

        /// <summary>
        /// Возвращает или задает родительский узел дерева.
        /// </summary>
        public NomenclatureTreeNode Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (!CheckParentForRecursion(value))
                {
                    return;
                }

                if (_parent == value)
                {
                    return;
                }

                if (_parent != null)
                {
                    _parent.RemoveChild( this );
                }

                _parent = value;

                if (_parent != null)
                {
                    _parent.AddChild( this );
                }
            }
        }

        /// <summary>
        /// Проверяет необходимость смены родительского узла.
        /// </summary>
        /// <param name="parentCandidate">Кандидат в родители.</param>
        /// <returns>True, если необходимо сменить родительский узел, иначе - false.</returns>
        private Boolean CheckParentForRecursion(NomenclatureTreeNode parentCandidate)
        {
            if (parentCandidate == null)
            {
                return true;
            }
            if (this == parentCandidate)
            {
                return false;
            }

            return !FindParentRecursive( parentCandidate, this );
        }

        private static Boolean FindParentRecursive(NomenclatureTreeNode curNode, NomenclatureTreeNode searchingNode)
        {
            NomenclatureTreeNode parent = curNode.Parent;

            if (parent != null)
            {
                if (parent == searchingNode)
                {
                    return true;
                }

                return FindParentRecursive( parent, searchingNode );
            }

            return false;
        }
        /// <summary>
        /// Добавляет дочерний <see cref="NomenclatureTreeNode"/> в список дочерних узлов объекта <see cref="NomenclatureTreeNode"/>.
        /// </summary>
        /// <param name="child">Элемент <see cref="NomenclatureTreeNode"/>, который необходимо добавить в список дочерних узлов.</param>
        public void AddChild(NomenclatureTreeNode child)
        {
            _children.Add( child );
        }

        /// <summary>
        /// Удаляет дочерний <see cref="NomenclatureTreeNode"/> из списка дочерних узлов объекта <see cref="NomenclatureTreeNode" />.
        /// </summary>
        /// <param name="child">Элемент <see cref="NomenclatureTreeNode"/>, который необходимо удалить из списка дочерних узлов.</param>
        public void RemoveChild(NomenclatureTreeNode child)
        {
            _children.Remove( child );
        }

        /// <summary>
        /// Осуществляет поиск среди списка дочерних узлов объекта с указанным идентификатором.
        /// </summary>
        /// <param name="id"> Идентификатор, который необходимо найти. </param> 
        /// <returns> Найденный идентификатор или <c>null</c>, если такого идентификатора не содержится в списке.  </returns>
        public NomenclatureTreeNode FindChild(ICADObjectIdentifier id)
        {
            if (id == null)
            {
                return null;
            }

            if (_allLinkedIdentifiers.FirstOrDefault( i => i != null && i.Equals( id ) ) != null)
            {
                return this;
            }


            foreach (NomenclatureTreeNode child in _children)
            {
                NomenclatureTreeNode item = child.FindChild( id );
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Возвращает список дочерних узлов найденных в текущем объекте.
        /// </summary>
        public ReadOnlyCollection<NomenclatureTreeNode> Children { get { return _children.AsReadOnly(); } }

        public NodeState State { get; set; }
        public NodeMarker Marker { get; set; }

        /// <summary>
        /// Возвращает или задает идентификатор <see cref="ICADObjectIdentifier"/>, который содержит элемент.
        /// </summary>
        public ICADObjectIdentifier Identifier
        {
            get
            {
                return _CADIdentifier;
            }
            internal set
            {
                _CADIdentifier = value;
                if (value != null && _allLinkedIdentifiers.FirstOrDefault( i => i.Equals( value ) ) == null)
                {
                    _allLinkedIdentifiers.Add( value );
                }
            }
        }

        /// <summary>
        /// Возвращает все идентификаторы <see cref="ICADObjectIdentifier"/>, привязанные к данному элементу.
        /// </summary>
        public ReadOnlyCollection<ICADObjectIdentifier> AllLinkedIdentifiers { get { return _allLinkedIdentifiers.AsReadOnly(); } }

        /// <summary>
        /// Добавляет дополнительный идентификатор <see cref="ICADObjectIdentifier"/> к данному элементу.
        /// </summary>
        /// <param name="identifier">Идентификатор, который необходимо добавить.</param>
        public void AddAdditionalIdentifier(ICADObjectIdentifier identifier)
        {
            _allLinkedIdentifiers.Add( identifier );
        }

        /// <summary>
        /// Удаляет дополнительный идентификатор <see cref="ICADObjectIdentifier"/> к данному элементу.
        /// </summary>
        /// <param name="identifier">Идентификатор, который необходимо удалить.</param>
        public void RemoveAdditionalIdentifier(ICADObjectIdentifier identifier)
        {
            if (_allLinkedIdentifiers.Count > 1) // должен существовать хотя бы 1 идентификатор!!
            {
                _allLinkedIdentifiers.Remove( identifier );
            }
        }

        /// <summary>
        /// Возвращает или задает количество объектов.
        /// </summary>
        public Double Amount { get; set; }

        public NomenclatureObjectData Data { get; set; }

        public override String ToString()
        {
            return Data.Name + " - " + Data.Denotation;
        }

        public Object Clone()
        {
            return new NomenclatureTreeNode(Identifier) { Data = (NomenclatureObjectData)Data.Clone(), Amount = Amount, State = State, Marker = Marker };
        }

        public enum NodeState
        {
            Added,     // элемент добавлен            
            Deleted,   // элемент удален
            Changed,   // изменен тип элемента
            Updated    // изменен
        }
    }



    public static class NomenclatureDataTreeExtension
    {
        public static void SetCadId(this NomenclatureTreeNode treeNode, ICADObjectIdentifier id)
        {
            treeNode.Identifier = id;
        }
    }

}
