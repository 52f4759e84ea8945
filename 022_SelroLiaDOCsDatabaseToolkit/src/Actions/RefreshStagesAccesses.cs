/*
 * Refreshes the cached stage access rights for object read access. The action is shown, and its
 * ToString returns text, only when a name was passed to the constructor.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class RefreshStagesAccesses : SetupAction
	{
		private string _name;

		public override bool Visible
		{
			get { return !string.IsNullOrEmpty( _name ); }
		}

		public override string ToString()
		{
			return _name;
		}

		public RefreshStagesAccesses( string name = null )
		{
			_name = name;
		}

		protected override void Run( DatabaseSession session )
		{
			AccessRightsCacheGateway.RefreshStages( Database, AccessCommandId.ObjectRead, false, true );
		}
	}
}
