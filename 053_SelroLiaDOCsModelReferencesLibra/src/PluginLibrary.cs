/*
 * Plugin entry point that registers factories for the library, restrictive-lists and usage-rules
 * references in the reference catalog, each under its reference's ReferenceId. The two
 * visual-representation hooks do nothing.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class PluginLibrary : IPluginLibrary
	{
		void IPluginLibrary.RegisterPlugin()
		{
			// The flag is static, so a second call from any instance returns before registering
			// the factories again.
			if (_isRegistered)
			{
				return;
			}

			_isRegistered = true;

			ReferenceCatalog.RegisterSpecialReference(LibraryReference.ReferenceId, new LibraryReference.Factory());
			ReferenceCatalog.RegisterSpecialReference(RestrictiveListsReference.ReferenceId, new RestrictiveListsReference.Factory());
			ReferenceCatalog.RegisterSpecialReference(LibraryElementsUsageRulesReference.ReferenceId, new LibraryElementsUsageRulesReference.Factory());
		}

		void IPluginLibrary.OnCreatingReferenceVisualRepresentation(Reference reference, IModelVisualRepresentation VisualRepresentation)
		{
		}

		void IPluginLibrary.OnCreatingVisualRepresentation(IModelVisualRepresentation VisualRepresentation)
		{

		}

		private static bool _isRegistered;
	}
}
