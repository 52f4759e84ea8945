/*
 * A working-area desktop is a folder that also holds a byte-array parameter, and it can delete
 * itself together with everything under it. The deletion walks the folder tree depth first.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	public class WorkingAreaDesktopObject : WorkingAreaFolder
	{
		internal WorkingAreaDesktopObject( WorkingAreaReference reference )
			: base( reference )
		{
		}

		public ByteArrayParameter UserPageData => (ByteArrayParameter) ParameterValues[ Fields.UserPageData ];

		private static class Fields
		{
			public static readonly Guid ControlsGroupName = new Guid( "3a8a36c7-2d1f-4223-a886-50224b6f5a4f" );
			public static readonly Guid UserPageData = new Guid( "7ada1a6f-c5de-46ce-af06-d3664cd648d3" );
		}

		/// <summary>
		/// Recurses into subfolders, deletes leaf children, and deletes each folder only after its
		/// contents. The children are copied to an array first, so the loop walks a fixed snapshot
		/// even if deleting changes Children.
		/// </summary>
		private void DeleteAllObjects( WorkingAreaFolder folder )
		{
			foreach( var child in folder.Children.ToArray() )
			{
				if( child is WorkingAreaFolder )
					DeleteAllObjects( child as WorkingAreaFolder );
				else
					child.Delete();
			}

			folder.Delete();
		}

		public void DeleteWithAllObjects()
		{
			DeleteAllObjects( this );
		}
	}
}
