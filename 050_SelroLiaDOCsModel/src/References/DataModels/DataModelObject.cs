/*
 * Data model root entries, created for classes inheriting DataModel, with an IsDefault flag that
 * default-model filters match on.
 */
namespace SelroLia.DOCs.Model.References.DataModels
{
    public class DataModelObject : DataModelReferenceObject
    {
        internal DataModelObject(DataModelsReference reference) : base(reference)
        { }

        public Parameters.BooleanParameter IsDefault
        {
            get { return (Parameters.BooleanParameter)this[FieldKeys.IsDefault]; }
        }
    }
}
