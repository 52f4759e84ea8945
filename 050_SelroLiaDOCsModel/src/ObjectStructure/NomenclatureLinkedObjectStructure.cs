/*
 * Obsolete structure group type for nomenclature-linked objects, using the
 * "$NomenclatureLinkedObject" prefix. It turns off the create, add, delete and remove command
 * locks, allows several reference detalizations, and appends an empty item through the base
 * two-argument overload without using the structure group.
 */
using System;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    [Obsolete]
    public class NomenclatureLinkedObjectStructure : StructureGroupType
    {
        protected override string Prefix => "$NomenclatureLinkedObject";
        public override StructureGroupTypes Type => StructureGroupTypes.NomenclatureLinkedObject;
        public override bool IsLinkOrParameterGroup => false;

        public override bool? ShowCreateCommandLock => false;

        public override bool? ShowAddCommandLock => false;

        public override bool? ShowDeleteCommandLock => false;

        public override bool? ShowRemoveCommandLock => false;

        public override bool CanContainMultipleReferencesDetalization => true;

        public override string AppendToPath(string path, StructureGroup structureGroup)
        {
            return AppendToPath(path, string.Empty);
        }
    }
}
