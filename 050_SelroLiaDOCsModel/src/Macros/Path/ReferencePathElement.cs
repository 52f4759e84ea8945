/*
 * Root step of a macro structure path that opens a reference by its Guid, optionally in prototype
 * mode. IsRoot is true and CanReturnValue is false. GetValue turns a macro context, a server
 * connection or a workflow activity context into a Reference through the server's reference
 * catalog. When the parent is already a reference object, the step only checks that the object
 * belongs to this reference and passes it through. Serialize and Parse use the "Reference:" key
 * with an optional "PrototypeMode" flag.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public class ReferencePathElement : PathElement
	{
		const string _key = "Reference:";
		const string _prototypeModeKey = "PrototypeMode";

		public ReferencePathElement(Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			ReferenceGuid = reference.ParameterGroup.ReferenceInfo.Guid;
			// Prototype mode is copied from the reference rather than passed in.
			PrototypeMode = reference.PrototypeMode;
			Name = reference.Name;
		}

		public ReferencePathElement(ReferenceInfo referenceInfo, bool prototypeMode = false)
		{
			if (referenceInfo == null)
				throw new ArgumentNullException(nameof(referenceInfo));

			ReferenceGuid = referenceInfo.Guid;
			PrototypeMode = prototypeMode;
			Name = referenceInfo.Name;
		}
		public ReferencePathElement(ParameterGroup referenceGroup, bool prototypeMode = false)
		{
			if (referenceGroup == null)
				throw new ArgumentNullException(nameof(referenceGroup));

			// Only a group that is itself a reference is accepted.
			if (!referenceGroup.IsReference)
				throw new InvalidOperationException(nameof(referenceGroup));

			ReferenceGuid = referenceGroup.Guid;
			PrototypeMode = prototypeMode;
			Name = referenceGroup.Name;
		}

		private ReferencePathElement(Guid referenceGuid, bool prototypeMode, string name)
		{
			ReferenceGuid = referenceGuid;
			PrototypeMode = prototypeMode;
			Name = name;
		}
		public Guid ReferenceGuid { get; }
		public bool PrototypeMode { get; }
		internal override bool IsRoot => true;
		internal override bool CanReturnValue => false;

		public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

		protected override string Serialize()
		{
			string path = $"{_key} {ReferenceGuid}";
			if (PrototypeMode)
				path += $" {_prototypeModeKey}";

			if (!string.IsNullOrWhiteSpace(Name))
				path += " " + DisplayNameKey + " " + Name;

			return path;
		}

		protected override string GetDisplayName()
		{
			var name = string.IsNullOrWhiteSpace(this.Name) ? ReferenceGuid.ToString() : this.Name;

			return $"{Texts.Reference}: {name}";
		}

		static ReferencePathElement Parse(string[] parts)
		{
			int partsLength = parts.Length;
			if (partsLength < 2 || string.IsNullOrEmpty(parts[1]) || !Guid.TryParse(parts[1], out Guid referenceGuid))
				return null;

			// PrototypeMode is recognised only at index 2, where Serialize puts it, e.g.
			// "Reference: <guid> PrototypeMode DisplayName: Parts".
			bool prototypeMode = partsLength > 2 && parts[2] == _prototypeModeKey;

			return new ReferencePathElement(referenceGuid, prototypeMode, GetDisplayNameFromParts(parts));
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			var parentGetterValue = context.ParentValue.Value;

			ServerConnection connection = null;
			switch (parentGetterValue)
			{
				case MacroContext macroContext:
					connection = macroContext.Connection;
					break;
				case ServerConnection serverConnection:
					connection = serverConnection;
					break;
				case ActivityContext activityContext:
					connection = activityContext.GetConnection();
					break;
				default:
					// Any other parent value that is an object passes through unchanged if its
					// reference's group Guid equals ReferenceGuid, and gives Null otherwise;
					// parents that are not objects fall to Null below.
					if (context.ParentValue.IsObject)
						return ((ReferenceObjectValue)context.ParentValue).Object.Reference.ParameterGroup.Guid == ReferenceGuid ? context.ParentValue : ObjectValue.Null;
					break;
			}

			if (connection != null)
			{
				ReferenceInfo referenceInfo = connection.ReferenceCatalog.Find(ReferenceGuid);
				// A reference that is missing from the catalog or not in Normal activity status
				// yields ObjectValue.Null; otherwise CreateReference is called on each evaluation
				// with PrototypeMode.
				if (referenceInfo != null && referenceInfo.ActivityStatus == GroupActivityStatus.Normal)
					return new ObjectValue<Reference>(referenceInfo.CreateReference(PrototypeMode));
			}

			return ObjectValue.Null;
		}

		public override bool IsEqual(PathElement pathElement)
		{
			// The same reference opened with and without prototype mode counts as two different
			// steps.
			return pathElement is ReferencePathElement pe && ReferenceGuid == pe.ReferenceGuid && PrototypeMode == pe.PrototypeMode;
		}
	}
}
