/*
 * Action data for an exception step: it holds the exception severity, the business-process context
 * captured at failure, and a wrapped exception. It round-trips them through XML. The severity is
 * written as an attribute. Context and exception are written as nested serialized elements that
 * are unwrapped and re-deserialized against the connection on read. It also builds a comment
 * string from the failed action's own data.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionExceptionData : ActiveActionData
    {
        #region Конструкторы

        public ActiveActionExceptionData()
        {
        }

        public ActiveActionExceptionData( ServerConnection connection )
            : base( connection )
        {
        }

        protected ActiveActionExceptionData( ActiveActionData data )
            : base( data )
        {
        }

        #endregion

        #region Свойства

        public NativeException.Type ExceptionType { get; set; }

        public BusinessProcessContextData Data { get; set; }

        public ExceptionWrapper Exception { get; set; }

        #endregion

        #region Методы

        internal String GetCommentString()
        {
            // Only process-action contexts carry an action. Any other context type, or a missing
            // Data, yields null.
            ActiveActionReferenceObject activeAction = (Data as ProcessActionContextData)?.ActiveAction;
            if (activeAction == null)
                return null;

            return activeAction.GetData().BuildCommentString( Data.Procedure );
        }

        /// <summary>
        /// Context and state are ignored. Because no constructor takes this exact type, the copy
        /// goes through the ActiveActionData constructor.
        /// </summary>
        public override ActiveActionData CopyNew( EventContext context, StateObject state )
        {
            return new ActiveActionExceptionData( this );
        }

        protected override void ReadInnerAttributesXml( XmlReader reader )
        {
            // A missing attribute reads as Error, which matches the default that the writer
            // leaves out.
            ExceptionType = reader.GetEnumAttribute( "ExceptionType", NativeException.Type.Error );
        }

        protected override void ReadInnerElementsXml( XmlReader reader )
        {
            if ( reader.Name == "Data" )
            {
                string xmlString = reader.ReadOuterXml();
                xmlString = XmlHelper.UnwrapXmlDataType<BusinessProcessContextData>( xmlString );
                // The concrete context type is taken from the serializer manager's registry by its
                // outer type name. If the name is not registered, XmlHelper derives it from the
                // XML.
                Type dataType = XmlSerializerManager.GetType( XmlHelper.GetOuterXmlDataTypeName( xmlString ) )
                    ?? XmlHelper.GetOuterXmlDataType<BusinessProcessContextData>( xmlString );
                Data = XmlSerializerManager.Deserialize( xmlString, dataType, Connection, true ) as BusinessProcessContextData;
                // After deserialization the context and the exception are each given the
                // connection through OnDeserialized.
                Data?.OnDeserialized( Connection );
            }
            if ( reader.Name == "Exception" )
            {
                string xmlString = XmlHelper.UnwrapXmlDataType<ExceptionWrapper>( reader.ReadOuterXml() );
                Exception = XmlSerializerManager.Deserialize<ExceptionWrapper>( xmlString, Connection, true );
                Exception?.OnDeserialized( Connection );
            }
            if ( reader.Name == "RealResponsibleUsers" )
            {
                // The Guids are appended to the executors already present, not swapped in for
                // them.
                RuntimeExecutors.AddRange( reader.ReadGuidList() );
            }
        }

        protected override void WriteInnerAttributesXml( XmlWriter writer )
        {
            // The attribute is left out when the value is Error.
            writer.WriteAttribute( "ExceptionType", ExceptionType, NativeException.Type.Error );
        }

        protected override void WriteInnerElementsXml( XmlWriter writer )
        {
            writer.WritePropertyXml( "Data", XmlSerializerManager.Serialize( Data, Connection, true, true ) );
            writer.WritePropertyXml( "Exception", XmlSerializerManager.Serialize( Exception, Connection, true, true ) );
        }

        #endregion
    }
}
