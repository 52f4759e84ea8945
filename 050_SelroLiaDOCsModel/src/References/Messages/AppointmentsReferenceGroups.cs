/*
 * Fixed Guid keys for the groups of the appointments reference, such as embedded objects, embedded
 * files, appointments, recurrence and the shared folder, which AppointmentsReference.SharedFolder
 * looks up.
 */
using System;

namespace SelroLia.DOCs.Model.References.Messages
{
    public static class AppointmentsReferenceGroups
    {
        public static readonly Guid AppointmentsEmbeddedObjects = new Guid("29522760-518C-4C22-AA78-30551028D21D");
        public static readonly Guid AppointmentsEmbeddedFiles = new Guid("fe226c6d-a0e0-4cb3-bb61-d061dca1fd5a");
        public static readonly Guid AppointmentGroup = new Guid("d1f7c244-df74-4d08-8c77-e7aea6e21360");
        public static readonly Guid AppointmentRecurrenceGroup = new Guid("3cf66085-ddfb-4cfe-ae87-fc0542edab8c");
        public static readonly Guid SharedFolder = new Guid("8ae35071-2015-4fab-b72d-aca2f6fa06be");
    }
}
