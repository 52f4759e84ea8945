/*
 * A folder in the working-area tree that creates shortcut objects inside itself. Each Create
 * method returns null when its input is null or invalid, or when the shortcut class is missing.
 * Otherwise it creates a WorkingAreaShortcut under this folder, fills the fields for that kind of
 * target, sets ObjectType to the matching shortcut constant and commits with EndChanges. The
 * folder's own ObjectType holds one of the two folder-type constants, and WorkingAreaShortcut
 * switches it on save and delete.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.WorkingPages;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.WorkingAreas
{
	public class WorkingAreaFolder : WorkingAreaReferenceObject
	{
		/// <summary>
		/// Default folder type; WorkingAreaShortcut.OnDelete restores it once no sibling shortcut
		/// needs a tree of children.
		/// </summary>
		internal const int FolderTypeStandart = 0;
		/// <summary>
		/// Set by WorkingAreaShortcut.OnSave when a shortcut to a reference or to a container
		/// object is placed in this folder.
		/// </summary>
		internal const int FolderTypeTreeChildren = 1;

		internal WorkingAreaFolder( WorkingAreaReference reference )
			: base( reference )
		{
		}

		public bool IsFolderTypeTreeChildren => ObjectType.Value == FolderTypeTreeChildren;

		public WorkingAreaShortcut CreateShortcutToReference( Reference reference )
		{
			if( reference == null )
				return null;

			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if( waClass != null )
			{
				result = Reference.CreateReferenceObject( this, waClass ) as WorkingAreaShortcut;

				if( result != null )
				{
					// The shortcut shows the reference's display text and a copy of its icon. It
					// stores the reference's parameter-group Guid, which the shortcut's
					// LinkedReference later resolves through the reference catalog.
					result.Name.Value = reference.ToString();

					if( reference.Icon != null )
						result.Icon.Value = (IconImage) reference.Icon.Clone();

					result.ReferenceGuid.Value = reference.ParameterGroup.Guid;

					result.ObjectType.Value = WorkingAreaShortcut.ObjectTypeToReference;

					result.EndChanges();
				}
			}

			return result;
		}

		/// <summary>
		/// Any positive windowType is stored unchanged as the shortcut's ObjectType; zero or
		/// negative values return null without creating anything.
		/// </summary>
		public WorkingAreaShortcut CreateShortcutToWindow( int windowType, string windowName, IconImage windowIcon )
		{
			if (windowType <= 0)
				return null;
			
			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if (waClass != null)
			{
				result = Reference.CreateReferenceObject(this, waClass) as WorkingAreaShortcut;
				if (result != null)
				{
					result.Name.Value = windowName;
					// Goes through WorkingAreaIcon, which for a shortcut writes into the Icon
					// parameter.
					if (windowIcon != null)
						result.WorkingAreaIcon = (IconImage) windowIcon.Clone();

					result.ObjectType.Value = windowType;

					result.EndChanges();
				}
			}
			
			return result;
		}


		public WorkingAreaShortcut CreateShortcutToReferenceObject( ReferenceObject referenceObject )
		{
			if( referenceObject == null )
				return null;

			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if( waClass != null )
			{
				result = Reference.CreateReferenceObject( this, waClass ) as WorkingAreaShortcut;

				if( result != null )
				{
					result.Name.Value = referenceObject.ToString();

					if( referenceObject.Class.Icon != null )
						result.Icon.Value = (IconImage) referenceObject.Class.Icon.Clone();

					result.ReferenceGuid.Value = referenceObject.Reference.ParameterGroup.Guid;

					// ObjectType must be set before ReferenceObjectLink is read, because that
					// property returns null for any other shortcut type.
					result.ObjectType.Value = WorkingAreaShortcut.ObjectTypeToReferenceObject;

					if ( result.ReferenceObjectLink != null )
					{
						result.ReferenceObjectLink.AddLinkedObject( referenceObject );
						result.EndChanges();
					}
					else
					{
						// Without a link the target cannot be recorded, so the pending object is
						// discarded and null is returned.
						result.CancelChanges();
						result = null;
					}
				}
			}

			return result;
		}
		
		public WorkingAreaShortcut CreateShortcutToMacros( Macro macros, string macrosName )
		{
			if( macros == null )
				return null;

			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if( waClass != null )
			{
				result = Reference.CreateReferenceObject( this, waClass ) as WorkingAreaShortcut;

				if( result != null )
				{
					result.Name.Value = macros.Name.ToString();

					if( macros.Class.Icon != null )
						result.Icon.Value = (IconImage) macros.Class.Icon.Clone();

					// ObjectType is set before MacrosGuid, whose getter throws unless the shortcut
					// is already of the macros type.
					result.ObjectType.Value = WorkingAreaShortcut.ObjectTypeToMacros;
					result.MacrosGuid.Value = macros.SystemFields.Guid;
					result.MacrosName.Value = macrosName;

					result.EndChanges();
				}
			}

			return result;
		}

		public WorkingAreaShortcut CreateShortcutToSearchQuery( SearchQueryObject searchQuery )
		{
			if( searchQuery == null )
				return null;

			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if( waClass != null )
			{
				result = Reference.CreateReferenceObject( this, waClass ) as WorkingAreaShortcut;

				if( result != null )
				{
					result.Name.Value = searchQuery.ToString();

					if( searchQuery.Class.Icon != null )
						result.Icon.Value = (IconImage) searchQuery.Class.Icon.Clone();

					result.ObjectType.Value = WorkingAreaShortcut.ObjectTypeToSearchQuery;
					// Search-query shortcuts point at the fixed
					// SystemParameterGroups.SearchQueries group rather than at a group taken from
					// the query.
					result.ReferenceGuid.Value = SystemParameterGroups.SearchQueries;
					result.ReferenceObjectLink.AddLinkedObject( searchQuery );

					result.EndChanges();
				}
			}

			return result;
		}

		public WorkingAreaShortcut CreateShortcutToWorkPage( WorkingPage workingPage )
		{
			if( workingPage == null )
				return null;

			WorkingAreaShortcut result = null;

			var waClass = Reference.Classes.GetWorkingAreaShortcutClass();

			if( waClass != null )
			{
				result = Reference.CreateReferenceObject( this, waClass ) as WorkingAreaShortcut;

				if( result != null )
				{
					result.Name.Value = workingPage.Name.ToString();

					if ( workingPage.Icon != null )
						result.Icon.Value = (IconImage) workingPage.Icon.Clone();

					// ObjectType is set before WorkPageGuid, whose getter throws unless the
					// shortcut is of the work-page type.
					result.ObjectType.Value = WorkingAreaShortcut.ObjectTypeToWorkPage;
					result.WorkPageGuid.Value = workingPage.Guid;

					result.EndChanges();
				}
			}

			return result;

		}
	}
}
