/*
 * Defines the procedure dialogs reference. It is either opened from a connection through the
 * ProcedureDialogs system parameter group or built by its factory from a master group. It creates
 * reference objects only for ProcedureDialogsType classes. The factory pairs the reference with a
 * ProcedureDialogsTypes class tree.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.ProcedureDialogs
{
	public class ProcedureDialogsReference : SpecialReference<ProcedureDialogReferenceObject>
	{
		public ProcedureDialogsReference(ServerConnection connection) : base(connection, SystemParameterGroups.ProcedureDialogs)
		{
		}

		private ProcedureDialogsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ProcedureDialogsTypes Classes => (ProcedureDialogsTypes)base.Classes;

		protected override ProcedureDialogReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any other class yields null, so no object is created for it.
			if (!(classObject is ProcedureDialogsType))
			{
				return null;
			}
			return new ProcedureDialogReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProcedureDialogsReference, ProcedureDialogsTypes>
		{
			/// <summary>
			/// Reports this reference kind as static to the factory's base.
			/// </summary>
			public override bool IsStatic => true;

			internal Factory()
			{
			}

			public override ProcedureDialogsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProcedureDialogsReference(masterGroup);
			}

			public override ProcedureDialogsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProcedureDialogsTypes(masterGroup);
			}
		}
	}
}
