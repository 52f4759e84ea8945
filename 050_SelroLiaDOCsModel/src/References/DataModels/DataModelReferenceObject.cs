/*
 * Base of both data model entry kinds, holding the field Guids shared by the whole reference and
 * the Name field common to them.
 */
using System;

namespace SelroLia.DOCs.Model.References.DataModels
{
    public abstract class DataModelReferenceObject : SpecialReferenceObject<DataModelsReference>
    {
        /// <summary>
        /// Hides the base FieldKeys; the item and root subclasses read their specific fields
        /// through these keys too.
        /// </summary>
        public new class FieldKeys
        {
            public static readonly Guid Relation = new Guid("03e4b902-6a14-4914-baf8-3dddad5df47b");
            public static readonly Guid Reference = new Guid("f150b8f2-ef67-4837-a8ae-fe0d67f59edc");

            public static readonly Guid Name = new Guid("186871b7-4dc2-47a1-91be-42d4bcde6d6e");
            public static readonly Guid LoadToCAD = new Guid("a2882927-c3b1-40b6-b6b1-b713b76f88c1");
            public static readonly Guid IsDefault = new Guid("8e220331-b182-481c-8180-bd79276cf65e");
            public static readonly Guid DisplayName = new Guid("d2bea3a9-d5a8-4dd2-90d5-be1f552ecfc8");
        }

        internal DataModelReferenceObject(DataModelsReference reference) : base(reference)
        { }

        public Parameters.StringParameter Name
        {
            get { return (Parameters.StringParameter)this[FieldKeys.Name]; }
        }

        /// <summary>
        /// The cast assumes the class tree produces DataModelsType, as
        /// DataModelTypes.CreateClassObject does for every Guid.
        /// </summary>
        public new DataModelsType Class 
        { 
            get
            {
                return (DataModelsType)base.Class;
            }
        }
    }
}
