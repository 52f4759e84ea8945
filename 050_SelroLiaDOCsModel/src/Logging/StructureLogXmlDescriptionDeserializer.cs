/*
 * Turns the XML description stored with a structure-log event into a typed log-description object.
 * The event type picks which XML class to deserialize into and which description class wraps the
 * result. There are three entry points: one takes an already loaded log entry, one takes an event
 * id and looks the entry up through a StructureLogManager, and one takes the event type directly.
 * All three end in the same switch. The server connection is kept only for the clear-access
 * description, which needs it.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using StructureLogManager = SelroLia.DOCs.Model.Logging.StructureLogManager;

namespace SelroLia.DOCs.Model.Logging
{
    internal class StructureLogXmlDescriptionDeserializer
    {
        /// <summary>
        /// Set once in the constructor and never null. Only the ClearAccess case uses it.
        /// </summary>
        private ServerConnection Connection { get; }

        internal StructureLogXmlDescriptionDeserializer(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Uses only the entry's EventType. The XML text is passed in separately and is not taken
        /// from the entry.
        /// </summary>
        public object GetDescriptionObject(Model.Logging.StructureLog structureLog, String xmlDescription)
        {
            return GetDescriptionObject(structureLog.EventType, xmlDescription);
        }

        /// <summary>
        /// Loads the event first, which costs a query through the manager. If the lookup yields
        /// null, reading EventType throws before any XML is parsed.
        /// </summary>
        public object GetDescriptionObject(long eventId, String xmlDescription, StructureLogManager manager)
        {
            Model.Logging.StructureLog structureLog = GetStructureLogEvent(eventId, manager);
            return GetDescriptionObject(structureLog.EventType, xmlDescription);
        }

        /// <summary>
        /// Maps each event type to a pair: the XML class to deserialize into and the description
        /// class that wraps it. For example, UpdateParameter leads to
        /// ReferenceParameterUpdateXmlDescription being deserialized and then wrapped in
        /// ReferenceParameterUpdateLogDescription.
        /// </summary>
        public object GetDescriptionObject(StructureLogEventType eventType, String xmlDescription)
        {
            // Adding a new event type needs a new case here, plus an XmlInclude on the base class
            // if the payload derives from it. Otherwise the new type falls through to the default
            // case and returns null.
            switch (eventType)
            {
                case StructureLogEventType.Create:
                    return new ReferenceCreateLogDescription(XmlHelper.Deserialize<ReferenceCreateXmlDescription>(xmlDescription));

                case StructureLogEventType.Update:
                    return new ReferenceUpdateLogDescription(XmlHelper.Deserialize<ReferenceUpdateXmlDescription>(xmlDescription));

                case StructureLogEventType.Delete:
                    return new ReferenceDeleteLogDescription(XmlHelper.Deserialize<ReferenceDeleteXmlDescription>(xmlDescription));

                case StructureLogEventType.Enable:
                    return new ReferenceEnableLogDescription(XmlHelper.Deserialize<ReferenceEnableXmlDescription>(xmlDescription));

                case StructureLogEventType.Disable:
                    return new ReferenceDisableLogDescription(XmlHelper.Deserialize<ReferenceDisableXmlDescription>(xmlDescription));

                case StructureLogEventType.CreateParameter:
                    return new ReferenceParameterCreateLogDescription(
                        XmlHelper.Deserialize<ReferenceParameterCreateXmlDescription>(xmlDescription));

                case StructureLogEventType.UpdateParameter:
                    return new ReferenceParameterUpdateLogDescription(
                        XmlHelper.Deserialize<ReferenceParameterUpdateXmlDescription>(xmlDescription));

                case StructureLogEventType.DeleteParameter:
                    return new ReferenceParameterDeleteLogDescription(
                        XmlHelper.Deserialize<ReferenceParameterDeleteXmlDescription>(xmlDescription));

                case StructureLogEventType.CreateClass:
                    return new ReferenceClassCreateLogDescription(
                        XmlHelper.Deserialize<ReferenceClassCreateXmlDescription>(xmlDescription));

                case StructureLogEventType.UpdateClass:
                    return new ReferenceClassUpdateLogDescription(
                        XmlHelper.Deserialize<ReferenceClassUpdateXmlDescription>(xmlDescription));

                case StructureLogEventType.DeleteClass:
                    return new ReferenceClassDeleteLogDescription(
                        XmlHelper.Deserialize<ReferenceClassDeleteXmlDescription>(xmlDescription));

                case StructureLogEventType.CreateLink:
                    return new ReferenceCreateLinkLogDescription(
                        XmlHelper.Deserialize<ReferenceCreateLinkXmlDescription>(xmlDescription));

                case StructureLogEventType.SetAccess:
                    return new ReferenceSetAccessLogDescription(
                        XmlHelper.Deserialize<ReferenceSetAccessXmlDescription>(xmlDescription));

                // The only case that passes Connection to the description, and its XML class is
                // not among the XmlInclude types of the base class.
                case StructureLogEventType.ClearAccess:
                    return new ClearObjectAccessLogDescription(
                        XmlHelper.Deserialize<ClearObjectAccessXmlDescription>(xmlDescription), Connection);

                // Event types without a case produce null, not an exception, so callers must
                // handle null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a filter on the structure log's Id field equal to eventId and loads through the
        /// manager. The using block disposes the filter once the load has finished.
        /// </summary>
        private static Model.Logging.StructureLog GetStructureLogEvent(Int64 eventId, StructureLogManager manager)
        {
            using (var filter = new Filter())
            {
                filter.Terms.Add(new LogTerm(StructureLogFields.Id, ComparisonOperator.Equal, eventId));
                // FindLast checks EventId again on the returned list, so a matching entry comes
                // back, or null if there is none.
                return manager.Load(filter, 1).FindLast(e => e.EventId == eventId);
            }
        }
    }
}
