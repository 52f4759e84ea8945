/*
 * Process event variant that reports UI support and shows a different icon, keeping the base
 * validation and IsAllow unchanged.
 */
using System;

namespace SelroLia.DOCs.Model.Processes.Events
{
	class UIProcessEvent : ProcessEvent
	{
		internal UIProcessEvent( string name, Guid guid, Guid classObjectGuid ) : base( name, guid, classObjectGuid )
		{
		}
		internal UIProcessEvent( string name, Guid guid, Guid[] classObjectGuids ) : base( name, guid, classObjectGuids )
		{
		}

		public override bool SupportUI
		{
			get
			{
				return true;
			}
		}
		public override IconImage GetIcon()
		{
			return IconImage.Get( "Execute_small" );
		}
	}
}
