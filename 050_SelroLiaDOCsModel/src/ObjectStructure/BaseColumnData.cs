/*
 * Defines the abstract base for a column's data settings. Each subclass reports its
 * ColumnDataType, whether it is empty, and how it clones itself. CreateEmpty maps a ColumnDataType
 * value to a fresh instance of the matching subclass. The owning StructureGroupSettings is kept in
 * Owner, whose setter is internal, so other assemblies attach an owner only through
 * SetInternalOwner.
 */
using System;

using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public abstract class BaseColumnData : ICloneable
    {
        /// <summary>
        /// Тип данных колонки.
        /// </summary>
        public abstract ColumnDataType Type { get; }
        /// <summary>
        /// Признак того, что колонка пустая.
        /// </summary>
        public abstract bool IsEmpty { get; }

        /// <summary>
        /// Subclasses return a new instance of their own type, so callers must cast the result back
        /// to BaseColumnData or the concrete class.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Создает новый экземпляр на основании заданного типа колонки
        /// </summary>
        /// <param name="type">Тип колонки</param>
        /// <returns>Экземпляр данных относительно колонки</returns>
        public static BaseColumnData CreateEmpty(ColumnDataType type)
        {
            // Eight types are mapped, each to a new instance with default settings. Any other
            // value, including an undefined enum value, throws ArgumentOutOfRangeException instead
            // of returning null, so callers never have to check the result for null.
            switch (type)
            {
                case ColumnDataType.Parameter:                  return new ParameterColumnData();
                case ColumnDataType.Formula:                    return new MacroColumnData();
                case ColumnDataType.Dynamic:                    return new DynamicColumnData();
                case ColumnDataType.DefaultVisibleParameter:    return new DefaultVisibleParameterColumnData();
                case ColumnDataType.Reference:                  return new ReferenceColumnData();
                case ColumnDataType.Object:                     return new ObjectColumnData();
                case ColumnDataType.Applicability:              return new ApplicabilityColumnData();
                case ColumnDataType.PlanningCategory:           return new PlanningCategoryColumnData();
                default: throw new ArgumentOutOfRangeException(Messages.UnknownColumnTypeError);
            }
        }

        /// <summary>
        /// Владелец
        /// </summary>
        public StructureGroupSettings Owner { get; internal set; }

        /// <summary>
        /// Установка владельца.
        /// </summary>
        public void SetInternalOwner(StructureGroupSettings owner)
        {
            // The owner is assigned as given, with no check, so null is accepted and simply
            // detaches the column data.
            Owner = owner;
        }
    }
}
