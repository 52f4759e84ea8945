/*
 * Structure group type that appends the selected class's id to a path after the "$ClassId:"
 * prefix. Every command, folder and hide lock it overrides is false, and it does not count as a
 * link or parameter group.
 */
using System;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// Тип структуры, представляющий выделение объектом того или иного класса
    /// </summary>
    public class ClassObjectStructure : StructureGroupType
    {
        public override bool? ShowEmptyFolderLock => false;

        public override bool? ShowFolderLock => false;

        public override bool? ShowCreateCommandLock => false;

        public override bool? ShowAddCommandLock => false;

        public override bool? ShowDeleteCommandLock => false;

        public override bool? ShowRemoveCommandLock => false;

        public override bool? CanHidedLock => false;

        protected override string Prefix => "$ClassId:";

        public override StructureGroupTypes Type => StructureGroupTypes.ClassObject;
        
        public override bool IsLinkOrParameterGroup => false;

        public override string AppendToPath(string path, StructureGroup structureGroup)
        {
            // The path item is the string form of ClassId, so two groups of the same class pass
            // the same item.
            return AppendToPath(path, structureGroup.ClassId.ToString());
        }
    }
}
