/*
 * Declares three internal structure-log contracts: one for events on a reference itself, one for
 * its classes, and one for its parameters. Every method takes a structure log context and a
 * structure log reference. Update methods also receive the previous state beside the new one.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Covers creating, updating, deleting, enabling and disabling a reference, creating and
    /// deleting parameter groups and link references, and setting access.
    /// </summary>
    internal interface IStructureLoggerReference
    {
        void LogEventCreateReference(StructureLogContext context, StructureLogReference logReference);
        /// <summary>
        /// Receives both the previous and the new reference description.
        /// </summary>
        void LogEventUpdateReference(StructureLogContext context, StructureLogReference previousLogReference, StructureLogReference logReference);
        void LogEventDeleteReference(StructureLogContext context, StructureLogReference logReference);
        void LogEventEnableReference(StructureLogContext context, StructureLogReference logReference);
        void LogEventDisableReference(StructureLogContext context, StructureLogReference logReference);
        /// <summary>
        /// Parameter group events take only the reference, with no separate group argument.
        /// </summary>
        void LogEventCreateParameterGroup(StructureLogContext context, StructureLogReference logReference);
        void LogEventDeleteParameterGroup(StructureLogContext context, StructureLogReference logReference);
        void LogEventCreateLinkReference(StructureLogContext context, StructureLogReference logReference);
        void LogEventDeleteLinkReference(StructureLogContext context, StructureLogReference logReference);
        /// <summary>
        /// Takes a read-only collection of access descriptions alongside the reference.
        /// </summary>
        void LogEventSetAccesToReference(StructureLogContext context, StructureLogReference logReference, IReadOnlyCollection<XmlDescription.DataLog.Access.AccessObjectXmlDescription> accessObjects);
    }

    /// <summary>
    /// Each method names the reference plus the affected class. The update passes both the previous
    /// and the new class.
    /// </summary>
    internal interface IStructureLoggerReferenceClasses
    {
        void LogEventCreateReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass);
        void LogEventUpdateReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass previousReferenceClass, StructureLogReferenceClass referenceClass);
        void LogEventDeleteReferenceClass(StructureLogContext context, StructureLogReference logReference, StructureLogReferenceClass referenceClass);
    }


    /// <summary>
    /// Mirrors the class contract for parameters: create, update with previous and new parameter,
    /// and delete.
    /// </summary>
    internal interface IStructureLoggerParameter
    {
        void LogEventCreateReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter parameter);
        void LogEventUpdateReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter prevParameter, StructureLogParameter parameter);
        void LogEventDeleteReferenceParameter(StructureLogContext context, StructureLogReference logReference, StructureLogParameter parameter);
    }
}
