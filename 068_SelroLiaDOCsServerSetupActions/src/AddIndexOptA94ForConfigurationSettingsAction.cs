/*
 * Overrides only ActionComment; Run and all other behaviour come from SetupAction.
 */
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class AddIndexOptA94ForConfigurationSettingsAction : SetupAction
	{
		public override string ActionComment => Texts.CreateIndexOptA94ForConfigurationSettings;
	}
}
