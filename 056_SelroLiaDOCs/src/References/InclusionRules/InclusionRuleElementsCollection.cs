/*
 * Keeps a list of inclusion rule elements for one owner object, and asks that owner through
 * CanContains which rule types are allowed. New rules come from the CreateRule factory, which
 * binds each element to this collection; they join the list only through AddRule, which checks the
 * owner, duplicates and type. Serialize wraps the rules in a "Rules" root and writes them grouped
 * by concrete type in a fixed order. Deserialize clears the list and rebuilds it by mapping
 * element names back to types through CreateRule. Both directions pass the owner's Connection to
 * XmlSerializerManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Реализует коллекцию правил для фильтра графовых подразделений (неупорядоченное, односвязное дерево).
    /// Реализует интерфейс IXmlSerializable для сериализации коллекции объектов.
    /// </summary>
    public class InclusionRuleElementsCollection :
        IEnumerable<InclusionRuleElement>, IXmlSerializable
    {
        /// <summary>
        /// Keeps insertion order, but serialization regroups by type, so the order can change on a
        /// round trip: a list [Position, Task] is written and read back as [Task, Position].
        /// </summary>
        private List<InclusionRuleElement> _collection;

        /// <summary>
        /// The owner is required and fixed for the collection's lifetime, and the list starts
        /// empty.
        /// </summary>
        public InclusionRuleElementsCollection( IInclusionRuleElementsCollectionOwner masterObject )
        {
            if ( masterObject == null )
                throw new ArgumentNullException( nameof( masterObject ) );
            this.MasterObject = masterObject;
            this._collection = new List<InclusionRuleElement>();
        }

        /// <summary>
        /// Read from the owner on each access rather than cached, so it follows whatever connection
        /// the owner currently reports.
        /// </summary>
        public ServerConnection Connection
        {
            get
            {
                return this.MasterObject.Connection;
            }
        }

        public IInclusionRuleElementsCollectionOwner MasterObject { get; private set; }

        /// <summary>
        /// Checks CanContains first, then matches T against the six exact types. A subclass of a
        /// listed type therefore fails with the "not registered" error. The new element is bound to
        /// this collection but not added; the caller must still call AddRule.
        /// </summary>
        public T CreateRule<T>() where T : InclusionRuleElement
        {
            InclusionRuleElement inclusionRuleElement = null;
            if ( !this.MasterObject.CanContains( typeof( T ) ) )
                throw new ArgumentException( $"Тип {typeof( T ).Name} не может содержаться в коллекции объекта {this.MasterObject.ToString()}" );
            if ( typeof( T ) == typeof( TaskInclusionRuleElement ) )
                inclusionRuleElement = new TaskInclusionRuleElement( this );
            else if ( typeof( T ) == typeof( PositionInclusionRuleElement ) )
                inclusionRuleElement = new PositionInclusionRuleElement( this );
            else if ( typeof( T ) == typeof( ResourceInclusionRuleElement ) )
                inclusionRuleElement = new ResourceInclusionRuleElement( this );
            else if ( typeof( T ) == typeof( TechnologyInclusionRuleElement ) )
                inclusionRuleElement = new TechnologyInclusionRuleElement( this );
            else if ( typeof( T ) == typeof( OperationInclusionRuleElement ) )
                inclusionRuleElement = new OperationInclusionRuleElement( this );
            else if ( typeof( T ) == typeof( OperationParametersInclusionRuleElement ) )
                inclusionRuleElement = new OperationParametersInclusionRuleElement( this );
            else
                throw new ArgumentException( $"Тип {typeof( T ).Name} не зарегистрирован в коллекции" );

            // The cast cannot fail, because each branch builds exactly the type T was compared to.
            return (T)inclusionRuleElement;
        }

        public void AddRule( InclusionRuleElement inclusionRuleElement )
        {
            // Compares the owner by reference, so an element built by another collection's
            // CreateRule is rejected even if that collection has the same owner.
            if ( inclusionRuleElement.Owner != this )
                throw new InvalidOperationException( "Попытка добавить элемент из другой коллекции" );
            if ( this._collection.Contains( inclusionRuleElement ) )
                throw new InvalidOperationException( "Элемент уже содержится в коллекции" );

            var type = inclusionRuleElement.GetType();
            // Checks the runtime type, which can be a subclass that CreateRule would never
            // produce.
            if ( !this.MasterObject.CanContains( type ) )
                throw new ArgumentException( $"Тип {type.Name} не может содержаться в коллекции объекта {this.MasterObject.ToString()}" );
            this._collection.Add( inclusionRuleElement );
        }

        public void RemoveRule( InclusionRuleElement inclusionRuleElement )
        {
            // An absent element is ignored, since List.Remove just returns false.
            this._collection.Remove( inclusionRuleElement );
        }

        public void Clear()
        {
            this._collection.Clear();
        }

        public string Serialize()
        {
            // An empty collection gives an empty string rather than an empty "Rules" element;
            // Deserialize treats blank input as no rules, so the round trip still matches.
            if ( this._collection.Count == 0 )
                return string.Empty;
            var sb = new StringBuilder();
            // Writes through the owner's connection, as Deserialize does.
            using ( var context = DOCs.Model.Configuration.XmlSerializerManager.Write( sb, Connection ) )
            {
                XmlWriter writer = context.Writer;
                // WriteXml writes only the child rule elements, so the root is added here.
                writer.WriteStartElement( "Rules" );
                this.WriteXml( writer );
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        public void Deserialize( string xml )
        {
            // Clearing comes before the blank check, so a blank string empties the collection.
            this._collection.Clear();
            if ( string.IsNullOrWhiteSpace( xml ) )
                return;

            using ( var strReader = new StringReader( xml ) )
            using ( var context = DOCs.Model.Configuration.XmlSerializerManager.Read( strReader, Connection ) )
            {
                this.ReadXml( context.Reader );
            }
        }


        public void ReadXml( XmlReader reader )
        {
            // Walks every node to the end of the reader. The "Rules" root and any unknown start
            // element leave element null and are skipped.
            while ( reader.Read() )
            {
                if ( !reader.IsStartElement() )
                    continue;

                InclusionRuleElement element = null;
                switch ( reader.Name )
                {
                    case "TaskInclusionRule":
                        element = this.CreateRule<TaskInclusionRuleElement>();
                        break;
                    case "PositionInclusionRule":
                        element = this.CreateRule<PositionInclusionRuleElement>();
                        break;
                    case "ResourceInclusionRule":
                        element = this.CreateRule<ResourceInclusionRuleElement>();
                        break;
                    case "TechnologyInclusionRule":
                        element = this.CreateRule<TechnologyInclusionRuleElement>();
                        break;
                    case "OperationInclusionRule":
                        element = this.CreateRule<OperationInclusionRuleElement>();
                        break;
                    case "OperationParametersInclusionRule":
                        element = this.CreateRule<OperationParametersInclusionRuleElement>();
                        break;
                }

                // Adds directly instead of through AddRule; the owner and type checks already hold
                // because CreateRule built the element for this collection.
                if ( element != null )
                {
                    ( (IXmlSerializable)element ).ReadXml( reader );
                    this._collection.Add( element );
                }
            }
        }


        /// <summary>
        /// The fixed call order decides the output order: all Task rules first, Operation parameter
        /// rules last.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            this.WriteRules( writer, "TaskInclusionRule", typeof( TaskInclusionRuleElement ) );
            this.WriteRules( writer, "PositionInclusionRule", typeof( PositionInclusionRuleElement ) );
            this.WriteRules( writer, "ResourceInclusionRule", typeof( ResourceInclusionRuleElement ) );
            this.WriteRules( writer, "TechnologyInclusionRule", typeof( TechnologyInclusionRuleElement ) );
            this.WriteRules( writer, "OperationInclusionRule", typeof( OperationInclusionRuleElement ) );
            this.WriteRules( writer, "OperationParametersInclusionRule", typeof( OperationParametersInclusionRuleElement ) );
        }

        private void WriteRules( XmlWriter writer, string name, Type type )
        {
            // The exact GetType match means instances of subclasses are not written; OfType drops
            // any element that does not implement IXmlSerializable.
            foreach ( var ruleXml in this._collection.Where( o => o.GetType().Equals( type ) ).OfType<IXmlSerializable>() )
            {
                writer.WriteStartElement( name );
                ruleXml.WriteXml( writer );
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// No schema is supplied; null is the usual IXmlSerializable return in that case.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Returns the live list's enumerator, so adding or removing rules while enumerating makes
        /// the enumerator throw InvalidOperationException.
        /// </summary>
        IEnumerator<InclusionRuleElement> IEnumerable<InclusionRuleElement>.GetEnumerator()
        {
            return this._collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._collection.GetEnumerator();
        }
    }
}
