/*
 * Exposes to macros a dialog for picking objects from one named reference. A generic base class
 * owns an ISelectObjectDialog created by Initialize and forwards settings to it, such as filter,
 * focus, root object, view and catalog. Returned ReferenceObject and ComplexHierarchyLink values
 * are wrapped into accessor types through three abstract factory methods. Two subclasses fill
 * those factories, one with English-named accessor types and one with Russian-named ones. The
 * Russian class adds properties that forward to the English-named base members, so both names read
 * and write the same dialog. Initialize has to be called before any other member, since _dialog
 * and _context stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// The type parameters pair an object accessor with its list type and a hierarchy-link accessor
	/// with its list type. The new() constraints require both list types to have a parameterless
	/// constructor.
	/// </summary>
	public abstract class SelectObjectDialogAccessor<T, TList, H, HList> : MarshalByRefObject
		where T : ObjectAccessor
		where TList : ObjectAccessorList<T>, new()
		where H : HierarchyLinkAccessor
		where HList : HierarchyLinkAccessorList<H>, new()
	{
		protected ISelectObjectDialog _dialog;
		protected MacroContext _context;
		internal SelectObjectDialogAccessor()
		{
		}

		protected abstract T CreateObjectInstance(ReferenceObject refObj, MacroContext context);
		protected abstract TList CreateObjectsListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context);
		protected abstract HList CreateHierarchyLinksListInstance(IEnumerable<ComplexHierarchyLink> linksList, MacroContext context);

		/// <summary>
		/// Создание нового экземпляра <see cref="SelectObjectsDialog"/>
		/// </summary>
		internal void Initialize(MacroContext ctx, string referenceName)
		{
			_context = ctx;
			// The dialog is bound to the reference named by referenceName. The Filter setter later
			// reads that reference's description or its parameter group.
			_dialog = _context.CreateSelectObjectDialog(referenceName);

			_context.Register(this);
		}

		[Info(Language.EN, "Multiple Select")]
		public bool MultipleSelect
		{
			get => _dialog.MultipleSelect;
			set => _dialog.MultipleSelect = value;
		}

		[Info(Language.EN, "Filter")]
		public string Filter
		{
			get => _dialog.Filter.ToString();
			// The text is parsed against ReferenceInfo.Description when ReferenceInfo is present,
			// and otherwise against the reference's ParameterGroup. Reading turns the stored
			// filter back into text with ToString.
			set => _dialog.Filter = SelroLia.DOCs.Model.Search.Filter.Parse(value, _dialog.ReferenceInfo?.Description ?? _dialog.Reference.ParameterGroup);
		}

		[Info(Language.EN, "Checkbox Selection")]
		public bool CheckboxSelection
		{
			get => _dialog.CheckboxSelection;
			set => _dialog.CheckboxSelection = value;
		}

		[Info(Language.EN, "Checkboxes Auto Selection")]
		public bool CheckboxesAutoSelection
		{
			get => _dialog.CheckboxesAutoSelection;
			set => _dialog.CheckboxesAutoSelection = value;
		}

		[Info(Language.EN, "Selected hierarchy links")]
		public HList SelectedHierarchyLinks => CreateHierarchyLinksListInstance(_dialog.SelectedHierarchyLinks, _context);

		[Info(Language.EN, "Focused Object")]
		public T FocusedObject
		{
			get { return CreateObjectInstance(_dialog.FocusedObject, _context); }
			// The accessor is converted to ReferenceObject by explicit cast, and the dialog's
			// SelectedObjects is then set to null. When both focus and a selection are wanted,
			// SelectedObjects must therefore be assigned after FocusedObject.
			set { _dialog.FocusedObject = (ReferenceObject)value; _dialog.SelectedObjects = null; }
		}

		[Info(Language.EN, "Selected Objects")]
		public TList SelectedObjects
		{
			get {
				// Builds a list from the dialog's current selection on every read.
				return CreateObjectsListInstance(_dialog.SelectedObjects, _context);
			}
			set {
				// A null list passes null to the dialog. Otherwise each accessor is unwrapped to
				// its Object and passed as an array.
				_dialog.SelectedObjects = value?.Select(o => o.Object).ToArray();
			}
		}

		[Info(Language.EN, "Focused hierarchy link")]
		public H FocusedHierarchyLink => SelectedHierarchyLinks.FirstOrDefault();

		/// <summary>
		/// Родительский Объект
		/// </summary>
		[Info(Language.EN, "Root Object")]
		public T RootObject
		{
			get { return CreateObjectInstance(_dialog.RootObject, _context); }
			// Unlike the FocusedObject setter, this leaves SelectedObjects as it is.
			set { _dialog.RootObject = (ReferenceObject)value; }
		}

		/// <summary>
		/// Выводит диалог выбора на экран. Возвращаемое значение определяет, нажата ли кнопка OK (true) или Cancel (false).
		/// </summary>
		[Info(Language.EN, "Show")]
		public bool Show()
		{
			return _dialog.Show();
		}

		/// <summary>
		/// Заголовок диалогового окна выбора.
		/// </summary>
		[Info(Language.EN, "Caption")]
		public string Caption
		{
			get => _dialog.Caption;
			set => _dialog.Caption = value;
		}

		/// <summary>
		/// Вид.
		/// </summary>
		[Info(Language.EN, "View")]
		public string View
		{
			get => _dialog.View;
			set => _dialog.View = value;
		}

		/// <summary>
		/// Каталог.
		/// </summary>
		[Info(Language.EN, "Catalog")]
		public string Catalog
		{
			get => _dialog.Catalog;
			set => _dialog.Catalog = value;
		}

		[Info(Language.EN, "Catalog Folder")]
		public string CatalogFolder
		{
			get => _dialog.CatalogFolder;
			set => _dialog.CatalogFolder = value;
		}

		/// <summary>
		/// Отображать панель кнопок.
		/// </summary>
		[Info(Language.EN, "Show Toolbar")]
		public bool ShowToolbar
		{
			get => _dialog.ShowToolbar;
			set => _dialog.ShowToolbar = value;
		}

		/// <summary>
		/// Режим Прототипов.
		/// </summary>
		[Info(Language.EN, "Prototype Mode")]
		public bool PrototypeMode
		{
			get => _dialog.PrototypeMode;
			set => _dialog.PrototypeMode = value;
		}
	}
	
	[TypeInfo(Language.EN, "Select Objects Dialog")]
	public class SelectObjectsDialog : SelectObjectDialogAccessor<RefObj, RefObjList, HierarchyLink, HierarchyLinkList>
	{
		protected override RefObj CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return RefObj.CreateInstance(refObj, context);
		}

		protected override RefObjList CreateObjectsListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			// There is no shortcut for null or empty input here. Every call takes a list from the
			// context and runs Initialize on whatever the dialog returned.
			var list = context.CreateInstance<RefObjList>();
			list.Initialize(refObjList, context, null);
			return list;
		}

		protected override HierarchyLinkList CreateHierarchyLinksListInstance(IEnumerable<ComplexHierarchyLink> linksList, MacroContext context)
		{
			// Links are initialized with only the sequence and the context, without the third
			// argument that the object lists receive.
			var list = context.CreateInstance<HierarchyLinkList>();
			list.Initialize(linksList, context);
			return list;

		}
	}

	/// <summary>
	/// Each Key in the Info attributes below names the English base member with the same role.
	/// </summary>
	[TypeInfo(Language.RU, "Диалог выбора объектов", Key = "SelectObjectsDialog")]
	public class ДиалогВыбораОбъектов : SelectObjectDialogAccessor<Объект, Объекты, Подключение, Подключения>
	{
		protected override Объект CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return Объект.CreateInstance(refObj, context);
		}

		protected override Объекты CreateObjectsListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			// As in the English variant, there is no empty-input shortcut.
			var list = context.CreateInstance<Объекты>();
			list.Initialize(refObjList, context, null);
			return list;
		}

		protected override Подключения CreateHierarchyLinksListInstance(IEnumerable<ComplexHierarchyLink> linksList, MacroContext context)
		{
			var list = context.CreateInstance<Подключения>();
			list.Initialize(linksList, context);
			return list;
		}

		[Info(Language.RU, "Множественный выбор", Key = "MultipleSelect")]
		public bool МножественныйВыбор
		{
			get { return MultipleSelect; }
			set { MultipleSelect = value; }
		}

		[Info(Language.RU, "Фильтр", Key = "Filter")]
		public string Фильтр
		{
			get { return Filter; }
			// Goes through the base Filter property, so the same parsing and reference lookup
			// apply.
			set { Filter = value; }
		}

		[Info(Language.RU, "Выбор флажками", Key = "CheckboxSelection")]
		public bool ВыборФлажками
		{
			get { return CheckboxSelection; }
			set { CheckboxSelection = value; }
		}

		[Info(Language.RU, "Авто выбор флажками", Key = "CheckboxesAutoSelection")]
		public bool АвтоВыборФлажками
		{
			get { return CheckboxesAutoSelection; }
			set { CheckboxesAutoSelection = value; }
		}

		[Info(Language.RU, "Выбранные объекты", Key = "SelectedObjects")]
		public Объекты ВыбранныеОбъекты
		{
			get => SelectedObjects;
			set => SelectedObjects = value;
		}

		[Info(Language.RU, "Выбранные подключения", Key = "SelectedHierarchyLinks")]
		public Подключения ВыбранныеПодключения => SelectedHierarchyLinks;

		[Info(Language.RU, "Фокусированный объект", Key = "FocusedObject")]
		public Объект ФокусированныйОбъект
		{
			get { return FocusedObject; }
			// Assigning here also clears the dialog's SelectedObjects, through the base
			// FocusedObject setter.
			set { FocusedObject = value; }
		}

		[Info(Language.RU, "Фокусированное подключение", Key = "FocusedHierarchyLink")]
		public Подключение ФокусированноеПодключение => SelectedHierarchyLinks.FirstOrDefault();

		/// <summary>
		/// Родительский Объект
		/// </summary>
		[Info(Language.RU, "Корневой объект", Key = "RootObject")]
		public Объект КорневойОбъект
		{
			get { return RootObject; }
			// Unlike ФокусированныйОбъект, assigning the root does not touch the selection.
			set { RootObject = value; }
		}

		/// <summary>
		/// Выводит диалог выбора на экран.Возвращаемое значение определяет, нажата ли кнопка OK (true) или Cancel (false).
		/// </summary>
		[Info(Language.RU, "Показать", Key = "Show")]
		public bool Показать()
		{
			return Show();
		}

		/// <summary>
		/// Заголовок диалогового окна выбора.
		/// </summary>
		[Info(Language.RU, "Заголовок", Key = "Caption")]
		public string Заголовок
		{
			get => Caption;
			set => Caption = value;
		}

		/// <summary>
		/// Вид.
		/// </summary>
		[Info(Language.RU, "Вид", Key = "View")]
		public string Вид
		{
			get => View;
			set => View = value;
		}

		/// <summary>
		/// Каталог.
		/// </summary>
		[Info(Language.RU, "Каталог", Key = "Catalog")]
		public string Каталог
		{
			get => Catalog;
			set => Catalog = value;
		}

		[Info(Language.RU, "Папка каталога", Key = "CatalogFolder")]
		public string ПапкаКаталога
		{
			get => CatalogFolder;
			set => CatalogFolder = value;
		}

		/// <summary>
		/// Отображать панель кнопок.
		/// </summary>
		[Info(Language.RU, "Показать панель кнопок", Key = "ShowToolbar")]
		public bool ПоказатьПанельКнопок
		{
			get => ShowToolbar;
			set => ShowToolbar = value;
		}

		/// <summary>
		/// Режим Прототипов.
		/// </summary>
		[Info(Language.RU, "Режим Прототипов", Key = "PrototypeMode")]
		public bool РежимПрототипов
		{
			get => PrototypeMode;
			set => PrototypeMode = value;
		}
	}
}
