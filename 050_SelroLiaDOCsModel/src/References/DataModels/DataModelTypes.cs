/*
 * Class tree of the data models reference, giving fixed Guids for its base classes and named
 * access to three of them.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.DataModels
{
    public class DataModelTypes : SpecialClassTree<DataModelsType>
    {
        public class Keys
        {
            public static readonly Guid Relation = new Guid("f48a780e-f9f0-4f12-8d92-9c6a54941e32");
            public static readonly Guid Reference = new Guid("00f1b247-10a4-46d2-8f24-26ddc4a070ce");
            public static readonly Guid DataModel = new Guid("45f63d4e-98d0-4fd3-9037-1f6addc8864e");
            /// <summary>
            /// DataModelObject has a key here but no property.
            /// </summary>
            public static readonly Guid DataModelObject = new Guid("68bd60bb-d061-42b5-95c8-95151be4eda5");
        }

        internal DataModelTypes(ParameterGroup @group) : base(group)
        { }

        /// <summary>
        /// Each property is a Find by Guid in this tree.
        /// </summary>
        public DataModelsType Relation
        {
            get { return Find(Keys.Relation); }
        }

        public DataModelsType Reference
        {
            get { return Find(Keys.Reference); }
        }

        public DataModelsType DataModel
        {
            get { return Find(Keys.DataModel); }
        }

        /// <summary>
        /// Ignores classGuid: every class in the tree becomes a DataModelsType, whose inheritance
        /// checks tell the kinds apart.
        /// </summary>
        protected override DataModelsType CreateClassObject(Guid classGuid)
        {
            return new DataModelsType(this);
        }
    }
}
