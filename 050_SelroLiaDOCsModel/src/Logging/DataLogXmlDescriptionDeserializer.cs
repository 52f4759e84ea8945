/*
 * Turns the XML description stored with a data-log event into a typed description object bound to
 * the server connection. A caller can pass the event type directly, pass a loaded DataLog, or pass
 * a folder id and event id, in which case the event is first loaded through a DataLogManager to
 * learn its type. The event type picks both the XmlDescription class the string is deserialized
 * into and the LogDescription wrapper that receives it with the shared connection. Event types
 * without a case yield null rather than an exception.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search.Query;

namespace SelroLia.DOCs.Model.Logging
{
    internal class DataLogXmlDescriptionDeserializer
    {
        /// <summary>
        /// The connection is required because every wrapper built here receives it, so a null
        /// argument fails at construction rather than on the first call.
        /// </summary>
        internal DataLogXmlDescriptionDeserializer(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        private ServerConnection Connection { get; }

        /// <summary>
        /// Only the record's EventType is used; the XML is passed separately and is not read from
        /// the record.
        /// </summary>
        public object GetDescriptionObject(DataLog dataLog, string xmlDescription)
        {
            return GetDescriptionObject(dataLog.EventType, xmlDescription);
        }

        /// <summary>
        /// Получить объект с информацие о логировании по xml строке
        /// </summary>
        /// <param name="referenceId">Id папки с информацие информацией</param>
        /// <param name="eventId">Id события</param>
        /// <param name="xmlDescription">Xml строка с информаией о логировании</param>
        /// <returns>Объект с информацией о логировании</returns>
        public object GetDescriptionObject(int referenceId, long eventId, string xmlDescription, DataLogManager manager)
        {
            // The event must be found in the given folder, since its EventType alone decides which
            // description class is built.
            DataLog dataLogEvent = GetDataLogEvent(referenceId, eventId, manager);
            return GetDescriptionObject(dataLogEvent.EventType, xmlDescription);
        }

        /// <summary>
        /// Deserializes against the abstract base without consulting any event type, and wraps the
        /// result in a DataLogBaseLogDescription that exposes only the common fields.
        /// </summary>
        public DataLogBaseLogDescription GetDescriptionBaseObject(string xmlDescription)
        {
            return new DataLogBaseLogDescription(xmlDescription.Deserialize<DataLogBaseXmlDescription>(), Connection);
        }

        /// <summary>
        /// Получить объект из xml строки
        /// </summary>
        /// <param name="eventType">Тип события</param>
        /// <param name="xmlDescription">Xml строка</param>
        /// <returns>Объект с информацией о логировании</returns>
        public object GetDescriptionObject(Data.Logging.DataLog.DataLogEventType eventType, string xmlDescription)
        {
            object descriptionObject;
            // Each case pairs one event type with its XmlDescription class and the matching
            // LogDescription wrapper. Because every payload has the same "Object" root, a wrong
            // event type would read the XML into the wrong class instead of failing on the root
            // name.
            switch (eventType)
            {
                case Data.Logging.DataLog.DataLogEventType.Create:
                    descriptionObject = new ObjectCreateLogDescription(xmlDescription.Deserialize<ObjectCreateXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.Update:
                    descriptionObject = new ObjectUpdateLogDescription(xmlDescription.Deserialize<ObjectUpdateXmlDescription>(), Connection);
                    break;

                // Check-in, check-out and undo check-out each carry different fields, so each maps
                // to its own payload class.
                case Data.Logging.DataLog.DataLogEventType.CheckinObject:
                    descriptionObject = new ObjectCheckInLogDescription(xmlDescription.Deserialize<ObjectCheckInXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.CheckoutObject:
                    descriptionObject = new ObjectCheckOutLogDescription(xmlDescription.Deserialize<ObjectCheckOutXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.CheckoutUndoObject:
                    descriptionObject = new ObjectCheckOutUndoLogDescription(xmlDescription.Deserialize<ObjectCheckOutUndoXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.Delete:
                    descriptionObject = new ObjectDeleteLogDescription(xmlDescription.Deserialize<ObjectDeleteXmlDescription>(), Connection);
                    break;

                // The three link events deserialize into subclasses of
                // DataLogLinkBaseXmlDescription, which hold the ChildObject element as well as the
                // base fields.
                case Data.Logging.DataLog.DataLogEventType.CreateLink:
                    descriptionObject = new ObjectCreateLinkLogDescription(xmlDescription.Deserialize<ObjectCreateLinkXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.UpdateLink:
                    descriptionObject = new ObjectUpdateLinkLogDescription(xmlDescription.Deserialize<ObjectUpdateLinkXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.DeleteLink:
                    descriptionObject = new ObjectDeleteLinkLogDescription(xmlDescription.Deserialize<ObjectDeleteLinkXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.MoveToRecycleBin:
                    descriptionObject = new ObjectMoveToRecycleBinLogDescription(xmlDescription.Deserialize<ObjectMoveToRecycleBinXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.DeleteFromRecycleBin:
                    descriptionObject = new ObjectDeleteFromRecycleBinLogDescription(xmlDescription.Deserialize<ObjectDeleteFromRecycleBinXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.RestoreFromRecycleBin:
                    descriptionObject = new ObjectRestoreFromRecycleBinLogDescription(xmlDescription.Deserialize<ObjectRestoreFromRecycleBinXmlDescription>(), Connection);
                    break;

                // The signature wrappers build their SignaturePropertiesLogDescription objects
                // lazily, on the first read of Signature or PreviousSignature, not here.
                case Data.Logging.DataLog.DataLogEventType.AddSignature:
                    descriptionObject = new SignatureAddLogDescription(xmlDescription.Deserialize<SignatureAddXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.UpdateSignature:
                    descriptionObject = new SignatureUpdateLogDescription(xmlDescription.Deserialize<SignatureUpdateXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.DeleteSignature:
                    descriptionObject = new SignatureDeleteLogDescription(xmlDescription.Deserialize<SignatureDeleteXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.SetSignature:
                    descriptionObject = new SignatureSetLogDescription(xmlDescription.Deserialize<SignatureSetXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.UpdateSignatureDate:
                    descriptionObject = new SignatureUpdateDateLogDescription(xmlDescription.Deserialize<SignatureUpdateDateXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.CreateNewVersionOfSignature:
                    descriptionObject = new SignatureCreateNewVersionLogDescription(xmlDescription.Deserialize<SignatureCreateNewVersionXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.UpdateObjectStage:
                    descriptionObject = new UpdateObjectStageLogDescription(xmlDescription.Deserialize<UpdateObjectStageXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.SetAccess:
                    descriptionObject = new SetObjectAccessLogDescription(xmlDescription.Deserialize<SetObjectAccessXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.ClearAccess:
                    descriptionObject = new ClearObjectAccessLogDescription(xmlDescription.Deserialize<ClearObjectAccessXmlDescription>(), Connection);
                    break;

                case Data.Logging.DataLog.DataLogEventType.ChangeOwner:
                    descriptionObject = new ObjectChangeOwnerLogDescription(xmlDescription.Deserialize<ObjectChangeOwnerXmlDescription>(), Connection);
                    break;

                // An unlisted event type returns null instead of throwing, so every caller has to
                // handle a null result.
                default:
                    descriptionObject = null;
                    break;
            }
            return descriptionObject;
        }

		/// <summary>
		/// Queries the folder for records whose Id equals eventId, with a limit of one, then picks
		/// the returned record whose EventId matches.
		/// </summary>
		private static DataLog GetDataLogEvent(int referenceId, long eventId, DataLogManager manager)
		{
			// Filter is disposable; the using block releases it after Load has returned its list.
			using (var filter = new Filter())
			{
                filter.Terms.Add(new LogTerm(DataLogFields.Id, ComparisonOperator.Equal, eventId));
				// FindLast checks the id again on the returned list and yields the default value
				// when no record matches, for example when the query found nothing.
				return manager.Load(referenceId, filter, 1).FindLast(e => e.EventId == eventId);
            }
		}
	}
}
