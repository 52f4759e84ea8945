/*
 * A class in the working-area class tree. Each Is check asks whether the class inherits from the
 * matching system class: folder, shortcut or desktop.
 */
using SelroLia.DOCs.Model.Classes;
using static SelroLia.DOCs.Model.Internal.Classes.SystemClasses;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	public class WorkingAreaType : ClassObject
	{
		internal WorkingAreaType( WorkingAreaTypes owner ) : base( owner )
		{
		}

		public new WorkingAreaTypes Classes
		{
			get { return (WorkingAreaTypes) base.Classes; }
		}

		public bool IsWorkingAreaFolder
		{
			get { return IsInherit(WorkingAreaClasses.Folder); }
		}

		public bool IsWorkingAreaShortcut
		{
			get { return IsInherit(WorkingAreaClasses.Shortcut); }
		}

		public bool IsWorkingAreaDesktop
		{
			get { return IsInherit(WorkingAreaClasses.Desktop); }
		}
	}
}
