/*
 * The class tree of the working-area reference. Every node it creates is a WorkingAreaType
 * whatever its Guid. Lookup helpers find the system folder, shortcut and desktop classes; the
 * folder's Create methods treat a null result as having no shortcut class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using static SelroLia.DOCs.Model.Internal.Classes.SystemClasses;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	public class WorkingAreaTypes : SpecialClassTree<WorkingAreaType>
	{
		internal WorkingAreaTypes( ParameterGroup group ) : base( group )
		{ }

		/// <summary>
		/// classGuid is not used; every class object in this tree is a WorkingAreaType.
		/// </summary>
		protected override WorkingAreaType CreateClassObject( Guid classGuid )
		{
			return new WorkingAreaType( this );
		}

		public WorkingAreaType GetWorkingAreaFolderClass()
		{
			return Find( WorkingAreaClasses.Folder );
		}

		public WorkingAreaType GetWorkingAreaShortcutClass()
		{
			return Find( WorkingAreaClasses.Shortcut );
		}

		public WorkingAreaType GetWorkingAreaDesktopClass()
		{
			return Find( WorkingAreaClasses.Desktop );
		}
	}
}
