/*
 * Keeps the helper tool groups offered while editing macros (favorites, macro language types,
 * mathematical and template functions, favorite references) on top of the SettingsContainer data.
 * Construction calls Load and then UpdateTools, which rebuilds the Groups dictionary from the
 * favorites held in Data, from type headers for the current macro language and from an XML
 * resource embedded in this assembly. The references group is built separately by
 * CreateReferencesToolGroup from the reference GUIDs in Data, and Save or SaveAsync writes the
 * GUIDs of its current children back before the base save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Layout;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    /// <summary>
    /// Класс содержит и управляет справочниками вспомогательных инструментов: Избранные, Математические функции, Функции шаблонов, Ссылки.
    /// </summary>
    public sealed class CommonToolsManager : SettingsContainer<ToolsManagerData>
    {
        #region static

        /// <summary>
        /// Display name for the root of the tools tree, taken from the localized resources.
        /// </summary>
        public static readonly string RootName = Strings.Texts.Tools;

        #endregion

        #region fields

        private readonly ServerConnection _connection;

        #endregion

        #region construction

        internal CommonToolsManager(ServerConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            // Load comes first because the groups built in UpdateTools read Favorites and Language
            // from Data.
            Load();
            UpdateTools();
        }

        #endregion

        #region SettingsContainer<ToolsManagerData> Members

        public override ServerConnection Connection => _connection;

        #endregion

        #region properties

        /// <summary>
        /// Возвращает или задает группу с избранными инструментами.
        /// </summary>
        public ToolGroup Favorites
        {
            // The favorites group lives in Data rather than in this class, so it is kept across
            // UpdateTools calls.
            get => Data.Favorites;
            private set => Data.Favorites = value;
        }

        /// <summary>
        /// Возвращает или задает язык отображения идентификаторов данных.
        /// </summary>
        public Language Language
        {
            // Language selects both the macro type headers and the configuration resource, so a
            // change reaches the groups only when UpdateTools runs again.
            get => Data.MacroLanguage;
            set => Data.MacroLanguage = value;
        }

        /// <summary>
        /// Возвращает группу с идентификаторами данных.
        /// </summary>
        public ToolGroup Macro { get; private set; }

        /// <summary>
        /// Возвращает группу с математическими функциями.
        /// </summary>
        public ToolGroup Math { get; private set; }

        /// <summary>
        /// Возвращает группу с функциями макросов.
        /// </summary>
        public ToolGroup Surrounds { get; private set; }

        /// <summary>
        /// Возвращает группу с избранными референсами.
        /// </summary>
        public ToolGroup References { get; private set; }

		/// <summary>
		/// Возвращает словарь [Название, Группа].
		/// </summary>
		public Dictionary<string, ToolGroup> Groups { get; set; }

        #endregion

        #region public method

        public override string Interface => "ToolManager";

        public override bool SupportsViews => false;

		/// <summary>
		/// Обновляет... инструменты.
		/// </summary>
		public void UpdateTools()
		{
			// A fresh dictionary on every call keeps keys from an earlier run from colliding; the
			// calls below fix the insertion order as favorites, macro language, then the groups
			// from the configuration resource.
			Groups = new Dictionary<string, ToolGroup>();

			CreateFavoritesToolGroup();
			CreateMacroLanguageToolGroup();
			CreateMathAndTemplatesToolGroups();
		}

		#endregion

		#region static methods

		/// <summary>
		/// Загружает конфигурацию инструментов на основе входящей сборки и имени её ресурса конфигурации. 
		/// </summary>
		/// <param name="assembly">Сборка, предоставляющая ресурс конфигурации.</param>
		/// <param name="fileName">Имя ресурса конфигурации в сборке.</param>
		public static List<ToolGroup> LoadGroups(Assembly assembly, string fileName)
		{
			// fileName must be the full manifest resource name, namespace prefix included, as
			// built in CreateMathAndTemplatesToolGroups; each loaded group has its children sorted
			// before the list is returned.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<ToolGroup>));

			using (var stream = assembly.GetManifestResourceStream(fileName))
			{
				var groups = (List<ToolGroup>)xmlSerializer.Deserialize(stream);

				foreach (var groupItem in groups)
				{
					groupItem.SortChildren(true);
				}

				return groups;
			}
		}

		/// <summary>
		/// Лоадит группу инструментов.
		/// </summary>
		/// <param name="assembly">Сборка.</param>
		/// <param name="fileName">Имя файла.</param>
		public static ToolGroup LoadGroup(Assembly assembly, string fileName)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(ToolGroup));

			using (var stream = assembly.GetManifestResourceStream(fileName))
			{
				var group = (ToolGroup)xmlSerializer.Deserialize(stream);				
				group.SortChildren(true);
				return group;
			}
		}

		#endregion

		#region Save

		#region override Save

		public override void Save()
		{
			// The stored list is rebuilt from the current children each time, so references
			// removed from the group, or skipped when it was created, vanish from the settings;
			// children that are not ReferenceGroup are ignored. References must already exist
			// through CreateReferencesToolGroup.
			Data.References.Clear();

			foreach (ReferenceGroup child in References.Children.OfType<ReferenceGroup>())
			{
				Data.References.Add(child.Guid);
			}

			base.Save();
		}

		#endregion

		#region override SaveAsync
		public override ValueTask SaveAsync(CancellationToken token = default)
		{
			// Same rebuild as in Save, done synchronously before the asynchronous base save
			// starts.
			Data.References.Clear();

			foreach (ReferenceGroup child in References.Children.OfType<ReferenceGroup>())
			{
				Data.References.Add(child.Guid);
			}
			return base.SaveAsync(token);
		}
		#endregion

		#endregion

		#region reference tool group

		/// <summary>
		/// Создает группу с избранными референсами.
		/// </summary>
		public void CreateReferencesToolGroup()
		{
			var groupName = Strings.Texts.ReferencesText;
			References = new ToolGroup(groupName)
			{
				Icon = IconImage.Get("References_small", null)
			};

			foreach (var guid in Data.References)
			{
				ReferenceInfo referenceInfo = _connection.ReferenceCatalog.Find(guid);

				// GUIDs the catalog no longer finds, or whose reference is not in the Normal
				// activity status, get no child, and the next Save drops them.
				if (referenceInfo != null && referenceInfo.ActivityStatus == GroupActivityStatus.Normal)
				{
					References.Children.Add(new ReferenceGroup(referenceInfo));
				}
			}
		}

		#endregion

		#region private methods

		private void CreateFavoritesToolGroup()
		{
			var groupName = Strings.Texts.FavoritesText;
			// An existing favorites group from Data is kept; a new empty one is created only when
			// Data has none.
			Favorites ??= new ToolGroup(groupName);

			Favorites.Icon = IconImage.Get("Favorites_small", null);
			Groups.Add(Favorites.Name, Favorites);
		}

		private void CreateMacroLanguageToolGroup()
		{
			var groupName = Strings.Texts.MacroLanguageToolsText;
			ToolGroupHeader[] groupHeaders = GetMacroTypeHeaders();
			// The header gathers the macro language type headers under one static group tied to
			// MacroProvider, and ToolsLoader produces the group for the current Language from it.
			var header = new ToolGroupStaticHeader(groupName, IconImage.Get("ScriptRun_small", null), typeof(MacroProvider), groupHeaders);
			Macro = ToolsLoader.Load(header, Language);
			Groups.Add(Macro.Name, Macro);
		}

		private void CreateMathAndTemplatesToolGroups()
		{
			var mathToolGroupName = Strings.Texts.MathematicalToolsText;
			var templatesToolGroupName = Strings.Texts.TemplatesToolsText;

			var path = $"{typeof(CommonToolsManager).Namespace}.";
			// With English the resource name becomes
			// "SelroLia.DOCs.Model.Macros.Tools.Tools_en.conf", otherwise
			// "SelroLia.DOCs.Model.Macros.Tools.Tools.conf".
			path += Language == Language.EN ? "Tools_en.conf" : "Tools.conf";

			foreach (var group in LoadGroups(typeof(CommonToolsManager).Assembly, path))
			{
				var key = group.Name;

				// Groups whose names differ from both localized titles are mapped by name:
				// "Mathematical" or "Математические" go to the math key and every other name to
				// the templates key, so two unmatched non-math groups make Groups.Add throw on the
				// duplicate key.
				if (!group.Name.OneOf(mathToolGroupName, templatesToolGroupName))
				{
					key = group.Name == "Mathematical" || group.Name == "Математические" ? mathToolGroupName : templatesToolGroupName;
				}					

				Groups.Add(key, group);
			}

			// Both keys must exist after the loop, otherwise the indexer throws
			// KeyNotFoundException.
			Math = Groups[mathToolGroupName];
			Math.Icon = IconImage.Get("Func_small", null);
			Surrounds = Groups[templatesToolGroupName];
			Surrounds.Icon = IconImage.Get("Trip_small", null);
		}

		private ToolGroupHeader[] GetMacroTypeHeaders()
		{
			// Union keeps only the first of headers that compare equal, in the order default
			// types, additional types, main types.
			return GetDefaultTypeHeaders().Union(GetAdditionalTypeHeaders()).Union(GetMainTypeGroupHeaders()).ToArray();
		}

		private static ToolGroupHeader[] GetMainTypeGroupHeaders()
		{
			var mainTypes = new[]
			{
				new Tuple<Type, string>(typeof(ReferenceAccessor), Strings.Texts.Reference),
				new Tuple<Type, string>(typeof(ClassObjectAccessor), Strings.Texts.Class),
				new Tuple<Type, string>(typeof(BusinessProcessesReferenceAccessor), Strings.Texts.BusinessProcessesText),
				new Tuple<Type, string>(typeof(DataExchangeAccessor), Strings.Texts.DataExchange),
				new Tuple<Type, string>(typeof(NomenclatureReferenceAccessor), Strings.Texts.BOMText),
				new Tuple<Type, string>(typeof(ParameterAccessor), Strings.Texts.ParameterText),
				new Tuple<Type, string>(typeof(UserDialogObjectAccessor), Strings.Texts.UserDialog),
				new Tuple<Type, string>(typeof(IconAccessor), Strings.Texts.Icon),
				new Tuple<Type, string>(typeof(AccessAccessor), Strings.Texts.Access),
			};

			// These nine headers do not depend on Language and are all marked neutral.
			return mainTypes.Select(p => new ToolGroupHeader(p.Item2, p.Item1) { IsNeutral = true }).ToArray();
		}

		private ToolGroupHeader[] GetAdditionalTypeHeaders()
		{
			// Each branch returns eight type headers, the English-named types for English and the
			// Russian-named ones otherwise.
			if (Language == Language.EN)
			{
				return new[]
				{
					typeof(CopiedObjects),
					typeof(ValueListItem),
					typeof(RefObjList),
					typeof(ReportRef),
					typeof(WindowObj),
					typeof(ReportResult),
					typeof(RefObjInstance),
					typeof(LayoutItemObj),
				}.Select(t => new ToolGroupHeader(t)).ToArray();
			}

			return new[]
			{
				typeof(СкопированныеОбъекты),
				typeof(ЗначениеСписка),
				typeof(Объекты),
				typeof(Отчёт),
				typeof(Окно),
				typeof(РезультатОтчёта),
				typeof(ЭкземплярОбъекта),
				typeof(ЭлементУправления),
			}.Select(t => new ToolGroupHeader(t)).ToArray();
		}

		private ToolGroupHeader[] GetDefaultTypeHeaders()
		{
			// Only ReferenceObject and InputDialog get nested headers, for AccessDirection and
			// MaskType; the other four types get null children.
			var subTypesMap = new Dictionary<DefaultSupportedType, List<DefaultSupportedType>>
			{
				{ DefaultSupportedType.ReferenceObject, new List<DefaultSupportedType> { DefaultSupportedType.AccessDirection } },
				{ DefaultSupportedType.InputDialog, new List<DefaultSupportedType> { DefaultSupportedType.MaskType } },
			};

			var types = new[]
			{
				DefaultSupportedType.ReferenceObject,
				DefaultSupportedType.HierarchyLink,
				DefaultSupportedType.InputDialog,
				DefaultSupportedType.SignatureObject,
				DefaultSupportedType.SignatureType,
				DefaultSupportedType.MailTask,
			};

			return types.Select(dt =>
			{
				var type = AccessorManager.GetDefaultTypeClass(dt, Language);
				// Sub-types for which no class exists in the current language are removed by
				// SkipNulls before headers are made.
				var children = subTypesMap.TryGetValue(dt, out var childrenTypes)
						? childrenTypes.Select(t => AccessorManager.GetDefaultTypeClass(t, Language)).SkipNulls().Select(t => new ToolGroupHeader(t)).ToArray()
						: null;

				return new ToolGroupHeader(type, children);
			}).ToArray();
		}
		#endregion
	}
}
