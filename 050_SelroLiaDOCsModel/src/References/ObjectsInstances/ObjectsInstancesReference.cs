/*
 * A reference whose created objects are all ReferenceObjectInstance, whatever class is passed in.
 * When loading, it asks for the default parameter of the linked group's source and restricts the
 * load to deleted objects.
 */
namespace SelroLia.DOCs.Model.References.ObjectsInstances
{
	using Classes;
	using Data;
	using Model.Structure;
	using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
	using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

	public class ObjectsInstancesReference : SpecialReference<ReferenceObjectInstance>
    {
        #region Constructors

        protected internal ObjectsInstancesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Methods

        protected override ReferenceObjectInstance CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new ReferenceObjectInstance(this);
        }

        /// <summary>
        /// If the parameter group has no InstancesGroupInfo, the method returns before adding the
        /// load parameter. The settings are then left unchanged, including their LoadDeleted mode.
        /// </summary>
        internal override void OnCreateLoadSettings(ObjectLoadSettings settings, ReferenceObject @object, bool loadParents = false)
        {
            if (ParameterGroup.InstancesGroupInfo == null)
                return;

            settings.Parameters.Add(new LoadParameter(ParameterGroup.InstancesGroupInfo.LinkToObject.Id,
                ParameterGroup.InstancesGroupInfo.LinkToObject.SlaveGroup.Source.DefaultParameterId));

            // This assignment replaces whatever LoadDeleted mode the caller had already set.
            settings.LoadDeleted = DeletedLoadSettings.DeletedOnly;
        }

        #endregion
    }

}
