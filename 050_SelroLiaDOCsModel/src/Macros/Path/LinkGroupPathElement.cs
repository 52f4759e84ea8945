/*
 * Describes one step of a macro structure path that goes from a reference object across a link
 * group or a one-to-many table, which it identifies by the group's Guid. The step is built from a
 * ParameterGroup or by Parse, which is registered under the "Link:" key through PathType.
 * Serialize writes tokens in the order Parse reads them back. GetValue finds the group on the
 * parent object's class and returns one linked object, a list of objects, or, for a table followed
 * by an object step, the table's link reference.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public class LinkGroupPathElement : PathElement
	{
		public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

		const string _key = "Link:";
		const string _isToManyKey = "IsToMany";
		const string _isLinkKey = "IsLink";

		public LinkGroupPathElement(ParameterGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// Only link groups and one-to-many tables are accepted; any other kind of group
			// throws.
			if (!group.IsLinkGroup && !group.IsTableOneToMany)
				throw new InvalidOperationException(nameof(group));

			LinkGuid = group.Guid;
			IsToMany = group.IsToManyRelation;
			IsLink = group.IsLinkGroup;
			Name = group.Name;

		}

		private LinkGroupPathElement(Guid linkGuid, bool isToMany, bool isLink, string name)
		{
			LinkGuid = linkGuid;
			IsToMany = isToMany;
			IsLink = isLink;
			Name = name;

		}

		public Guid LinkGuid { get; }
		public bool IsToMany { get; }
		public bool IsLink { get; }
		public override DefaultSupportedType DefaultType => IsToMany ? DefaultSupportedType.ReferenceObjectList : DefaultSupportedType.ReferenceObject;

		protected override string Serialize()
		{
			// Produces, e.g., "Link: <guid> IsToMany IsLink DisplayName: Orders"; each flag
			// appears only when it is true, and always in this order.
			string path = $"{_key} {LinkGuid}";
			if (IsToMany)
				path += $" {_isToManyKey}";

			if (IsLink)
				path += $" {_isLinkKey}";

			if (!string.IsNullOrWhiteSpace(Name))
				path += " " + DisplayNameKey + " " + Name;

			return path;
		}

		protected override string GetDisplayName()
		{
			string text = IsLink ? SelroLia.DOCs.Resources.Strings.Texts.Link : SelroLia.DOCs.Resources.Strings.Texts.ObjectsList;
			string name = string.IsNullOrWhiteSpace(this.Name) ? LinkGuid.ToString() : this.Name;

			return $"{text}: {name}";
		}

		static LinkGroupPathElement Parse(string[] parts)
		{
			int partsLength = parts.Length;
			if (partsLength < 2 || string.IsNullOrEmpty(parts[1]) || !Guid.TryParse(parts[1], out Guid linkGuid))
				return null;

			int currentIndex = 2;

			// Flags are positional. IsToMany can only be at index 2, and IsLink is looked for at
			// index 3 when IsToMany was found, otherwise at index 2, which matches the order
			// Serialize writes.
			bool isToMany = partsLength >= currentIndex + 1 && parts[currentIndex] == _isToManyKey;
			if (isToMany)
				currentIndex++;

			bool isLink = partsLength >= currentIndex + 1 && parts[currentIndex] == _isLinkKey;

			return new LinkGroupPathElement(linkGuid, isToMany, isLink, GetDisplayNameFromParts(parts));
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			// IndexOf goes through the Equals override, so it finds the first step with the same
			// LinkGuid; the step after it decides whether a table returns its link reference.
			int index = context.Path.IndexOf(this);
			bool linkedWithObject = context.Path.Count >= index + 2 && context.Path[index + 1] is ObjectPathElement;

			if (!context.ParentValue.IsObject)
				return ObjectValue.Null;

			ReferenceObject referenceObject = (context.ParentValue as ReferenceObjectValue).Object;
			ClassObject @class = referenceObject.Class;
			ParameterGroup parameterGroup;

			if (IsLink)
				parameterGroup = IsToMany ? @class.OneToManyLinks.Find(LinkGuid) : @class.OneToOneLinks.Find(LinkGuid);
			else
				parameterGroup = @class.OneToManyTables.Find(LinkGuid);

			if (parameterGroup == null)
				return ObjectValue.Null;

			// A table followed by an ObjectPathElement returns the table's link reference, so that
			// next step can find its object by Guid inside it.
			if (!IsLink && linkedWithObject)
				return new ObjectValue<Reference>(referenceObject.Links.ToMany[parameterGroup].LinkReference);

			if (IsToMany)
				return new ListObjectValueCollection(referenceObject.GetObjects(parameterGroup).Select(ro => new ReferenceObjectValue(ro)).ToList<ObjectValue>());

			ReferenceObject linkedReferenceObject = referenceObject.GetObject(parameterGroup);
			return linkedReferenceObject != null ? new ReferenceObjectValue(linkedReferenceObject) : ObjectValue.Null;
		}

		public override bool IsEqual(PathElement pathElement)
		{
			return (pathElement is LinkGroupPathElement pe) && LinkGuid == pe.LinkGuid;
		}
	}
}
