using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание свойств страницы Pivot-таблицы
    /// </summary>
    public class PivotTableDescription : ItemDescription
    {
		/// <summary>
		/// Строковое представление типа.
		/// </summary>
		public const string PivotTableString = "PivotTable";

        /// <summary>
        /// Guid ссылки, для выборки объектов
        /// </summary>
        public Guid ReferenceGuid { get; set; }

        /// <summary>
        /// Список путей в ссылке, которые следует указать для загрузки Pivot-таблицы
        /// </summary>
        public List<string> ReferencePaths { get; set; }

        /// <summary>
        /// Возвращает экземпляр <see cref="XElement"/>, подходящий для текущего объекта описания
        /// </summary>
        /// <returns>Экземпляр <see cref="XElement"/></returns>
		protected override XElement GetXmlElementInstance()
		{
			return new XElement(ControlString, new XAttribute(TypeString, PivotTableString));
		}

        /// <summary>
        /// Заполняет указанный <paramref name="element"/> данными текущего объекта описания
        /// </summary>
        /// <param name="element">Xml-элемент, в который следует внести данные</param>
		protected override void FillXmlElement(XElement element)
		{
			base.FillXmlElement(element);
            // An empty GUID is not written, and reading a missing element leaves the GUID
            // unchanged, so an empty GUID round-trips.
            if (ReferenceGuid != Guid.Empty)
            {
                // ReferencePaths are not written, so they do not survive an XML round trip and are
                // only copied in memory.
                element.Add(new XElement("ReferenceGuid", ReferenceGuid));
            }
        }

        /// <summary>
        /// Состановливает свойства текущего объекта описания из указанного Xml-элемента
        /// </summary>
        /// <param name="element">Xml-элемент описания</param>
		protected internal override void ReadXmlElement(XElement element)
		{
			base.ReadXmlElement(element);
			foreach (var childElement in element.Elements())
            {
                switch (childElement.Name.LocalName)
                {
                    case "ReferenceGuid":
                        Guid guid;
                        // A value that is not a valid GUID is ignored and the previous value is
                        // kept.
                        if (Guid.TryParse(childElement.Value, out guid))
                        {
                            ReferenceGuid = guid;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Копирует объекта из текущего набора
        /// </summary>
        /// <param name="description">Копируемый объект</param>
		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);
            // Only base properties are copied when the source is of another type.
            if (!(description is PivotTableDescription))
                return;

            PivotTableDescription pivotTableDescription = (PivotTableDescription)description;

            ReferenceGuid = pivotTableDescription.ReferenceGuid;
            // The list is shared with the source rather than copied, so changes to one show in the
            // other.
            ReferencePaths = pivotTableDescription.ReferencePaths;
        }
    }
}
