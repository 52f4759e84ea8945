/*
 * Base for setup steps that adds a display Name and a cancellation token. ToString prefers
 * ActionComment and falls back to Name.
 */
using System.Threading;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public abstract class SetupAction : DatabaseAction
	{
		protected SetupAction() { }

		protected SetupAction(string name)
		{
			Name = name;
		}

		/// <summary>
		/// SetupActionGroup checks this token before starting each child.
		/// </summary>
		public CancellationToken Token { get; set; }

		public virtual string Name { get; set; }

		public override string ToString()
		{
			if (string.IsNullOrEmpty(ActionComment))
			{
				return Name;
			}
			return ActionComment;
		}
	}
}
