using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    /// <summary>
    /// Настройки колонки ссылки.
    /// </summary>
    public sealed class ReferenceColumnData : BaseColumnData
    {
        /// <summary>
        /// These columns carry no settings, so they are never empty and a clone is just a new
        /// instance.
        /// </summary>
        public override bool IsEmpty => false;

        public override object Clone()
        {
        	// The clone does not copy Owner; the caller has to set it again.
        	return new ReferenceColumnData();
        }

        /// <summary>
        /// Тип данных колонки Ссылка.
        /// </summary>
        public override ColumnDataType Type => ColumnDataType.Reference;
    }

    /// <summary>
    /// Настройки колонки состава объекта.
    /// </summary>
    public sealed class ObjectColumnData : BaseColumnData
    {
        /// <summary>
        /// The clone has no owner, just like the reference column.
        /// </summary>
        public override bool IsEmpty => false;

        public override object Clone()
        {
        	return new ObjectColumnData();
        }

        /// <summary>
        /// Тип данных колонки Состав объекта.
        /// </summary>
        public override ColumnDataType Type => ColumnDataType.Object;
    }

    /// <summary>
    /// Настройки колонки применяемости.
    /// </summary>
    public sealed class ApplicabilityColumnData : BaseColumnData
    {
        /// <summary>
        /// Applicability columns carry no data, so they are never empty.
        /// </summary>
        public override bool IsEmpty => false;

        public override object Clone()
        {
        	return new ApplicabilityColumnData();
        }

        /// <summary>
        /// Тип данных колонки Применяемость.
        /// </summary>
        public override ColumnDataType Type => ColumnDataType.Applicability;
    }
}
