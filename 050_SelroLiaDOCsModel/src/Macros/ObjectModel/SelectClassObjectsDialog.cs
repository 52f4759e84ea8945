/*
 * Wraps a class-object selection dialog for macros. Initialize takes the macro context and a
 * reference name, has the context create the dialog and registers this wrapper with it; after
 * that, every property and Show forward to that dialog. The selected and allowed class lists are
 * rebuilt on each read by the abstract CreateClassObjectInstance, so each subclass chooses the
 * accessor type it hands out. On write, the lists are cast back to ClassObject.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public abstract class SelectClassObjectsDialogAccessor<T> : MarshalByRefObject where T : ClassObjectAccessor
	{
		protected ISelectClassObjectsDialog Dialog { get; private set; }

		protected MacroContext Context { get; private set; }

		/// <summary>
		/// The internal constructor leaves Dialog and Context unset, so Initialize must run before
		/// any property or Show is used.
		/// </summary>
		internal SelectClassObjectsDialogAccessor() { }

		/// <summary>
		/// Заголовок диалога
		/// </summary>
		[Info(Language.EN, "Caption")]
		public string Caption
		{
			get => Dialog.Caption;
			set => Dialog.Caption = value;
		}

		/// <summary>
		/// Выбранные типы объектов
		/// </summary>
		[Info(Language.EN, "Selected classes")]
		public T[] SelectedClasses
		{
			// Each read creates new accessor objects from the dialog's current selection, so
			// callers get a fresh array rather than a live view.
			get => Dialog.SelectedClassObjects.Select(co => CreateClassObjectInstance(co, Context)).ToArray();
			// A T is first cast to its base ClassObjectAccessor, and then that type's conversion
			// to ClassObject is applied.
			set => Dialog.SelectedClassObjects = value.Select(v => (ClassObject)(ClassObjectAccessor)v).ToArray();
		}

		/// <summary>
		/// Типы, доступные для выбора
		/// </summary>
		[Info(Language.EN, "Allowed classes")]
		public T[] AllowedClasses
		{
			get => Dialog.AllowedClassObjects.Select(co => CreateClassObjectInstance(co, Context)).ToArray();
			set => Dialog.AllowedClassObjects = value.Select(v => (ClassObject)(ClassObjectAccessor)v).ToArray();
		}

		/// <summary>
		/// Данное свойство устанавливает возможность выборки абстрактных типов объектов.
		/// </summary>
		[Info(Language.EN, "Select abstract classes")]
		public bool SelectAbstractClasses
		{
			get => Dialog.SelectAbstractClasses;
			set => Dialog.SelectAbstractClasses = value;
		}

		/// <summary>
		/// Автоматический выбор флажков при выборе типов объектов.
		/// </summary>
		[Info(Language.EN, "Checkboxes auto selection")]
		public bool CheckboxesAutoSelection
		{
			get => Dialog.CheckboxesAutoSelection;
			set => Dialog.CheckboxesAutoSelection = value;
		}

		/// <summary>
		/// Выбор методом флажков в диалоге выбора типов объектов.
		/// </summary>
		[Info(Language.EN, "Checkbox selection")]
		public bool CheckboxSelection
		{
			get => Dialog.CheckboxSelection;
			set => Dialog.CheckboxSelection = value;
		}

		/// <summary>
		/// Показать диалог
		/// </summary>
		[Info(Language.EN, "Show")]
		public bool Show()
		{
			return Dialog.Show();
		}

		internal void Initialize(MacroContext context, string referenceName)
		{
			Context = context;
			Dialog = Context.CreateSelectClassObjectsDialog(referenceName);
			Context.Register(this);
		}

		/// <summary>
		/// Called by the class-list getters with the stored Context to wrap each ClassObject in the
		/// subclass's accessor type.
		/// </summary>
		protected abstract T CreateClassObjectInstance(ClassObject classObject, MacroContext context);
	}

	/// <summary>
	/// Диалог выбора типов объектов
	/// </summary>
	[TypeInfo(Language.EN, "Select ClassObjects Dialog")]
	public class SelectClassObjectsDialog : SelectClassObjectsDialogAccessor<ClassRefObj>
	{
		protected override ClassRefObj CreateClassObjectInstance(ClassObject classObject, MacroContext context)
			=> ClassRefObj.CreateInstance(classObject, context);
	}
}
