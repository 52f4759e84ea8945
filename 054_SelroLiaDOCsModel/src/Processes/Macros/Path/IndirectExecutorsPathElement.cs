/*
 * Resolves every indirect executor of the state named by the preceding State path element and
 * returns them as a list of reference values. The state is found the same way as in the
 * single-executor element, through StatePathElement.GetStateForProperty. It needs an event macro
 * context. Note that its registered key, "StateIndirectExecutors", differs from the single
 * element's key.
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
	public sealed class IndirectExecutorsPathElement : PathElement
	{
		public static readonly RegisterPathType PathType =
			new RegisterPathType("StateIndirectExecutors", Parse);

		private const String _key = "StateIndirectExecutors";

		public IndirectExecutorsPathElement()
		{

		}

		public override DefaultSupportedType DefaultType
		{
			get
			{
				return DefaultSupportedType.ReferenceObjectList;
			}
		}

		protected override String Serialize()
		{
			return _key;
		}

		protected override String GetDisplayName()
		{
			return Texts.StateExecutorsText;
		}

		private static PathElement Parse(String[] parts)
		{
			// Any argument after the key rejects the token with null.
			if (parts.Length == 1)
			{
				return new IndirectExecutorsPathElement();
			}
			return null;
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			StateObject state = StatePathElement.GetStateForProperty(context, this, out ProcessReferenceObject process);

			// A missing state or a non-event context yields ObjectValue.Null rather than an empty
			// list.
			if (state is null || context.MacroContext is not EventContext eventContext)
			{
				return ObjectValue.Null;
			}

			var executors = IndirectExecutorsManager.GetExecutors(state, eventContext);

			// Each user is wrapped in its own ReferenceObjectValue. A state with no executors
			// gives an empty list, not ObjectValue.Null.
			return new ListObjectValueCollection(executors.ToArray().Select(ro => new ReferenceObjectValue(ro)).ToList<ObjectValue>());
		}

		public override Boolean IsEqual(PathElement pathElement)
		{
			return pathElement is IndirectExecutorsPathElement;
		}
	}
}
