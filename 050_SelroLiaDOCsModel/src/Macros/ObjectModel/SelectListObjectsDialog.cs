/*
 * Exposes a list-selection dialog to macros. A generic base class holds an
 * ISelectListObjectsDialog obtained from a MacroContext and forwards its settings to it. Two
 * subclasses supply English-named and Russian-named accessor types for single objects and for
 * object lists. Initialize must run first, because every member reads Dialog and Context, and only
 * Initialize assigns them. Setters unwrap accessors to their ReferenceObject, while getters and
 * column callbacks wrap ReferenceObject values back into accessors through the two abstract
 * factory methods.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
	using SelroLia.DOCs.Model.References;

	#region Dialog

	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain use the instance
	/// by reference.
	/// </summary>
	public abstract class SelectListObjectsDialogAccessor<T, TList> : MarshalByRefObject
		where T : ObjectAccessor
		where TList : ObjectAccessorList<T>, new()
	{
		protected ISelectListObjectsDialog Dialog { get; private set; }
		protected MacroContext Context { get; private set; }

		internal SelectListObjectsDialogAccessor()
		{
		}

		[Info(Language.EN, "Caption")]
		public string Caption
		{
			get => Dialog.Caption;
			set => Dialog.Caption = value;
		}

		[Info(Language.EN, "Allow order result")]
		public bool AllowOrderResult
		{
			get => Dialog.AllowOrderResult;
			set => Dialog.AllowOrderResult = value;
		}

		[Info(Language.EN, "Show search panel")]
		public bool ShowSearchPanel
		{
			get => Dialog.ShowSearchPanel;
			set => Dialog.ShowSearchPanel = value;
		}

		[Info(Language.EN, "Hide default columns")]
		public bool HideDefaultColumns
		{
			get => Dialog.HideDefaultColumns;
			set => Dialog.HideDefaultColumns = value;
		}

		[Info(Language.EN, "Mirror dialog")]
		public bool MirrorDialog
		{
			get => Dialog.MirrorDialog;
			set => Dialog.MirrorDialog = value;
		}

		[Info(Language.EN, "List objects")]
		public TList ListObjects
		{
			// Each read calls CreateListInstance over the dialog's current list. Assigning null
			// passes null to the dialog; otherwise each accessor is unwrapped to its Object.
			get => CreateListInstance(Dialog.ListObjects, Context);
			set => Dialog.ListObjects = value?.Select(o => o.Object).ToList();
		}

		[Info(Language.EN, "Selected objects")]
		public TList SelectedObjects
		{
			get => CreateListInstance(Dialog.SelectedObjects, Context);
			// Unwraps the same way as ListObjects, but the dialog receives an array here instead
			// of a list.
			set => Dialog.SelectedObjects = value?.Select(o => o.Object).ToArray();
		}

		[Info(Language.EN, "Show")]
		public bool Show()
		{
			return Dialog.Show();
		}

		public virtual void AddColumn(string name, Func<T, string> calculateValue)
		{
			// The dialog calls the column function with a raw ReferenceObject. The lambda wraps it
			// into a T on every call, so calculateValue only ever sees accessors.
			Dialog.AddColumn(name, obj => calculateValue(CreateObjectInstance(obj, Context)));
		}

		protected abstract T CreateObjectInstance(ReferenceObject refObj, MacroContext context);
		protected abstract TList CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context);

		internal void Initialize(MacroContext context, TList listObjects)
		{
			Context = context;

			// Entries that are null, or whose Object is null, are dropped before the dialog is
			// built. For example, three entries where one is null and one wraps a null object give
			// a dialog list of one ReferenceObject.
			Dialog = Context.CreateSelectListObjectsDialog(listObjects.Where(o => (object)((ObjectAccessor)o)?.Object != null).Select(o => o.Object).ToList());

			// Registration comes after Dialog is assigned, so the accessor handed to the context
			// already has its dialog.
			Context.Register(this);
		}
	}

	#endregion

	#region Аксессоры

	[TypeInfo(Language.EN, "Select Objects Dialog")]
	public class SelectListObjectsDialog : SelectListObjectsDialogAccessor<RefObj, RefObjList>
	{
		protected override RefObj CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return RefObj.CreateInstance(refObj, context);
		}

		protected override RefObjList CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			// Null or empty input yields a plain new RefObjList that is neither taken from the
			// context nor initialized. Any other input goes through context.CreateInstance and
			// Initialize.
			if (refObjList.IsNullOrEmpty())
				return new RefObjList();

			var list = context.CreateInstance<RefObjList>();

			list.Initialize(refObjList, context, null);

			return list;
		}

		[Info(Language.EN, "Add column")]
		public override void AddColumn(string name, Func<RefObj, string> calculateValue)
		{
			// Forwards to the base method, which wraps each ReferenceObject into a RefObj before
			// calculateValue runs.
			base.AddColumn(name, obj => calculateValue(obj));
		}
	}

	/// <summary>
	/// Properties here forward either straight to Dialog or to the English-named base members, so
	/// both sets of names act on the same dialog state.
	/// </summary>
	[TypeInfo(Language.RU, "Диалог выбора набора объектов", Key = "SelectListObjectsDialog")]
	public class ДиалогВыбораОбъектовИзНабора : SelectListObjectsDialogAccessor<Объект, Объекты>
	{
		[Info(Language.RU, "Заголовок")]
		public string Заголовок
		{
			get => Dialog.Caption;
			set => Dialog.Caption = value;
		}

		[Info(Language.RU, "Сортировать вручную")]
		public bool СортироватьВручную
		{
			get => Dialog.AllowOrderResult;
			set => Dialog.AllowOrderResult = value;
		}

		[Info(Language.RU, "Отображать строку поиска")]
		public bool ОтображатьСтрокуПоиска
		{
			get => Dialog.ShowSearchPanel;
			set => Dialog.ShowSearchPanel = value;
		}

		[Info(Language.EN, "Скрыть системные колонки")]
		public bool СкрытьСистемныеКолонки 
		{
			get => Dialog.HideDefaultColumns;
			set => Dialog.HideDefaultColumns = value;
		}

		[Info(Language.RU, "Отзеркалить диалог")]
		public bool ОтзеркалитьДиалог
		{
			get => Dialog.MirrorDialog;
			set => Dialog.MirrorDialog = value;
		}

		[Info(Language.RU, "Набор объектов")]
		public Объекты НаборОбъектов
		{
			// Goes through ListObjects, so it has the same wrapping, unwrapping and null handling.
			get => ListObjects;
			set => ListObjects = value;
		}

		[Info(Language.RU, "Выбранные объекты")]
		public Объекты ВыбранныеОбъекты
		{
			get => SelectedObjects;
			set => SelectedObjects = value;
		}

		[Info(Language.RU, "Показать")]
		public bool Показать()
		{
			return Dialog.Show();
		}

		[Info(Language.RU, "Добавить колонку")]
		public void ДобавитьКолонку(string наименованиеКолонки, Func<Объект, string> методВычисленияЗначения)
		{
			base.AddColumn(наименованиеКолонки, obj => методВычисленияЗначения(obj));
		}

		protected override Объект CreateObjectInstance(ReferenceObject refObj, MacroContext context)
		{
			return Объект.CreateInstance(refObj, context);
		}

		protected override Объекты CreateListInstance(IEnumerable<ReferenceObject> refObjList, MacroContext context)
		{
			// Follows the same empty-input rule as the English variant: null or empty input gives
			// a bare new Объекты.
			if (refObjList.IsNullOrEmpty())
				return new Объекты();


			var list = context.CreateInstance<Объекты>();

			list.Initialize(refObjList, context, null);

			return list;
		}
	}

	#endregion
}
