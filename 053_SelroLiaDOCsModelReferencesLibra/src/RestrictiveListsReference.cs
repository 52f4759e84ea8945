/*
 * Typed special reference for restrictive lists. It is created from a server connection under the
 * fixed ReferenceId, or by the nested Factory that PluginLibrary registers, from a master
 * parameter group along with its RestrictiveListsTypes class tree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class RestrictiveListsReference : SpecialReference<RestrictiveListsReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("d270a090-9195-4b9d-ac6a-fe96e534e055");

		public RestrictiveListsReference(ServerConnection connection)
			: base(connection, RestrictiveListsReference.ReferenceId)
		{ }

		private RestrictiveListsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public RestrictiveListsTypes Classes
		{
			get { return (RestrictiveListsTypes)base.Classes; }
		}

		/// <summary>
		/// A RestrictiveListsReferenceObject is made only for RestrictiveListsType classes; any
		/// other class object gets null.
		/// </summary>
		protected override RestrictiveListsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			RestrictiveListsType addressClass = classObject as RestrictiveListsType;

			if (addressClass == null)
				return null;

			return new RestrictiveListsReferenceObject(this);
		}

		/// <summary>
		/// The nested factory is the only code outside the class that can reach the private
		/// group-based constructor.
		/// </summary>
		public class Factory : SpecialReferenceFactory<RestrictiveListsReference, RestrictiveListsTypes>
		{
			internal Factory() { }

			public override RestrictiveListsReference CreateReference(ParameterGroup masterGroup)
			{
				return new RestrictiveListsReference(masterGroup);
			}

			public override RestrictiveListsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new RestrictiveListsTypes(masterGroup);
			}
		}
    }
}
