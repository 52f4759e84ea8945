/*
 * Looks up a class by name within a reference, first among the reference's own classes, then
 * through its one-to-many tables. Every table at one nesting level is searched before the search
 * descends into nested tables.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Server;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
	public static class ClassObjectHelper
	{
		#region Classes

		public static ClassObject FindClass( ServerConnection connection, string referenceName, string className )
		{
			return FindClass( ReferenceHelper.Find( connection, referenceName ), className );
		}

		public static ClassObject FindClass( ReferenceInfo referenceInfo, string className )
		{
			var classObject = referenceInfo.Classes.Find( className );
			if ( classObject == null )
			{
				classObject = GetClass( referenceInfo.Description.OneToManyTables, className );
			}

			return classObject;
		}

		/// <summary>
		/// Returns null when no table at any depth contains the class.
		/// </summary>
		static ClassObject GetClass( ParameterGroupCollection groups, string className )
		{
			ClassObject classObject = null;
			foreach ( var group in groups )
			{
				classObject = group.Classes.Find( className );
				if ( classObject != null )
					break;
			}

			if ( classObject == null )
			{
				foreach ( var group in groups )
				{
					classObject = GetClass( group.OneToManyTables, className );
					if ( classObject != null )
						break;
				}
			}

			return classObject;
		}

		#endregion
	}
}
