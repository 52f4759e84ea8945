/*
 * An equipment set object that exposes its one-to-many link to equipment, identified by the
 * EquipmentCompleteRelations key.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologicalEquipment
{
    public class EquipmentComplete : TechnologicalEquipmentReferenceObject
    {
        internal EquipmentComplete(TechnologicalEquipmentReference reference) : base(reference) { }

        #region public enum EquipmentRelations

        public static class EquipmentCompleteRelations
        {
            public static readonly Guid Equipment = new Guid("5277f4c4-68b5-43b1-8164-76f2648cbb0b");
        }
        #endregion

        /// <summary>
        /// Checks that the link group exists before indexing. Returns null when the group is
        /// missing or when the link is not a OneToManyLink.
        /// </summary>
        public OneToManyLink EquipmentLink =>
            Links.ToMany.LinkGroups.Find(EquipmentCompleteRelations.Equipment) == null
                ? null
                : Links.ToMany[EquipmentCompleteRelations.Equipment] as OneToManyLink;
    }
}
