/*
 * A named-pipe binding whose constructors both apply Optimize, with no DOCs encoder wrapping.
 */
using System.ServiceModel;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
	public class DOCsNetNamedPipeBinding : NetNamedPipeBinding
	{
		public DOCsNetNamedPipeBinding()
		{
			this.Optimize();
		}

		public DOCsNetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
			: base(securityMode)
		{
			this.Optimize();
		}
	}
}
