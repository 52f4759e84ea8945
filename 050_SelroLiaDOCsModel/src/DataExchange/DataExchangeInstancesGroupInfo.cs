/*
 * Key object holding five integer ids for an instances group: master reference, instances
 * reference, link to object, link to hierarchy and instance main class.
 */
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeInstancesGroupInfo : DataExchangeKeyObject
    {
        internal DataExchangeInstancesGroupInfo() : base()
        {
        }

		public int MasterReferenceId { get; internal set; }

		public int InstancesReferenceId { get; internal set; }

		public int LinkToObjectId { get; internal set; }

		public int LinkToHierarchyId { get; internal set; }

		public int InstanceMainClassId { get; internal set; }

        public override string ToString()
        {
            // Builds five "label:value, " pieces whose labels come from the Texts resources, so
            // the output follows those resource strings. Every piece, the last one included, ends
            // with a comma and a space.
            return
                string.Format("{0}:{1}, ", Texts.InstancesGroupMasterReferenceId,  MasterReferenceId) +
                string.Format("{0}:{1}, ", Texts.InstancesGroupInstancesReferenceId, InstancesReferenceId) +
                string.Format("{0}:{1}, ", Texts.InstancesGroupLinkToObjectId, LinkToObjectId) +
                string.Format("{0}:{1}, ", Texts.InstancesGroupLinkToHierarchyId, LinkToHierarchyId) +
                string.Format("{0}:{1}, ", Texts.InstancesGroupInstanceMainClassId, InstanceMainClassId);
        }
    }
}
