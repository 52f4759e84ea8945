/*
 * Class object of the data models tree; the three flags test inheritance from the fixed base
 * classes, so subclasses count as their base kind.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.DataModels
{
    public class DataModelsType : ClassObject
    {
        internal DataModelsType(DataModelTypes owner) : base(owner)
        { }

        public new DataModelTypes Classes => (DataModelTypes)base.Classes;

        public Boolean IsRelation => IsInherit(DataModelTypes.Keys.Relation);

        public Boolean IsReference => IsInherit(DataModelTypes.Keys.Reference);

        public Boolean IsDataModel => IsInherit(DataModelTypes.Keys.DataModel);
    }
}
