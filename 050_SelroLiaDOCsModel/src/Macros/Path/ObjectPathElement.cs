/*
 * Path step that selects one reference object by Guid, either inside a whole reference or among
 * the children of a parent object. Under a complex hierarchy the child is reached through a
 * hierarchy link, so that link's Guid is kept as well. Both Guids take part in serialization,
 * parsing and equality. GetValue's first branch handles parents that are a Reference, such as the
 * link reference a LinkGroupPathElement returns for a table.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public class ObjectPathElement : PathElement
	{
		public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

		const string _key = "Object:";
		const string _hierarchyLinkKey = "HierarchyLink:";

		/// <summary>
		/// When built from a plain object, HierarchyLinkGuid stays Guid.Empty and is left out of
		/// the serialized path.
		/// </summary>
		public ObjectPathElement(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			ReferenceObjectGuid = referenceObject.Guid;
			Name = referenceObject.ToString();
		}

		public ObjectPathElement(ComplexHierarchyLink hierarchyLink)
		{
			if (hierarchyLink == null)
				throw new ArgumentNullException(nameof(hierarchyLink));

			ReferenceObjectGuid = hierarchyLink.ChildObject.Guid;
			HierarchyLinkGuid = hierarchyLink.Guid;
			Name = hierarchyLink.ChildObject.ToString();
		}
		protected ObjectPathElement(Guid referenceObjectGuid, Guid hierarchyLinkGuid, string name)
		{
			ReferenceObjectGuid = referenceObjectGuid;
			HierarchyLinkGuid = hierarchyLinkGuid;
			Name = name;
		}

		public Guid ReferenceObjectGuid { get; }
		public Guid HierarchyLinkGuid { get; }
		public override DefaultSupportedType DefaultType => DefaultSupportedType.ReferenceObject;

		protected override string Serialize()
		{
			// Produces, e.g., "Object: <guid> HierarchyLink: <guid> DisplayName: Part 1"; the
			// hierarchy link part appears only when its Guid is not empty.
			string path = $"{_key} {ReferenceObjectGuid}";
			if (HierarchyLinkGuid != Guid.Empty)
				path += $" {_hierarchyLinkKey} {HierarchyLinkGuid}";

			if (!string.IsNullOrWhiteSpace(Name))
				path += $" {DisplayNameKey} {Name}";

			return path;
		}

		protected override string GetDisplayName()
		{
			if (!string.IsNullOrWhiteSpace(Name))
				return Name;

			return $"{SelroLia.DOCs.Resources.Strings.Texts.ObjectCaption}: {ReferenceObjectGuid}";
		}

		static ObjectPathElement Parse(string[] parts)
		{
			int partsLength = parts.Length;

			if (partsLength < 2 || string.IsNullOrEmpty(parts[1]))
				return null;

			Guid hierarchyLinkGuid = Guid.Empty;
			if (!Guid.TryParse(parts[1], out Guid referenceObjectGuid))
				return null;

			// The hierarchy link is optional. If "HierarchyLink:" is at index 2 with a token after
			// it, that token must parse as a Guid or the whole element fails. With fewer than four
			// parts the Guid stays Guid.Empty.
			if (partsLength >= 4 && parts[2] == _hierarchyLinkKey && !Guid.TryParse(parts[3], out hierarchyLinkGuid))
				return null;

			return new ObjectPathElement(referenceObjectGuid, hierarchyLinkGuid, GetDisplayNameFromParts(parts));
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			Reference reference = context.ParentValue.Value as Reference;
			if (reference != null)
			{
				ReferenceObject referenceObject = reference.Find(ReferenceObjectGuid);
				return referenceObject != null ? new ReferenceObjectValue(referenceObject) : ObjectValue.Null;
			}

			if (context.ParentValue.IsObject)
			{
				ReferenceObject referenceObject = ((ReferenceObjectValue)context.ParentValue).Object;
				ReferenceHierarchyType hierarchyType = referenceObject.Reference.ParameterGroup.HierarchyType;

				// A simple hierarchy matches a child by ReferenceObjectGuid; a complex one matches
				// by HierarchyLinkGuid and keeps the link in the value. Any other hierarchy type
				// falls through to ObjectValue.Null.
				switch (hierarchyType)
				{
					case ReferenceHierarchyType.Simple:

						ReferenceObject simpleLink = referenceObject.Children.FirstOrDefault(ro => ro.Guid == ReferenceObjectGuid);

						return simpleLink != null ? new ReferenceObjectValue(simpleLink) : ObjectValue.Null;
					case ReferenceHierarchyType.Complex:

						ComplexHierarchyLink complexLink = referenceObject.Children.GetHierarchyLinks().FirstOrDefault(hl => hl.Guid == HierarchyLinkGuid);

						return complexLink != null ? new ReferenceObjectValue(complexLink.ChildObject, complexLink) : ObjectValue.Null;
				}
			}

			return ObjectValue.Null;
		}
		/// <summary>
		/// Answers true only when the parent is an ObjectPathElement; every other parent keeps the
		/// base answer of false.
		/// </summary>
		public override bool NeedReplaceParentOnAdd(PathElement parent) => parent is ObjectPathElement;

		public override bool IsEqual(PathElement pathElement)
		{
			return pathElement is ObjectPathElement pe && ReferenceObjectGuid == pe.ReferenceObjectGuid && HierarchyLinkGuid == pe.HierarchyLinkGuid;
		}
	}
}
