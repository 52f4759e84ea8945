/*
 * Base class for the toolkit's setup actions. It adds a name, which ToString returns for display,
 * and a cancellation token that SetupActionGroup checks before running each child.
 */
using System.Threading;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public abstract class SetupAction : DatabaseAction
    {
        protected SetupAction() { }

        protected SetupAction( string name )
        {
            Name = name;
        }

        public virtual string Name { get; set; }

        public CancellationToken Token { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
