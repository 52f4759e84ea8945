/*
 * Defines the kinds of node a structure tree can hold, with one shared instance per kind. Each
 * subclass fixes a path prefix, an enum value and flags. GetStructureType maps a stored name to
 * its instance, and AppendToPath builds a group's bracketed path segment. Equals and GetHashCode
 * go by the enum value, so two instances of one kind compare equal.
 */
using System;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public abstract class StructureGroupType
    {
        #region Описание типов

        /// <summary>
        /// The data loader tests kinds with ==, which for this class is reference equality, so
        /// group kinds must be these shared instances.
        /// </summary>
        public static readonly StructureGroupType ParameterGroup = new ParameterGroupStructure();
        public static readonly StructureGroupType Children = new ChildrenObjectsStructure();
        public static readonly StructureGroupType UserFolder = new UserFolderStructure();
        public static readonly StructureGroupType ClassObject = new ClassObjectStructure();
        public static readonly StructureGroupType ToOneLink = new ToOneStructure();
        public static readonly StructureGroupType SwappedToManyLink = new SwappedToManyLinkStructure();
        public static readonly StructureGroupType SwappedToOneLink = new SwappedToOneLinkStructure();
        public static readonly StructureGroupType ToAnyReferenceLink = new ToAnyStructure();
        [Obsolete]
        public static readonly StructureGroupType NomenclatureLinkedObject = new NomenclatureLinkedObjectStructure();
        public static readonly StructureGroupType ComplexHierarchyLink = new ComplexHierarchyLinkStructure();
        public static readonly StructureGroupType ToCharacteristicsLinkStructure = new GroupTypes.ToCharacteristicsLinkStructure();

        #endregion Описание типов

        /// <summary>
        /// Because the constructor is internal, no type outside this assembly can derive a new
        /// kind.
        /// </summary>
        internal StructureGroupType()
        {
        }

        /// <summary>
        /// Each lock defaults to null; a kind overrides one with a fixed value, as
        /// UserFolderStructure does with false for create and delete.
        /// </summary>
        public virtual bool? ShowFolderLock => null;

        public virtual bool? ShowEmptyFolderLock => null;

        public virtual bool? ShowCreateCommandLock => null;

        public virtual bool? ShowAddCommandLock => null;

        public virtual bool? ShowDeleteCommandLock => null;

        public virtual bool? ShowRemoveCommandLock => null;

        public virtual bool? CanHidedLock => null;

        public virtual bool? DisableConfigurationFilterLock => null;

        /// <summary>
        /// Атрибут указывает, может ли данный тип группы содержать дочерние группы того же типа.
        /// </summary>
        public virtual bool CanContainMultipleReferencesDetalization => false;

        /// <summary>
        /// объект структуры типа <see cref="ParameterGroupStructure"/> (у которого префикс - <see cref="string.Empty"/>);
        /// </summary>
        public abstract bool IsLinkOrParameterGroup { get; }

        /// <summary>
        /// Префикс по умолчанию.
        /// </summary>
        protected abstract string Prefix { get; }

        /// <summary>
        /// Значение перечисления, соответствующее типу.
        /// </summary>
        public abstract StructureGroupTypes Type { get; }

        /// <summary>
        /// Shorthand with no direction; it calls the virtual overload, so subclass overrides of
        /// that overload apply here too.
        /// </summary>
        public string AppendToPath(string path, string pathItem)
        {
            return AppendToPath(path, HierarchyDirections.None, pathItem);
        }

        /// <summary>
        /// Builds "[" + Prefix + direction + item + "]" and joins it to a non-empty path with a
        /// dot. For path "A", ToOne and item "5" this gives "A.[$ToOne:5]", and a null or empty
        /// path gives "[$ToOne:5]". A direction inserts a space, its ToStringFast text and a colon
        /// before the item.
        /// </summary>
        public virtual string AppendToPath(string path, HierarchyDirections hierarchyDirection, string pathItem)
        {
            string directionPart = hierarchyDirection == HierarchyDirections.None ? string.Empty : ' ' + AdvancedEnumsExtensions.EnumHelper<HierarchyDirections>.ToStringFast(hierarchyDirection) + ':';
            string item = Prefix + directionPart + pathItem;
            return (string.IsNullOrEmpty(path) ? string.Empty : path + ".") + "[" + item + "]";
        }

        public abstract string AppendToPath(string path, StructureGroup structureGroup);

        #region Статические методы:

        /// <summary>
        /// Enum.Parse throws for a name outside the enum, and an enum value with no case below
        /// throws InvalidOperationException.
        /// </summary>
        internal static StructureGroupType GetStructureType(string typeName)
        {
            var structureType = (StructureGroupTypes)Enum.Parse(typeof(StructureGroupTypes), typeName);
            switch (structureType)
            {
                case StructureGroupTypes.Children:
                    return Children;
                case StructureGroupTypes.ClassObject:
                    return ClassObject;
                case StructureGroupTypes.ParameterGroup:
                    return ParameterGroup;
                case StructureGroupTypes.UserFolder:
                    return UserFolder;
                case StructureGroupTypes.ToOne:
                    return ToOneLink;
                case StructureGroupTypes.SwappedToMany:
                    return SwappedToManyLink;
                case StructureGroupTypes.SwappedToOne:
                    return SwappedToOneLink;
                case StructureGroupTypes.ToAny:
                    return ToAnyReferenceLink;
                case StructureGroupTypes.NomenclatureLinkedObject:
                    return NomenclatureLinkedObject;
                case StructureGroupTypes.ComplexHierarchyLink:
                    return ComplexHierarchyLink;
                case StructureGroupTypes.ToCharacteristics:
                    return ToCharacteristicsLinkStructure;
                default:
                    throw new InvalidOperationException("type");
            }
        }

        #endregion

        #region Переопределение стандартных методов

        /// <summary>
        /// Two kinds are equal when their enum values match, whichever instance holds them;
        /// GetHashCode hashes the same value.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is StructureGroupType type && type.Type == Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        public override string ToString()
        {
            return Type.ToString();
        }

        #endregion 
    }
}
