/*
 * A query action that runs its resource query like any other but is never shown.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class HiddenQueryAction : QueryAction
	{
		public HiddenQueryAction( string resource, params string[] parameters ) : base( resource, parameters )
		{
		}

		public override bool Visible => false;
	}
}
