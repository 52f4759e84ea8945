/*
 * Keeps an ordered list of pairs, each linking a source-object parameter Guid to a ReferencePath
 * on a linked object, and converts that list to and from XML text. Seriliaze wraps the WriteXml
 * output in an AssociatedParametersCollection root element. Deserialize clears the list, moves the
 * reader to that root and hands off to ReadXml, which turns each AssociatedParameterInfo child
 * into an entry. GetLinked resolves the linked side either from a bare parameter Guid, searched
 * for in the linked reference's parameter groups, or from a serialized path. Writing only ever
 * emits the path form, so the Guid form is only read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters
{
    /// <summary>
    /// Информация об связываемом параметре
    /// </summary>
    public class AssociatedParameterInfo
    {
        /// <summary>
        /// Guid параметра целевого объекта
        /// </summary>
        public Guid SourceObjectParameter { get; set; }

        /// <summary>
        /// Путь к параметру связываемого объекта
        /// </summary>
        public ReferencePath LinkedObjectParameter { get; set; }

        /// <summary>
        /// Two infos are equal when their Guids match and their paths are equal by object.Equals,
        /// which also counts two null paths as equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            AssociatedParameterInfo info = obj as AssociatedParameterInfo;
            if( info == null )
                return false;
            return SourceObjectParameter == info.SourceObjectParameter && object.Equals( LinkedObjectParameter, info.LinkedObjectParameter );
        }

        public override int GetHashCode()
        {
            // Combines both field hashes with XOR, so infos that Equals treats as equal give the
            // same hash.
            return SourceObjectParameter.GetHashCode() ^ LinkedObjectParameter.GetHashCode();
        }
    }

    /// <summary>
    /// Коллекция связанных параметров значений
    /// </summary>
    public class AssociatedParametersCollection: IEnumerable<AssociatedParameterInfo>
    {
        public AssociatedParametersCollection()
        {
            mCollection = new List<AssociatedParameterInfo>();
        }

        public AssociatedParametersCollection( IEnumerable<AssociatedParameterInfo> collection )
        {
            // Copies the items of the given sequence into a new list, so later changes to that
            // sequence do not reach this collection.
            mCollection = new List<AssociatedParameterInfo>( collection );
        }

        /// <summary>
        /// Добавляет связанный параметр в коллекцию
        /// </summary>
        /// <param name="associatedParameterInfo"></param>
        public void Add( AssociatedParameterInfo associatedParameterInfo )
        {
            // No null or duplicate check is made; items keep insertion order, and WriteXml writes
            // them in that order.
            mCollection.Add( associatedParameterInfo );
        }

        /// <summary>
        /// Очищает коллекцию
        /// </summary>
        public void Clear()
        {
            mCollection.Clear();
        }

        /// <summary>
        /// Сериализует коллекцию информации о параметрах
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером</param>
        /// <returns>Xml документ поля</returns>
        public string Seriliaze( ServerConnection connection )
        {
            // An empty collection gives an empty string rather than an empty root element;
            // Deserialize reads empty or whitespace text back as an empty collection, so the round
            // trip holds.
            if( mCollection == null || mCollection.Count == 0 )
                return String.Empty;

            StringBuilder sb = new StringBuilder();
            using( XmlSerializerManager.WriterContext context = XmlSerializerManager.Write( sb, connection ) )
            {
                var writer = context.Writer;
                writer.WriteStartElement( "AssociatedParametersCollection" );

                WriteXml( writer );

                writer.WriteEndElement();
            }

            // The builder is read only after the writer context has been disposed at the end of
            // the using block.
            return sb.ToString();
        }

        /// <summary>
        /// Десериализация коллекции информации о параметрах
        /// </summary>
        /// <param name="xml">XML разметка поля</param>
        /// <param name="connection">Текущее соединение с сервером</param>
        /// <param name="linkedReference">Ссылка на связываемый справочник</param>
        public void Deserialize( string xml, ServerConnection connection, ReferenceInfo linkedReference )
        {
            // Clearing first means empty input leaves the collection empty instead of keeping
            // earlier entries.
            mCollection.Clear();
            if( string.IsNullOrWhiteSpace( xml ) )
                return;

            using( StringReader sr = new StringReader( xml ) )
            using( XmlSerializerManager.ReaderContext context = XmlSerializerManager.Read( sr, connection ) )
            {
                var reader = context.Reader;

                while( reader.Name != "AssociatedParametersCollection" && reader.Read() );

                // When the root element is present, the loop above has left the reader on it, past
                // any declaration or other nodes before it.
                ReadXml( reader, connection, linkedReference );
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml( XmlReader reader, ServerConnection connection, ReferenceInfo linkedReference )
        {
            // IsEmptyElement has to be read before ReadStartElement moves past the start tag; a
            // self-closing root has no end tag, so the early return also skips ReadEndElement.
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if( isEmptyElement )
                return;

            // If the first child is not an AssociatedParameterInfo element, no entries are read.
            if( reader.IsStartElement( mParameterInfoName ) )
            {
                do
                {
                    var sourceParameterAttribute = reader.GetAttribute( mSourceParameterName );

                    // An entry whose SourceObjectParameter is missing or is not a Guid is skipped,
                    // as is one whose linked parameter cannot be resolved.
                    if( sourceParameterAttribute != null && Guid.TryParse( sourceParameterAttribute, out Guid source ) )
                    {
                        var linkedReferencePath = GetLinked( reader, connection, linkedReference );

                        if( linkedReferencePath != null )
                        {
                            mCollection.Add( new AssociatedParameterInfo()
                            {
                                SourceObjectParameter = source,
                                LinkedObjectParameter = linkedReferencePath
                            } );
                        }
                    }
                }
                while( reader.ReadToNextSibling( mParameterInfoName ) );
            }

            // When ReadToNextSibling finds no further sibling, it leaves the reader on the
            // parent's end tag, which this call consumes.
            reader.ReadEndElement();
        }

        private ReferencePath GetLinked( XmlReader reader, ServerConnection connection, ReferenceInfo linkedReference )
        {
            // The Guid form is checked first, and this branch dereferences linkedReference
            // directly, so it needs a non-null reference.
            var linkedReferenceAttribute = reader.GetAttribute( mLinkedParameterName );
            if( linkedReferenceAttribute != null && Guid.TryParse( linkedReferenceAttribute, out Guid linkedReferenceGuid ) )
            {
                // Collects the parameter groups of every class plus the reference's description
                // and hierarchy group, drops nulls, keeps one group per Guid and takes the first
                // group that holds the parameter.
                ParameterGroup paramGroup = linkedReference.Classes.AllClasses
                   .SelectMany( x => x.ParameterGroups )
                   .Concat( linkedReference.Description )
                   .Concat( linkedReference.Description.HierarchyGroup )
                   .SkipNulls()
                   .Distinct( x => x.Guid )
                   .FirstOrDefault( x => x.Parameters.Contains( linkedReferenceGuid ) );

                // If no group holds the Guid, null is returned at once and the path attribute is
                // not tried.
                if( paramGroup == null )
                    return null;

                ReferencePath referencePath = new ReferencePath( paramGroup );
                referencePath.AddParameter( paramGroup.Parameters.Find( linkedReferenceGuid ) );
                return referencePath;
            }

            var linkedReferencePathAttribute = reader.GetAttribute( mLinkedParameterPathName );
            if( linkedReferencePathAttribute != null )
            {
                // The path is parsed with the server connection first; if that fails, it is parsed
                // again relative to the linked reference's hierarchy group, when there is one.
                if( ReferencePath.TryParse( linkedReferencePathAttribute, connection, out ReferencePath lPath ) )
                    return lPath;

                var linkedReferenceHierarchyGroup = linkedReference?.Description.HierarchyGroup;

                if( linkedReferenceHierarchyGroup != null && ReferencePath.TryParse( linkedReferencePathAttribute, linkedReferenceHierarchyGroup, out ReferencePath rePath ) )
                    return rePath;
            }

            // A null result makes ReadXml drop the entry.
            return null;
        }

        public void WriteXml( XmlWriter writer )
        {
            if( mCollection == null )
                return;

            foreach( var element in mCollection )
            {
                writer.WriteStartElement( mParameterInfoName );

                writer.WriteAttributeString( mSourceParameterName, element.SourceObjectParameter.ToString() );
                // Only the path attribute is written, in Id serialization mode, and never the bare
                // Guid attribute.
                writer.WriteAttributeString( mLinkedParameterPathName, element.LinkedObjectParameter.Serialize( ObjectSerializationMode.Id, true ) );

                writer.WriteEndElement();
            }
        }

        public IEnumerator<AssociatedParameterInfo> GetEnumerator()
        {
            return mCollection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Both constructors set this list, and nothing shown reassigns it.
        /// </summary>
        private List<AssociatedParameterInfo> mCollection;
        /// <summary>
        /// Reading and writing share these element and attribute names, so changing one stops
        /// existing XML from being read back.
        /// </summary>
        private static readonly string mParameterInfoName = "AssociatedParameterInfo";
        private static readonly string mSourceParameterName = "SourceObjectParameter";
        private static readonly string mLinkedParameterName = "LinkedObjectParameter";
        private static readonly string mLinkedParameterPathName = "LinkedObjectParameterPath";
    }
}
