/*
 * Represents one link step in a search path over a reference, which may be a plain to-one or
 * to-many link, a link to a complex hierarchy, a link to any reference, or a search-query link. It
 * decides which child items and comparison operators the step offers, and it checks, serializes,
 * parses and converts the values that terms on this step compare against. While evaluating, it
 * follows the link from the current object and hands the linked object to the next path item,
 * Path[index + 1], for GetValue, IsLoaded and Match. Most decisions branch first on
 * Group.IsAnyReferenceLink, because linked objects there may come from any reference and so carry
 * only system parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    public class LinkPathItem : GroupPathItem
    {
        /// <summary>
        /// Attaches the link step under an existing group item; Clone and FindCopyInParent use this
        /// form.
        /// </summary>
        internal LinkPathItem(GroupPathItem parent, ParameterGroup link)
            : base(parent, link)
        {
        }

        /// <summary>
        /// Creates the link step directly on a ReferencePath rather than under a parent item.
        /// </summary>
        internal LinkPathItem(ReferencePath path, ParameterGroup group)
            : base(path, group)
        {
        }

        /// <summary>
        /// Any-reference links expose only the system-parameters child. Other links list the
        /// children of the slave group, or of Group itself when it is not a link group.
        /// </summary>
        protected override List<PathItem> GetItems()
        {
            if (Group.IsAnyReferenceLink)
            {
                return new List<PathItem>(1)
                {
                    new SystemParametersPathItem(this),
                };
            }

            return GetItems(this, Group.IsLinkGroup ? Group.SlaveGroup : Group);
        }

		/// <summary>
		/// Mirrors GetItems for a single requested child. On any-reference links, only the
		/// SystemParameters marker, or a system ParameterInfo whose Guid exists in
		/// Group.Parameters, produces a child; any other request returns null.
		/// </summary>
		protected override PathItem TryCreateChildItem(Object searchParameter)
        {
            if (Group.IsAnyReferenceLink)
            {
                if (searchParameter is PathItemType itemType && itemType == PathItemType.SystemParameters)
                {
                    return new SystemParametersPathItem(this);
                }
                else if (searchParameter is ParameterInfo parameter && parameter.IsSystem)
                {
                    // The child is built from the group's own ParameterInfo found by Guid, not
                    // from the instance passed in; a Guid unknown to the group yields no child.
                    var info = Group.Parameters.Find(parameter.Guid);
                    if (info == null)
                    {
                        return null;
                    }

                    return new ParameterPathItem(this, info);
                }

                return null;
            }

            return TryCreateChildItem(searchParameter, this, Group.IsLinkGroup ? Group.SlaveGroup : Group);
        }

        /// <summary>
        /// Every link offers these six operators. The four user operators are added only for
        /// non-any-reference links whose slave group Guid is SystemParameterGroups.Users.
        /// </summary>
        protected override List<ComparisonOperator> GetOperators()
        {
            var result = new List<ComparisonOperator>()
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,
                ComparisonOperator.IsNull,
                ComparisonOperator.IsNotNull,
                ComparisonOperator.IsOneOf,
                ComparisonOperator.IsNotOneOf,
            };

            if (!Group.IsAnyReferenceLink &&
                Group.SlaveGroup != null && Group.SlaveGroup.Guid == SystemParameterGroups.Users)
            {
                result.Add(ComparisonOperator.IsCurrentUser);
                result.Add(ComparisonOperator.IsNotCurrentUser);
                result.Add(ComparisonOperator.IsIncludedInGroup);
                result.Add(ComparisonOperator.IsNotIncludedInGroup);
            }

            return result;
        }

        /// <summary>
        /// Public checks always start with collection checking on, so a value-list operator gets
        /// its list unpacked once.
        /// </summary>
        internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            return IsValidTermValue(value, term, throwOnError, true);
        }

        /// <summary>
        /// checkCollection is false when validating list elements, so each element is judged as a
        /// single value and nested lists are not unpacked again.
        /// </summary>
        private bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError, bool checkCollection)
        {
            // Formulas and paths are accepted before any type check, whatever the operator.
            var isFormula = value is FormulaMacro;
            var isPath = value is ReferencePath;
            if (isFormula || isPath)
            {
                return true;
            }

            if (checkCollection)
            {
                // For an operator with RequireValueList, a string is rejected even though it is
                // IEnumerable. For example, IsOneOf with "abc" fails here, while a list of two
                // objects has each object checked in turn. The first bad element stops the loop,
                // and an empty list passes.
                if (term.Operator.RequireValueList)
                {
                    if (!(value is IEnumerable) || value is string)
                    {
                        if (throwOnError)
                        {
                            throw new TermGroupItemNotValidException(
                                String.Format(Messages.UnxepectedValueTypeForValueListOperatorError, value, Name, term.Operator, String.Empty),
                                term);
                        }

                        return false;
                    }

                    foreach (var item in (IEnumerable)value)
                    {
                        if (!IsValidTermValue(item, term, throwOnError, false))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            // A null value, or a null element inside a value list, is accepted.
            if (value == null)
            {
                return true;
            }

            // Расширенный поиск по связям к связанным справочникам
            if (value is ReferenceObject obj)
            {
                // An object is accepted if its reference's parameter group is the slave group. For
                // any-reference links, an object from any reference group is accepted.
                if (obj.Reference.ParameterGroup == Group.SlaveGroup ||
                    Group.IsAnyReferenceLink && obj.Reference.ParameterGroup.IsReference)
                {
                    return true;
                }

                if (throwOnError)
                {
                    throw new TermGroupItemNotValidException(
                        String.Format(Messages.ObjectNotBelongsToReference, value, Group.SlaveGroup),
                        term);
                }

                return false;
            }

            // Any other value type, such as a plain number or Guid, is rejected.
            if (throwOnError)
            {
                throw new TermGroupItemNotValidException(
                    String.Format(Messages.ValueNotSupport, value),
                    term);
            }

            return false;
        }

        /// <summary>
        /// Produces the form sent to the server. For any-reference links, an object with reference
        /// Id 12 and object Id 345 becomes the string "{12/345}", and every other value becomes
        /// null. For other links, an object becomes its Id, a path is passed through unchanged, and
        /// anything else, formulas included, becomes null.
        /// </summary>
        internal override object GetServerTermValue(object value)
        {
            if (Group != null && Group.IsAnyReferenceLink)
            {
                if (value is ReferenceObject parameterObject)
                {
                    return $"{{{parameterObject.Reference.Id}/{parameterObject.Id}}}";
                }

                return null;
            }

            switch (value)
            {
                case ReferenceObject obj:
                    return obj.Id;
                case ReferencePath referencePath:
                    return value;
            }

            return null;
        }

        internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            if (value == null)
            {
                return null;
            }

            // Any non-null value must be a ReferenceObject here, since any other type fails the
            // cast.
            var item = (ReferenceObject)value;
            // Any-reference values carry their reference as well, as "referenceName,objectName" in
            // Name mode or "groupGuid,objectGuid" otherwise; ParseTermValue reads the Guid form
            // back.
            if (Group.IsAnyReferenceLink)
            {
                if (mode == ObjectSerializationMode.Name)
                {
                    return $"{item.Reference.ToString()},{item.ToString()}";
                }

                return $"{item.Reference.ParameterGroup.Guid.ToString()},{item.Guid.ToString()}";
            }

            if (mode == ObjectSerializationMode.Name)
            {
                return item.ToString();
            }

            return item.Guid.ToString();
        }

        /// <summary>
        /// Empty or null text parses to null rather than failing.
        /// </summary>
        internal override object ParseTermValue(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            if (Group.IsAnyReferenceLink)
            {
                // Any-reference text must split into exactly two comma-separated parts. Both must
                // be Guids, and the first must name a reference in the catalog; any failure
                // returns null instead of throwing.
                var parts = value.Split(',');
                if (parts == null || parts.Length != 2)
                {
                    return null;
                }

                if (Guid.TryParse(parts[0], out Guid groupGuid))
                {
                    var info = Group.Connection.ReferenceCatalog.Find(groupGuid);
                    if (info != null && Guid.TryParse(parts[1], out Guid guid))
                    {
                        var reference = info.CreateReference();
                        // Configuration-driven load settings are turned off on the freshly created
                        // reference before the lookup.
                        reference.LoadSettings.UseConfigurationSettings = false;
                        return reference.Find(guid);
                    }
                }

                return null;
            }

            // For other links the object is looked up in the slave group's reference, so a null
            // SlaveGroup is not expected on this path.
            var r = Group.SlaveGroup.ReferenceInfo.CreateReference();
            r.LoadSettings.UseConfigurationSettings = false;

            // Guid text is treated as an object Guid. Any other text is matched against the slave
            // group's default visible parameter, which is how Name-mode serialized values are read
            // back.
            if (Guid.TryParse(value, out Guid parameterGuid))
            {
                return r.Find(parameterGuid);
            }

            return r.FindOne(Group.SlaveGroup.DefaultVisibleParameter, value);
        }

        public override PathItemType Type => PathItemType.Link;

        public override bool UseLinkSeparator => true;

        /// <summary>
        /// Search-query links cannot be used as search conditions; every other link kind reports
        /// Supported.
        /// </summary>
        public override SupportSearchTypes SupportSearchType => Group.IsSearchQueryLink ? SupportSearchTypes.NotSupported : SupportSearchTypes.Supported;

        public bool Swapped => Group.Swapped;

        protected override PathItem Clone(PathItem parent)
        {
            var result = new LinkPathItem((GroupPathItem)parent, Group);
            CopyTo(result);
            return result;
        }

        /// <summary>
        /// After the base fills the field, non-any-reference links append the slave group Id to
        /// PathToParameter. When the path's current item is this link, ParameterId is set to -2.
        /// </summary>
        internal override void AddToSearchField(SearchField searchField)
        {
            base.AddToSearchField(searchField);

            if (!Group.IsAnyReferenceLink)
            {
                searchField.PathToParameter.Add(Group.SlaveGroup.Id);
            }

            if (Path.CurrentItem == this)
            {
                 searchField.ParameterId = -2;
            }
        }

        /// <summary>
        /// Only ManyToOne and OneToMany count as one-to-many; every other link type returns false.
        /// </summary>
        public override bool IsOneToMany()
        {
            // Links to complex hierarchies carry the same link kinds in this version (no separate
            // ManyToComplexHierarchy/ParentToMany members).
            return Group.LinkType == LinkType.ManyToOne || Group.LinkType == LinkType.OneToMany;
        }

        /// <summary>
        /// When the master group is a hierarchy table, links are stored on the ComplexHierarchyLink
        /// rather than on the object. Casting both to DesktopObject lets one Links lookup serve
        /// either case, and a null source gives a null result.
        /// </summary>
        private OneToOneLink FindToOneLink(ReferenceObject @object, ComplexHierarchyLink link)
        {
            var desktopObject = !Group.MasterGroup.IsHierarchyTable ? (DesktopObject)@object : link;
            return desktopObject?.Links.FindToOneLink(Group);
        }

        private OneToOneLinkToComplexHierarchy FindToOneToHierarchyLink(ReferenceObject @object, ComplexHierarchyLink link)
        {
            var desktopObject = !Group.MasterGroup.IsHierarchyTable ? (DesktopObject)@object : link;
            return desktopObject?.Links.FindToOneToComplexHierarchyLink(Group);
        }

        /// <summary>
        /// Tries a plain to-one link first, then a to-one link into a complex hierarchy. A plain
        /// link gives (object, null); a hierarchy link gives its child object together with the
        /// link. A null result means neither link exists.
        /// </summary>
        private (ReferenceObject, ComplexHierarchyLink)? GetToOneLinked(ReferenceObject @object, ComplexHierarchyLink complexHierarchyLink)
        {
            var link = FindToOneLink(@object, complexHierarchyLink);
            if (link != null)
            {
                return (GetLinkedObject(link, new PathCalculationSettings()), null);
            }

            var linkToHierarchy = FindToOneToHierarchyLink(@object, complexHierarchyLink);
            if (linkToHierarchy != null)
            {
                var hierarchyLink = GetLinkedComplexHierarchyLink(linkToHierarchy);
                return (hierarchyLink?.ChildObject, hierarchyLink);
            }

            return null;
        }

        /// <summary>
        /// Dispatches on link kind: to-one or to-many, each toward a reference or a hierarchy
        /// table, then any-reference, then search-query, with the base as fallback. A link missing
        /// from the object yields ObjectValue.Null.
        /// </summary>
        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            if (Group.IsLinkToOne && Group.SlaveGroup?.IsReference == true)
            {
                var desktopObject = !Group.MasterGroup.IsHierarchyTable ? (DesktopObject)@object : link;
                var linkedObject = desktopObject?.Links.FindToOneLink(Group);
                if (linkedObject == null)
                {
                    return ObjectValue.Null;
                }

                var linkedLinkedObject = GetLinkedObject(linkedObject, settings);
                return this.GetLinkedObjectValue(index, settings, linkedLinkedObject);
            }
            else if (Group.IsLinkToOne && Group.SlaveGroup?.IsHierarchyTable == true)
            {
                // Unlike FindToOneLink, this branch reads links from the object only, never from
                // the complex hierarchy link passed in.
                var linkedObject = @object?.Links.ToOneToComplexHierarchy.Find(Group);
                if (linkedObject == null)
                {
                    return ObjectValue.Null;
                }

                return this.GetLinkedObjectValue(index, settings, linkedObject.LinkedComplexLink);
            }
            else if (Group.IsLinkToMany && Group.SlaveGroup?.IsReference == true)
            {
                return GetOneToManyValues(index, settings, @object, link);
            }
            else if (Group.IsLinkToMany && Group.SlaveGroup?.IsHierarchyTable == true)
            {
                var linkToHierarchy = @object?.Links.ToManyToComplexHierarchy.Find(Group);
                if (linkToHierarchy == null)
                {
                    return ObjectValue.Null;
                }

                var linksToHierarchy = linkToHierarchy.GetLinkedComplexLinks();
                return GetValueCollection(index, settings, linksToHierarchy.ToList());
            }
            else if (Group.IsAnyReferenceLink)
            {
                var removeLink = @object.Links.AnyReference.Find(Group);
                if (removeLink == null)
                {
                    return ObjectValue.Null;
                }

                // The any-reference link is loaded before its objects are copied into a list for
                // evaluation.
                removeLink.Load();

                return GetValueCollection(index, settings, (ICollection<ReferenceObject>)removeLink.ToList());
            }
            else if (Group.IsSearchQueryLink)
            {
                var searchQueryLink = @object.Links.SearchQuery.Find(Group);
                if (searchQueryLink == null)
                {
                    return ObjectValue.Null;
                }

                return GetValueCollection(index, settings, (ICollection<ReferenceObject>)searchQueryLink.Objects);
            }

            return base.GetValue(index, settings, @object, link, null);
        }

        /// <summary>
        /// Collects values from every linked object into one list value. AddValues receives the
        /// object with a null hierarchy link; the overload below does the reverse for hierarchy
        /// links.
        /// </summary>
        private ObjectValue GetValueCollection(int index, PathCalculationSettings settings, ICollection<ReferenceObject> objects)
        {
            var values = new List<ObjectValue>(objects.Count);
            foreach (var obj in objects)
            {
                AddValues(index, settings, values, obj, null);
            }

            return new ListObjectValueCollection(values);
        }

        private ObjectValue GetValueCollection(int index, PathCalculationSettings settings, List<ComplexHierarchyLink> links)
        {
            var values = new List<ObjectValue>(links.Count);
            foreach (var link in links)
            {
                AddValues(index, settings, values, null, link);
            }

            return new ListObjectValueCollection(values);
        }

        /// <summary>
        /// Reports whether evaluating from this step onward needs no further loading. For a to-one
        /// link, an absent link counts as loaded. The link must have either itself or its linked
        /// object ids loaded. Then, unless this is the last path item, the next item must be loaded
        /// for the linked object. For example, with three items and this one at index 1, item 2 is
        /// asked next.
        /// </summary>
        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            if (Group.IsLinkToOne)
            {
                var currentObj = FindToOneLink(@object, link);
                if (currentObj == null)
                {
                    return true;
                }

                if (!currentObj.IsLoaded && !currentObj.IsLinkedObjectIdsLoaded)
                {
                    return false;
                }

                if (Path.Count == index + 1)
                {
                    return true;
                }

                var linkedObject = GetLinkedObject(currentObj, null);
                // A to-one link that resolves to no object has nothing further to load.
                return linkedObject == null || Path[index + 1].IsLoaded(index + 1, linkedObject, null);
            }
            else if (Group.IsLinkToMany)
            {
                return IsOneToManyLoaded(index, @object, link);
            }
            else if (Group.IsAnyReferenceLink)
            {
                // An any-reference group absent from the object's link groups counts as loaded.
                // Otherwise the link's State must be Loaded, and every linked object must satisfy
                // the next path item.
                if (!@object.Links.AnyReference.LinkGroups.Contains(Group))
                {
                    return true;
                }

                var anyLinks = @object.Links.AnyReference[Group];
                if (anyLinks.State != LoadState.Loaded)
                {
                    return false;
                }

                if (Path.Count == index + 1)
                {
                    return true;
                }

                foreach (ReferenceObject item in anyLinks)
                {
                    if (!Path[index + 1].IsLoaded(index + 1, item, null))
                    {
                        return false;
                    }
                }
            }

            // Any-reference links that pass every check above still return the base result.
            return base.IsLoaded(index, @object, link);
        }

        /// <summary>
        /// For to-one links, a missing link compares null with the value, so IsNull matches objects
        /// without a link. If more path items follow, the match is delegated to the next item with
        /// the linked object and its hierarchy link; a null linked object then fails. At the last
        /// item, the linked object itself is compared.
        /// </summary>
        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink complexHierarchyLink, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            if (Group.IsLinkToOne)
            {
                var currentToValueObject = GetToOneLinked(@object, complexHierarchyLink);
                if (currentToValueObject == null )
                {
                    return @operator.Compare(null, value);
                }

                if (Path.Count > index + 1)
                {
                    return currentToValueObject.Value.Item1 != null
                        && Path[index + 1].Match(index + 1, currentToValueObject.Value.Item1, currentToValueObject.Value.Item2, null, @operator, value);
                }

                return @operator.Compare(currentToValueObject.Value.Item1, value);
            }
            else if (Group.IsLinkToMany)
            {
                return MatchToManyRelation(index, @object, complexHierarchyLink, @operator, value);
            }
            else if (Group.IsAnyReferenceLink)
            {
                // Any-reference links pair each linked object with a null hierarchy link before
                // matching them as a set.
                return MatchManyObjects(index, @operator, value, ((IEnumerable<ReferenceObject>)@object.Links.AnyReference[Group])
                    .Select(x => (x, (ComplexHierarchyLink)null)).ToArray());
            }

            return base.Match(index, @object, complexHierarchyLink, null, @operator, value);
        }

        /// <summary>
        /// Without a parent the step is cloned as a standalone item. Otherwise the parent's
        /// LinkPathItem for the same Group is returned, and an InvalidOperationException carrying
        /// the group name is thrown when none exists.
        /// </summary>
        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
            {
                return Clone(parent);
            }

            return parent.FindChildItem<LinkPathItem>(Group, (items) => items.FirstOrDefault(i => i.Group == Group)) ??
                throw new InvalidOperationException(Group.Name);
        }

        /// <summary>
        /// Registers Group as a relation to load.
        /// </summary>
        internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            return loadSettings.AddRelation(Group);
        }

        /// <summary>
        /// next receives the relation entry for Group, or null when none is present.
        /// </summary>
        internal override bool ContainsInLoadSettings(LoadSettings loadSettings, out LoadSettings next)
        {
            next = loadSettings.Relations.FirstOrDefault(x => x.Relation == Group);
            return next != null;
        }
    }
}
