/*
 * Resolves a single user: the last indirect executor of the state named by the State path element
 * just before this one. GetValue finds that state through StatePathElement.GetStateForProperty,
 * which reads the parent process value. It only works under an event macro context, and otherwise
 * returns ObjectValue.Null. Parse and Serialize use the same key the type is registered under.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Macros.Path
{
	public sealed class IndirectExecutorPathElement : PathElement
	{
		public static readonly RegisterPathType PathType =
		new RegisterPathType("IndirectExecutor", Parse);

		private const String _key = "IndirectExecutor";

		public IndirectExecutorPathElement()
		{

		}

		public override DefaultSupportedType DefaultType
		{
			get
			{
				return DefaultSupportedType.ReferenceObject;
			}
		}

		protected override String Serialize()
		{
			return _key;
		}

		protected override String GetDisplayName()
		{
			return Texts.StateExecutorText;
		}

		private static PathElement Parse(String[] parts)
		{
			// Only the bare key is accepted; any extra part makes Parse return null, so the token
			// is not recognised as this element.
			if (parts.Length == 1)
			{
				return new IndirectExecutorPathElement();
			}
			return null;
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{

			// The previous path element must be a StatePathElement, or no state is found; the
			// returned process is not used here.
			StateObject state = StatePathElement.GetStateForProperty(context, this, out ProcessReferenceObject process);

			if (state is null || context.MacroContext is not EventContext eventContext)
			{
				return ObjectValue.Null;
			}

			// LastOrDefault takes the final executor in the manager's order; an empty result falls
			// through to ObjectValue.Null.
			User executor = IndirectExecutorsManager.GetExecutors(state, eventContext).LastOrDefault();

			if (executor != null)
				return new ReferenceObjectValue(executor);

			return ObjectValue.Null;
		}

		public override Boolean IsEqual(PathElement pathElement)
		{
			return pathElement is IndirectExecutorPathElement;
		}
	}
}
