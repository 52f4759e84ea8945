/*
 * QueryAction that always reports itself as not visible. It passes the resource, validator mode
 * and arguments to the base unchanged.
 */
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class HiddenQueryAction : QueryAction
	{
		public HiddenQueryAction(string resource, SqlValidatorMode validatorMode = SqlValidatorMode.None, params string[] args)
			: base(resource, validatorMode, args)
		{
		}

		public override bool Visible => false;
	}
}
