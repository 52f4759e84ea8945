/*
 * Logging-side copy of a class's Guid, Id and Name, keeping a reference to the source ClassObject;
 * the copied fields remain settable.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [DebuggerDisplay("Id: {Id}; Name: {Name};")]
    internal sealed class StructureLogReferenceClass
    {
        public StructureLogReferenceClass(ClassObject sourceClass)
        {
            // A null class throws ArgumentNullException before any field is read.
            SourceClass = sourceClass ?? throw new ArgumentNullException(nameof(sourceClass));
            Guid = sourceClass.Key.Guid;
            Id = sourceClass.Key.Id;
            Name = sourceClass.Name;
        }

        public Guid Guid { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public ClassObject SourceClass { get; }
    }
}
