using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Base for selecting objects across several catalogues; Initialize must run before any member
	/// is used, since all of them read _dialog.
	/// </summary>
	public abstract class SelectObjectsDialogAccessor<T, TList> : MarshalByRefObject
		where T : ObjectAccessor
		where TList : ObjectAccessorList<T>, new()
	{
		protected ISelectObjectsFromReferencesDialog _dialog;
		protected MacroContext _context;
		internal SelectObjectsDialogAccessor()
		{
		}

		protected abstract T CreateObjectInstance(ReferenceObject refObj, MacroContext context);
		protected abstract TList CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context);

		/// <summary>
		/// Создание нового экземпляра <see cref="SelectObjectsFromReferencesDialog"/>
		/// </summary>
		internal void Initialize(MacroContext context)
		{
			_context = context;
			// The dialog is created without a catalogue name; the catalogues offered are chosen by
			// the dialog itself.
			_dialog = _context.CreateSelectObjectsDialogFromReferences();

			// Registration happens only after the dialog exists.
			_context.Register(this);
		}

		/// <summary>
		/// Выбранные объекты.
		/// </summary>
		[Info(Language.EN, "Selected Objects")]
		public TList SelectedObjects => CreateListInstance(_dialog.SelectedObjects, _context);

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
	}

	[TypeInfo(Language.EN, "Select Objects From References Dialog")]
	public class SelectObjectsFromReferencesDialog : SelectObjectsDialogAccessor<RefObj, RefObjList>
	{
		protected override RefObj CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return RefObj.CreateInstance(refObj, context);
		}

		protected override RefObjList CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			// The list is always initialized from the dialog's result with no empty-input
			// shortcut.
			var list = context.CreateInstance<RefObjList>();
			list.Initialize(refObjList, context, null);
			return list;

		}
	}

	/// <summary>
	/// Russian variant; Key links each member to its English counterpart so macros in either
	/// language see the same options and results.
	/// </summary>
	[TypeInfo(Language.RU, "Диалог выбора объектов из справочников", Key = "SelectObjectsFromReferencesDialog")]
	public class ДиалогВыбораОбъектовИзСправочников: SelectObjectsDialogAccessor<Объект, Объекты>
	{
		protected override Объект CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return Объект.CreateInstance(refObj, context);
		}

		protected override Объекты CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			var list = context.CreateInstance<Объекты>();
			list.Initialize(refObjList, context, null);
			return list;
		}

		/// <summary>
		/// Выбранные объекты.
		/// </summary>
		[Info(Language.RU, "Выбранные объекты", Key = "SelectedObjects")]
		public Объекты ВыбранныеОбъекты => SelectedObjects;

		/// <summary>
		/// Выводит диалог выбора на экран.Возвращаемое значение определяет, нажата ли кнопка OK (true) или Cancel (false).
		/// </summary>
		[Info(Language.RU, "Показать", Key = "Show")]
		public bool Показать()
		{
			// Forwards to Show, so both names open the same dialog and return true for OK and
			// false for Cancel.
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
	}
 }
