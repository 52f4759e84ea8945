/*
 * Describes an update of an object in the data log. Init sets Action to UPDATE_OBJECT, changed
 * parameters are stored with their old and new values, and changed links are listed. The Previous
 * properties hold the object's earlier state, class, stage, dates and linked objects. They all
 * carry XmlIgnore, so XmlSerializer leaves them out, and they are used by GetDump and by
 * HasChanges. HasChanges compares them with the current values inherited from the base
 * description. RemoveEmptyLinks drops links flagged EmptyLink, which also decides whether
 * HasChanges counts any link change.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage;
using System.Globalization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел обновления объекта.
	/// </summary>
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectUpdateXMLDescription : DataLogBaseXMLDescription
	{
		/// <summary>
		/// Предыдущее состояние объекта
		/// </summary>
		[XmlElement("PreviousState")]
		[XmlIgnore]
		public ReferenceDataObject.States PreviousState
		{
			get;
			set;
		}

		/// <summary>
		/// Предыдущий класс объекта.
		/// </summary>
		[XmlElement("PreviousObjectClass")]
		[XmlIgnore]
		public ObjectClassElement PreviousObjectClass
		{
			get;
			set;
		}

		/// <summary>
		/// Предыдущая стадия объекта.
		/// </summary>
		[XmlElement("PreviousStage")]
		[XmlIgnore]
		public StagePropertiesXmlDescription PreviousStage
		{
			get;
			set;
		}

        /// <summary>
		/// Предыдущая дата начала действия.
		/// </summary>
		[XmlIgnore]
        public DateTime? PreviousStartDate
		{
			get;
			set;
		}

		/// <summary>
		/// Text form of PreviousStartDate. The getter and the setter both use the current culture,
		/// and the "d" short date pattern drops the time of day.
		/// </summary>
		[XmlElement("PreviousStartDate")]
		[XmlIgnore]
		public string PreviousStartDateString
		{
			// A null date becomes an empty string.
			get => PreviousStartDate.HasValue ? PreviousStartDate.Value.ToString("d", CultureInfo.CurrentCulture) : String.Empty;
			// DateTime.Parse always yields a value, so any successful assignment here leaves
			// PreviousStartDate non-null.
			set => PreviousStartDate = DateTime.Parse(value);
		}

		/// <summary>
		/// Предыдущая дата окончания действия.
		/// </summary>
		[XmlIgnore]
		public DateTime? PreviousEndDate
		{
			get;
			set;
		}

		/// <summary>
		/// Same conversion as PreviousStartDateString, applied to PreviousEndDate: short date
		/// pattern in the current culture, and an empty string for null.
		/// </summary>
		[XmlElement("PreviousEndDate")]
		[XmlIgnore]
		public string PreviousEndDateString
		{
			get => PreviousEndDate.HasValue ? PreviousEndDate.Value.ToString("d", CultureInfo.CurrentCulture) : String.Empty;
			set => PreviousEndDate = DateTime.Parse(value);
		}

        /// <summary>
        /// Предыдущая связанная номенклатура
        /// </summary>
        [XmlElement("PreviousNomenclatureLinkedObject")]
        [XmlIgnore]
        public ReferenceObjectElement PreviousNomenclatureLinkedObject
        {
            // Starts as an empty element rather than null, so HasChanges can read its Guid without
            // prior assignment. PreviousLinkedObject and PreviousLinkedObjectClass are set up the
            // same way.
            get;
            set;
        } = new ReferenceObjectElement();

        /// <summary>
		/// Предыдущий привязанный к созданной спецификации объект/узел спецификации
		/// </summary>
        [XmlElement("PreviousLinkedObject")]
        [XmlIgnore]
        public ReferenceObjectElement PreviousLinkedObject
        {
            get;
            set;
        } = new ReferenceObjectElement();

        /// <summary>
		/// Предыдущий тип привязанного к созданной спецификации объекта/узла спецификации
		/// </summary>
        [XmlElement("PreviousLinkedObjectClass")]
        [XmlIgnore]
        public ObjectClassElement PreviousLinkedObjectClass
        {
            get;
            set;
        } = new ObjectClassElement();


		protected override void Init()
		{
			this.Action = "UPDATE_OBJECT";
		}

        /// <summary>
        /// Удалить описание создания пустых связей
        /// </summary>
        public void RemoveEmptyLinks()
        {
            // Removes, in place, every link whose EmptyLink is true. If the only recorded changes
            // were empty links, calling this first makes HasChanges report no link change.
            this.Links.RemoveAll(l => l.EmptyLink);
        }

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// Parameters and links are each joined one per line, and empty lists give empty text.
			string parametersDump = string.Join(Environment.NewLine, this.Parameters.Select(p => p.GetDump()));
			string linksDump = string.Join(Environment.NewLine, this.Links.Select(p => p.GetDump()));

			return "Type: " + this.GetType().Name + ";" +
					String.Format("PreviousState: {0}", this.PreviousState) +
					String.Format("PreviousStage: {0}", this.PreviousStage) +
                    String.Format("PreviousStartDate: {0}", this.PreviousStartDate) +
                    String.Format("PreviousEndDate: {0}", this.PreviousEndDate) +
					"Parameters: " + parametersDump +
					"Links: " + linksDump +
					Environment.NewLine + "Base dump: " + baseDump;
		}

        /// <summary>
		/// Обновлялся ли объект
		/// </summary>
        public bool HasChanges
        {
            // Returns true at the first difference it finds. It checks the parameter and link
            // counts first, then compares each previous value with the current one in turn, and
            // returns false only if all comparisons match.
            get
            {
                if (Parameters.Count != 0)
                    return true;

                if (Links.Count != 0)
                    return true;

                if (PreviousState != State)
                    return true;

                // PreviousStage and PreviousObjectClass have no initializer, and their Guid is
                // read here, so both must be assigned before HasChanges is read.
                if (PreviousStage.Guid != Stage.Guid)
                    return true;

                if (PreviousObjectClass.Guid != ObjectClass.Guid)
                    return true;

                if (PreviousLinkedObject.Guid != LinkedObject.Guid)
                    return true;

                if (PreviousLinkedObjectClass.Guid != LinkedObjectClass.Guid)
                    return true;

                if (PreviousNomenclatureLinkedObject.Guid != NomenclatureLinkedObject.Guid)
                    return true;

                // PreviousStartDate may be null. A null previous date against a set current date
                // counts as a change.
                if (PreviousStartDate != StartDate)
                    return true;

                if (PreviousEndDate != EndDate)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Параметры объекта
        /// </summary>
        [XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterUpdatedValueXML> Parameters
		{
			// Each entry carries the old and the new value through LogParameterUpdatedValueXML,
			// and any entry at all makes HasChanges true.
			get;
			set;
		} = new List<LogParameterUpdatedValueXML>();

		/// <summary>
		/// Связи объекта
		/// </summary>
		[XmlArray("Links")]
		[XmlArrayItem(ElementName = "Link")]
		public List<LogLinkXML> Links
		{
			get;
			set;
		} = new List<LogLinkXML>();
	}
}
