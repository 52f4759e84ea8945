/*
 * Names one state of a process procedure by its Guid inside a structure path. At the end of a path
 * it returns the state itself. Placed before a property element, such as the indirect executor
 * elements, it lets that element call GetStateForProperty to resolve the state. The state is
 * looked up from the parent value, which must hold a ProcessReferenceObject, through its storage
 * procedure's FindState. A display name taken from the state is written out by Serialize and read
 * back by Parse, so it survives a round trip.
 */
using System;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Path;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Macros.Path
{
	public sealed class StatePathElement : PathElement
	{
		public static readonly RegisterPathType PathType =
			new RegisterPathType(_key, Parse);

		/// <summary>
		/// The key ends with a colon; the serialized form is "State: &lt;guid&gt;", optionally
		/// followed by " DisplayName: &lt;name&gt;".
		/// </summary>
		private const String _key = "State:";

		public StatePathElement(StateObject state)
		{
			if (state == null)
			{
				throw new ArgumentNullException(nameof(state));
			}

			StateGuid = state.Guid;
			// The name is fixed here from the state's string form and is not refreshed if the
			// state is later renamed.
			Name = $"{SelroLia.DOCs.Resources.Strings.Texts.StateText}: {state}";
		}

		private StatePathElement(Guid stateGuid, String name)
		{
			StateGuid = stateGuid;
			Name = name;
		}

		public Guid StateGuid { get; }

		public override DefaultSupportedType DefaultType
		{
			get
			{
				return DefaultSupportedType.ReferenceObject;
			}
		}

		protected override String Serialize()
		{
			String result = $"{_key} {StateGuid}";

			if (!String.IsNullOrWhiteSpace(Name))
			{
				result += " DisplayName: " + Name;
			}

			return result;
		}

		protected override String GetDisplayName()
		{
			if (!String.IsNullOrWhiteSpace(Name))
			{
				return Name;
			}

			return SelroLia.DOCs.Resources.Strings.Texts.StateText + ": " + StateGuid.ToString();
		}

		private static PathElement Parse(String[] parts)
		{
			// The second part must parse as a Guid; a missing or malformed value rejects the token
			// with null.
			if (parts.Length < 2 || String.IsNullOrEmpty(parts[1]) || !Guid.TryParse(parts[1], out Guid stateGuid))
			{
				return null;
			}

			return new StatePathElement(stateGuid, GetDisplayNameFromParts(parts));
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			int elementIndex = context.Path.IndexOf(this);

			// If any element follows this one, the parent process value is passed on unchanged for
			// that element to use. For example, at index 1 in a three-element path, 3 >= 3 holds;
			// as the last element at index 2, 3 >= 4 fails and the state itself is returned.
			if (context.Path.Count >= elementIndex + 2)
			{
				return context.ParentValue;
			}

			StateObject state = GetState(context, out ProcessReferenceObject process);

			if (state != null)
			{
				return new ReferenceObjectValue(state);
			}

			return ObjectValue.Null;
		}

		private StateObject GetState(StructurePathContext context, out ProcessReferenceObject process)
		{
			process = null;

			// A non-object parent gives no state. The as cast also yields null for any reference
			// object that is not a process.
			if (!context.ParentValue.IsObject)
			{
				return null;
			}

			process = ((ReferenceObjectValue)context.ParentValue).Object as ProcessReferenceObject;

			return process?.StorageProcedure?.FindState(StateGuid);
		}

		internal static StateObject GetStateForProperty(StructurePathContext context, PathElement currentElement, out ProcessReferenceObject process)
		{
			process = null;
			int currentIndex = context.Path.IndexOf(currentElement);

			// An index below 1 means the element is first or absent from the path, so no State
			// element can precede it.
			if (currentIndex < 1)
			{
				return null;
			}

			return (context.Path[currentIndex - 1] as StatePathElement)?.GetState(context, out process);
		}

		public override Boolean IsEqual(PathElement pathElement)
		{
			// Equality compares only the state Guid; the display name is ignored.
			return pathElement is StatePathElement other && StateGuid == other.StateGuid;
		}
	}
}
