/*
 * Ties one reference's linked objects to its master parameter group and the ids to export. Packets
 * collects ReferenceDataRange entries, each pairing a list of ids with the data objects for them.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    internal sealed class ReferenceDataPacket
    {
        public ReferenceDataPacket(ReferenceLinkedObjects referenceObjects, List<int> objectsIds)
        {
            ReferenceObjects = referenceObjects ?? throw new ArgumentNullException(nameof(referenceObjects));
            // The master group is read once here, from the parameter group tree, when the packet
            // is built.
            MasterGroup = referenceObjects.ParameterGroupTree.GetMasterGroup();
            ObjectsIds = objectsIds ?? throw new ArgumentNullException(nameof(objectsIds));
        }

        public ReferenceLinkedObjects ReferenceObjects { get; }
        public ParameterGroup MasterGroup { get; }
        public List<int> ObjectsIds { get; }
        public List<ReferenceDataRange> Packets { get; } = new List<ReferenceDataRange>();

        public override string ToString()
        {
            return $"{MasterGroup} Objects: {ReferenceObjects.Count} Ids: {ObjectsIds.Count} Packets: {Packets.Count}";
        }
    }

    internal sealed class ReferenceDataRange
    {
        /// <summary>
        /// Range and objects are stored as given, without null checks.
        /// </summary>
        public ReferenceDataRange(List<int> range, List<ReferenceDataObject> objects)
        {
            Range = range;
            Objects = objects;
        }

        public List<int> Range { get; }
        public List<ReferenceDataObject> Objects { get; }
    }
}
