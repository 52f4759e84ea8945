/*
 * Implements a search-path step that moves from a reference object to its parent. The constructor
 * picks the target group from the previous step's group: a link group becomes its slave group, and
 * a hierarchy table becomes its master group. GetValue, IsLoaded and Match take the object at
 * position index. They pass its parent to the step at index + 1, or act on the parent themselves
 * when this step is last. Term values are normalized through GetReferenceObject, which accepts
 * reference objects, integer ids, Guids or a default visible parameter value, and drops objects
 * from another group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Элемент, который инкапсулирует переход на родительский объект.
    /// </summary>
    public class ParentObjectPathItem : GroupPathItem
    {
        /// <summary>
        /// Fixed token written by Serialize in every mode except Name.
        /// </summary>
        internal const string Id = "$ParentObject";
        internal static string DefaultName => Texts.ParentParameter;

        internal ParentObjectPathItem(GroupPathItem parent)
            : base(parent, GetGroup(parent.Group))
        {
        }

        /// <summary>
        /// Имя элемента в пути поиска.
        /// </summary>
        public override string Name => DefaultName;

        /// <summary>
        /// Тип элемента в пути поиска.
        /// </summary>
        public override PathItemType Type => PathItemType.ParentObject;

        public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

        internal override bool Serializable => true;

        /// <summary>
        /// Both checks run in order, so a link group whose slave group is a hierarchy table ends at
        /// that table's master group; a plain group is returned unchanged.
        /// </summary>
        private static ParameterGroup GetGroup(ParameterGroup parentGroup)
        {
            if (parentGroup.IsLinkGroup)
            {
                parentGroup = parentGroup.SlaveGroup;
            }

            if (parentGroup.IsHierarchyTable)
            {
                parentGroup = parentGroup.MasterGroup;
            }

            return parentGroup;
        }
        /// <summary>
        /// Reports this step as not one-to-many, even though Match compares against every parent of
        /// a complex-hierarchy object when this step is last.
        /// </summary>
        public override bool IsOneToMany()
        {
            return false;
        }

        internal override string Serialize(ObjectSerializationMode mode)
        {
            // Name mode writes the localized display name, and any other mode writes the Id token.
            return mode == ObjectSerializationMode.Name ? Name : Id;
        }

        protected override List<ComparisonOperator> GetOperators()
        {
            return new List<ComparisonOperator>(6) { ComparisonOperator.Equal, ComparisonOperator.NotEqual, ComparisonOperator.IsOneOf, ComparisonOperator.IsNotOneOf, ComparisonOperator.IsNull, ComparisonOperator.IsNotNull };
        }

        protected override PathItem Clone(PathItem parent)
        {
            ParentObjectPathItem item = new ParentObjectPathItem(parent as GroupPathItem);
            CopyTo(item);
            return item;
        }

        internal override PathItem FindCopyInParent(PathItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            // Finds the ParentObject child of the given parent item; if there is none, it throws
            // InvalidOperationException with the enum's string.
            return parent.FindChildItem<ParentObjectPathItem>(PathItemType.ParentObject) ?? throw new InvalidOperationException(PathItemType.ParentObject.EnumToString());
        }

        internal override void AddToSearchField(SearchField searchField)
        {
            // When this step ends the path, the field targets the parent column. Complex
            // hierarchies push the negated group id and use the link table's master column, while
            // others use the system Parent parameter. When steps follow, only the negated group id
            // is appended.
            if (Path.CurrentItem == this)
            {
                if (Group.HierarchyType == ReferenceHierarchyType.Complex)
                {
                    searchField.PathToParameter.Add(-Group.Id);
                    // The link table's master column (s_MasterID); the client enum has no member for it.
                    searchField.ParameterId = -(int)SelroLia.DOCs.Common.SystemFields.s_MasterID;
                }
                else
                {
                    searchField.ParameterId = -(int)SystemParameterType.Parent;
                }
            }
            else
            {
                searchField.PathToParameter.Add(-Group.Id);
            }
        }

        internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
        {
            // With no object but a link, the link's parent object is the result, and the link is
            // passed on so the value or the next step knows which link produced it.
            if (@object == null && link != null)
            {
                return Path.Count > (index + 1) ? Path[index + 1].GetValue(index + 1, settings, link.ParentObject, link, null) : new ReferenceObjectValue(link.ParentObject, link);
            }

            // A missing object or a root object yields ObjectValue.Null and stops evaluation here.
            if (@object == null || @object.Parent == null)
            {
                return ObjectValue.Null;
            }

            return Path.Count > (index + 1) ? Path[index + 1].GetValue(index + 1, settings, @object.Parent, null, null) : new ReferenceObjectValue(@object.Parent, null);
        }

        internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            // Returns false until the parent is loaded. It then returns true if this is the last
            // step, for example Path.Count 3 and index 2. Otherwise the next step decides, and it
            // receives the same object.
            if (!@object.IsParentLoaded)
            {
                return false;
            }

            return Path.Count == index + 1 || Path[index + 1].IsLoaded(index + 1, @object, null);
        }

        internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
        {
            if (Path.Count > index + 1)
            {
                // Delegates to the next step with the link's parent when a link is given, else
                // with the object's parent; a root object never matches.
                return @object.Parent == null
                    ? false
                    : Path[index + 1].Match(index + 1, link?.ParentObject ?? @object.Parent, null, null, @operator, value);
            }

            // For a complex hierarchy at the last step, Equal succeeds if any parent matches, and
            // NotEqual requires every parent to pass. Other operators and other hierarchies
            // compare Parent only.
            if (@object.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                if (@operator.Type == ComparisonOperatorType.Equal)
                {
                    return @object.Parents.Any(x => @operator.Compare(x, value));
                }

                if (@operator.Type == ComparisonOperatorType.NotEqual)
                {
                    return @object.Parents.All(x => @operator.Compare(x, value));
                }
            }

            return @operator.Compare(@object.Parent, value);
        }

        internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            // Resolves with throwOnError set, so an unresolvable value throws; a null value
            // returns null.
            value = GetReferenceObject(value, true);
            if (value == null)
            {
                return null;
            }

            return ((ReferenceObject)value)._baseObject.ToString(mode);
        }

        internal override object ParseTermValue(string value)
        {
            // The parse order is Guid, then int, then text matched on the default visible
            // parameter. For example, "42" fails as a Guid and becomes Find(42); lookups that fail
            // return null.
            if (Guid.TryParse(value, out Guid guid))
            {
                return GetReferenceObject(guid, false);
            }

            if (int.TryParse(value, out int id))
            {
                return GetReferenceObject(id, false);
            }

            return GetReferenceObject(value, false);
        }

        internal override object GetServerTermValue(object value)
        {
            // Null becomes 0, and an int passes through unchanged; other values are resolved to
            // their base object's Id.
            if (value == null)
            {
                return 0;
            }

            if (value is int)
            {
                return value;
            }

            value = GetReferenceObject(value, true);
            return value == null ? -1 : ((ReferenceObject)value)._baseObject.Id;
        }

        internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            // Collections other than strings and single reference objects are mapped lazily
            // element by element, unless they are already typed as reference objects.
            if (value is System.Collections.IEnumerable e and not (string or ReferenceObject))
            {
                if (value is not IEnumerable<ReferenceObject>)
                {
                    value = e.Cast<object>().Select(val => GetReferenceObject(val, throwOnError));
                }
            }
            else
            {
                value = GetReferenceObject(value, throwOnError);
            }

            return ParameterInfo.IsValidTermValue(Name, value, term, typeof(ReferenceObject), true, true, throwOnError);
        }

        private ReferenceObject GetReferenceObject(object value, bool throwOnError)
        {
            if (value == null)
                return null;

            ReferenceObject result = value as ReferenceObject;
            if (result != null)
            {
                // An object from a different group is treated as not found.
                if (result.Reference.ParameterGroup.Id != Group.Id)
                    result = null;
            }
            else
            {
                Reference reference = Group.ReferenceInfo.CreateReference();
                if (value is int id)
                {
                    result = reference.Find(id);
                }
                else if (value is Guid guid)
                {
                    result = reference.Find(guid);
                }
                else
                {
                    // Text lookup needs the group's default visible parameter, so it is validated
                    // before FindOne.
                    Group.ValidateDefaultParameter();
                    result = reference.FindOne(Group.DefaultVisibleParameter, value);
                }
            }

            // Null results throw only when throwOnError is set; otherwise callers get null.
            if (result == null && throwOnError)
                throw new ArgumentException(string.Format(Messages.ReferenceDoesNotContainReferenceObject, Group, value), "value");

            return result;
        }
    }
}
