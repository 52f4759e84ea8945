/*
 * Local application built from the same settings, reported as read-only and of the System type.
 */
namespace SelroLia.DOCs.Model.Plugins.Applications
{
	internal class SystemApplication : LocalApplication
	{
		internal SystemApplication(LocalAppSettings settings)
			: base(settings)
		{ }

		public override bool ReadOnly => true;

		public override ApplicationType Type => ApplicationType.System;
	}
}
