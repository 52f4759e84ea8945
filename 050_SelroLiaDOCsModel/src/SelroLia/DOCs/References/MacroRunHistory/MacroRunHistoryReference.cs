/*
 * Typed reference of macro run history records, bound to the server reference
 * SystemParameterGroups.MacroRunHistoryReference. It turns each MacroRunHistoryType class into a
 * MacroRunHistoryReferenceObject. Its Factory builds the reference and its MacroRunHistoryTypes
 * tree from a master group.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.MacroRunHistory
{
	public class MacroRunHistoryReference : SpecialReference<MacroRunHistoryReferenceObject>
	{
		public MacroRunHistoryReference( ServerConnection connection ) : base( connection, SystemParameterGroups.MacroRunHistoryReference )
		{
		}

		/// <summary>
		/// Private, so instances built from a master group come only through
		/// Factory.CreateReference.
		/// </summary>
		private MacroRunHistoryReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public MacroRunHistoryTypes Classes
		{
			get { return ( MacroRunHistoryTypes )base.Classes; }
		}

		/// <summary>
		/// A class that is not a MacroRunHistoryType gives null, and no record object is built.
		/// </summary>
		protected override MacroRunHistoryReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			MacroRunHistoryType typedClass = classObject as MacroRunHistoryType;

			if ( typedClass == null )
				return null;

			var isRecord = typedClass.IsRecord;

			return new MacroRunHistoryReferenceObject( this );
		}

		public class Factory : SpecialReferenceFactory<MacroRunHistoryReference, MacroRunHistoryTypes>
		{
			internal Factory()
			{
			}

			public override MacroRunHistoryReference CreateReference( ParameterGroup masterGroup )
			{
				return new MacroRunHistoryReference( masterGroup );
			}

			public override MacroRunHistoryTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new MacroRunHistoryTypes( masterGroup );
			}
		}
	}
}
