/*
 * Holds one resource style record: the kind of project element, planning category and collision
 * state it applies to, plus visual and font settings kept as XML in a string parameter. Settings
 * are built lazily: the first call to GetVisualSettings, GetFontSetting or LoadSettings creates
 * defaults and then overlays whatever XML the ElementStyleSettings parameter holds, all under
 * _syncRoot. SaveSettings writes the current settings back into that parameter, but only while
 * Changing is true. Match decides whether the style applies, and for Special elements it uses a
 * filter deserialized on demand from FilterTerms. OnReloadObject clears every cached value so the
 * next access rebuilds it from the reloaded parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.ScheduleChart.Styles;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Styles.Settings;
using SelroLia.DOCs.Model.Search.Path;
namespace SelroLia.DOCs.References.Styles
{
	public class StyleResourcesObject : StyleReferenceObject
	{
				private const int GrayColor = unchecked((int)4286611584u);
		
				private const int LightSeaGreenColor = -14634326;
		
				private const int PowderBlueColor = -5185306;
		
				private const int TransparentColor = (int)16777215u;
		
				private const int WhiteColor = unchecked((int)4294967295u);
		
				/// <summary>
				/// Shared by LoadSettings and OnReloadObject so a load and a reset cannot
				/// interleave; it is created in the constructor.
				/// </summary>
				private readonly object _syncRoot;
		
				/// <summary>
				/// Becomes true once defaults and stored XML have been applied, and is cleared on
				/// reload so the next access loads again.
				/// </summary>
				private bool _isLoaded;
		
				/// <summary>
				/// Has one entry per visual type added in CreateDefaultVisualSettings; it is null
				/// before the first load and after a reload.
				/// </summary>
				private Dictionary<ResourceVisualType, VisualSetting> _visualSettings;
		
				private FontSetting _fontSetting;
		         /// <summary>
        /// ResourceType (Int32) Тип ресурса
        /// </summary>
        public ProjectElementType ElementType
        {
            get
            {
                // The enum is stored as its underlying integer in the Utilization parameter, and
                // the setter writes it back the same way.
                return (ProjectElementType)Utilization.Value;
            }
            set
            {
                Utilization.Value = (int)value;
            }
        }
        /// <summary>
        /// PlanningCategories связанное связанная категория планирования
        /// </summary>
        public PlanningCategory StoragePlanningCategory
        {
            get
            {
                // Uses the same relation key as the PlanningCategory property below, but returns
                // the link typed as PlanningCategory.
                return this.GetStorageLinkedObject<PlanningCategory>(RelationKeys.PlanningCategory);
            }
            set
            {
                this.SetStorageLinkedObject(RelationKeys.PlanningCategory, value, true);
            }
        }
        /// <summary>
        /// Получить визуальные параметры. При генерации объекта автоматически устанавливаются параметры по умолчанию.
        /// </summary>
        /// <returns>Визуальные параметры.</returns>
        public Dictionary<ResourceVisualType, VisualSetting> GetVisualSettings()
        {
            // Every call after the first returns the same dictionary, so edits callers make to its
            // entries are what SaveSettings later serializes.
            LoadSettings();
            return _visualSettings;
        }
        /// <summary>
        /// Получить настройки шрифта. При генерации объекта автоматически устанавливаются параметры по умолчанию.
        /// </summary>
        /// <returns>Настройки шрифта.</returns>
        public FontSetting GetFontSetting()
        {
            LoadSettings();
            return _fontSetting;
        }
        /// <summary>
        /// Загрузить настройки из БД.
        /// </summary>
        public void LoadSettings()
        {
            lock (_syncRoot)
            {
                // The flag is tested inside the lock, so only one thread runs initialization and
                // the others see the finished result.
                if (!_isLoaded)
                {
                    // Defaults come first so that any type absent from the stored XML keeps its
                    // default, and deserialization can read into existing objects in place.
                    InitializeSettings();
                    DeserializeSettings(this.ElementStyleSettings.Value);
                    _isLoaded = true;
                }
            }
        }
        /// <summary>
        /// Сохранить настройки в БД.
        /// </summary>
        public void SaveSettings()
        {
            // When Changing is false the call does nothing and the parameter keeps its old XML.
            if (Changing)
            {
                this.ElementStyleSettings.Value = SerializeSettings();
            }
        }
        private void InitializeSettings()
        {
            _visualSettings = CreateDefaultVisualSettings();
            _fontSetting = FontSetting.CreateDefault();
        }
        private string SerializeSettings()
        {
            StringBuilder xml = new StringBuilder();
            using (XmlSerializerManager.WriterContext context = XmlSerializerManager.Write(xml, Reference.Connection))
            {
                XmlWriter writer = context.Writer;
                // The produced layout is a Settings root holding VisualSettings, with one
                // VisualSetting element per entry carrying a VisualType attribute, followed by a
                // FontSetting element.
                writer.WriteStartElement("Settings");
                writer.WriteStartElement("VisualSettings");
                // Going through GetVisualSettings loads settings first if needed, which also
                // guarantees _fontSetting is set before it is written below.
                foreach (KeyValuePair<ResourceVisualType, VisualSetting> pair in GetVisualSettings())
                {
                    ResourceVisualType visualType = pair.Key;
                    VisualSetting visualSetting = pair.Value;
                    writer.WriteStartElement("VisualSetting");
                    writer.WriteAttributeString("VisualType", visualType.ToString());
                    ((IXmlSerializable)visualSetting).WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("FontSetting");
                ((IXmlSerializable)_fontSetting).WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return xml.ToString();
        }
        private void DeserializeSettings(string xml)
        {
            // Null, empty or whitespace-only XML leaves the defaults from InitializeSettings
            // untouched.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return;
            }
            using (StringReader stringReader = new StringReader(xml))
            using (XmlSerializerManager.ReaderContext context = XmlSerializerManager.Read(stringReader, Reference.Connection))
            {
                XmlReader reader = context.Reader;
                // Elements are matched by name wherever they occur, so the Settings and
                // VisualSettings wrappers simply fall through to the default branch.
                while (reader.Read())
                {
                    if (!reader.IsStartElement())
                    {
                        continue;
                    }
                    switch (reader.Name)
                    {
                        case "VisualSetting":
                            ResourceVisualType visualType;
                            // For example, an attribute of WorkloadAverage parses and that entry's
                            // setting is overwritten in place, while a missing or unparseable
                            // attribute skips the element.
                            if (!Enum.TryParse(reader.GetAttribute("VisualType"), out visualType))
                            {
                                // Inside the switch this continue moves on to the next Read of the
                                // while loop.
                                continue;
                            }
                            ((IXmlSerializable)_visualSettings[visualType]).ReadXml(reader);
                            break;
                        case "FontSetting":
                            ((IXmlSerializable)_fontSetting).ReadXml(reader);
                            break;
                        default:
                            continue;
                    }
                }
            }
        }
        /// <summary>
        /// Определить может ли быть применен стиль к заданному параметру.
        /// </summary>
        /// <param name="category">Категоря планирования заданного параметра.</param>
        /// <param name="hasCollisions">Есть ли коллизии.</param>
        /// <param name="projectElement">Проектная задача к которой привязан заданный участник.</param>
        /// <returns>True если стиль может быть применен для заданного параметра, иначе false.</returns>
        public bool Match(PlanningCategory category, bool hasCollisions, ProjectElement projectElement, ResourcesUsedReferenceObject ru = null)
        {
            // For Special elements the project element and planning category are ignored; only the
            // filter applied to ru and the collision flag decide.
            if (ElementType == ProjectElementType.Special)
            {
                // A null ru always fails here; with ru set and FilterTerms empty, the result
                // depends on the collision flag alone.
                return ru != null && MatchFilter(ru) && HasCollisions.Value == hasCollisions;
            }
            // The category is compared with ==, and the element kind is tested through
            // ElementType.Match against projectElement.
            return ElementType.Match(projectElement) && StoragePlanningCategory == category && HasCollisions.Value == hasCollisions;
        }
        private bool MatchFilter(ResourcesUsedReferenceObject ru)
        {
            var filter = GetFilter();
            // Having no filter means every ru passes.
            return filter == null || filter.Match(ru, null);
        }
        /// <summary>
        /// Because this is an iterator, GetFilter runs only when enumeration starts; with no filter
        /// terms the sequence is empty.
        /// </summary>
        public IEnumerable<ReferencePath> GetPathInStyleMatching()
        {
            var filter = GetFilter();
            if (filter == null)
            {
                yield break;
            }
            foreach (var path in filter.GetReferencePaths())
            {
                yield return path;
            }
        }
        private Filter _filter;
        /// <summary>
        /// A filter is cached after the first successful deserialization; when the terms are empty
        /// nothing is cached and the check repeats on each call.
        /// </summary>
        private Filter GetFilter()
        {
            if (_filter != null)
            {
                return _filter;
            }
            // Changes to FilterTerms made after a filter is cached are not seen until
            // OnReloadObject clears _filter.
            if (!FilterTerms.Value.IsNullOrWhiteSpace())
            {
                _filter = Filter.Deserialize(FilterTerms, Reference.Connection);
            }
            return _filter;
        }
        protected override void OnReloadObject(bool throwOnError, bool lockObject)
        {
            lock (_syncRoot)
            {
                // The cache is reset before the base reload runs, so the next settings access
                // deserializes the freshly loaded ElementStyleSettings value.
                _isLoaded = false;
                _visualSettings = null;
                _fontSetting = null;
                _filter = null;
            }
            base.OnReloadObject(throwOnError, lockObject);
        }
		
		internal StyleResourcesObject(StylesReference reference)
			: base(reference)
		{
			_syncRoot = new object();
		}

		/// <summary>
		/// Builds ten entries, each with the same numeric arguments apart from the visibility flag
		/// and the first colour.
		/// </summary>
		private static Dictionary<ResourceVisualType, VisualSetting> CreateDefaultVisualSettings()
		{
			Dictionary<ResourceVisualType, VisualSetting> defaultVisualSettings = new Dictionary<ResourceVisualType, VisualSetting>();
			defaultVisualSettings.Add(ResourceVisualType.WorkloadBeyondInterval, new VisualSetting(true, PowderBlueColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.WorkloadInsideInterval, new VisualSetting(true, PowderBlueColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.WorkloadBeyondProjectElementInterval, new VisualSetting(true, WhiteColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			// This placeholder is the only entry created not visible, and the only one that keeps
			// CanChangeIsVisible at its default.
			defaultVisualSettings.Add(ResourceVisualType.WorkloadBeyondProjectElementIntervalPlaceholder, new VisualSetting(false, WhiteColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>)));
			defaultVisualSettings.Add(ResourceVisualType.WorkloadAverage, new VisualSetting(true, LightSeaGreenColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.WorkloadOverload, new VisualSetting(true, GrayColor, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.IntervalOfJob1, new VisualSetting(true, -2132111881, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.IntervalOfJob2, new VisualSetting(true, -2135328169, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.IntervalOfJob3, new VisualSetting(true, -2130740100, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			defaultVisualSettings.Add(ResourceVisualType.IntervalOfJob4, new VisualSetting(true, -2139325185, 0.85d, 5.0, TransparentColor, (double)0.0, default(Nullable<int>))

			{
				CanChangeIsVisible = false
			});
			// Returned last, after all ten entries have been added.
			return defaultVisualSettings;
		}

		public StringParameter ElementStyleSettings
		{
			get
			{
				// Each parameter property indexes the object by its FieldKeys entry and casts the
				// result to the expected parameter type.
				return (StringParameter)this[FieldKeys.ElementStyleSettings];
			}
		}

		public Int32Parameter Utilization
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.Utilization];
			}
		}

		public BooleanParameter HasCollisions
		{
			get
			{
				return (BooleanParameter)this[FieldKeys.HasCollisions];
			}
		}

		public ReferenceObject PlanningCategory
		{
			get
			{
				// This is the untyped counterpart of StoragePlanningCategory and uses the same
				// relation key; its setter goes through SetLinkedObject rather than
				// SetStorageLinkedObject.
				return this.GetObject(RelationKeys.PlanningCategory);
			}

			set
			{
				this.SetLinkedObject(RelationKeys.PlanningCategory, value);
			}
		}

		public StringParameter FilterTerms
		{
			get
			{
				// The text is read only by GetFilter, which turns it into a Filter through
				// Filter.Deserialize.
				return (StringParameter)this[FieldKeys.ResourceFilterTerms];
			}
		}
	}
}
