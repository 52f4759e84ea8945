using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Load settings of the procedure's links.
	/// </summary>
	internal static class RelationLoadSettingsExtensions
	{
		/// <summary>
		/// Takes the linked objects of one link from the static (shared) reference of the linked
		/// reference, as LoadSettings.SetStaticReferences does for every link; a reference that is
		/// not static keeps the settings as they are.
		/// </summary>
		public static RelationLoadSettings TakeStaticReference( this RelationLoadSettings settings )
		{
			ReferenceInfo referenceInfo = settings.MasterGroup?.ReferenceInfo;

			if ( referenceInfo != null && referenceInfo.IsStatic )
				settings.StaticReference = referenceInfo.CreateReference();

			return settings;
		}
	}
}
