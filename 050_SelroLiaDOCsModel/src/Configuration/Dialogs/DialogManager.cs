using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	/// <summary>
	/// Диалоговый менеджер - позволяет создавать и удалять диалоги и страницы, а так же проверяет затрагиваются ли страницы диалогами.
	/// </summary>
	public class DialogManager
	{
		/// <summary>
		/// Конструктор для создания нового экземпляра класса DialogManager, не привязанного к конкретному справочнику.
		/// Данный конструктор используется редакторами диалогов для создания и редактирования диалогов чужого справочника, до сохранения изменений.
		/// </summary>
		/// <param name="parameterGroup">Параметрическая группа.</param>
		internal DialogManager(ParameterGroup parameterGroup)
		{
			if (parameterGroup == null)
			{
				throw new ArgumentNullException(nameof(parameterGroup));
			}
			// Only reference groups, one-to-many tables and hierarchy tables carry dialogs; any
			// other group kind is refused.
			if (!parameterGroup.IsReference && !parameterGroup.IsTableOneToMany && !parameterGroup.IsHierarchyTable)
			{
				throw new NotSupportedException();
			}

			ParameterGroup = parameterGroup;
		}

		#region Properties

		/// <summary>
		/// DialogType.Windows (the default kind) is passed to the server and to new dialogs and
		/// pages; a subclass can override it to load and create another kind of dialog.
		/// </summary>
		internal virtual DialogType Type => DialogType.Windows;

		/// <summary>
		/// Обновление данных диалогов и страниц.
		/// </summary>
		public void Refresh()
		{
			ParameterGroupDialogData data = ParameterGroup.Connection.Server.GetDialogData(ParameterGroup.Id, (SelroLia.DOCs.Data.Dialogs.DialogType)Type);
			FillData(data);
		}

		/// <summary>
		/// Асинхронно обновляет данные диалогов и страниц.
		/// </summary>
		/// <returns>ValueTask.</returns>
		public async ValueTask RefreshAsync(CancellationToken token = default)
		{
			ParameterGroupDialogData data = await ParameterGroup.Connection.Server.GetDialogDataAsync(ParameterGroup.Id, (SelroLia.DOCs.Data.Dialogs.DialogType)Type, token).ConfigureAwait(false);
			FillData(data);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Заполняет список страниц и диалогов, затем пополняет списки страницами с исходным порядком и диалогами, отсортированными по порядку.
		/// </summary>
		private void FillData(ParameterGroupDialogData data)
		{
			List<DialogPage> pages = new List<DialogPage>(data.Pages.Count);
			foreach (Data.Dialogs.DialogPage pageData in data.Pages)
			{
				ClassObject classObject = null;

				// A class id of zero marks a group-wide page with no class. A page whose class
				// cannot be found in this group's classes is dropped from the new list, not kept
				// with a null class.
				if (pageData.ClassId != 0)
				{
					// A hierarchy table keeps no classes of its own, so class ids are looked up in
					// the master group.
					if (ParameterGroup.IsHierarchyTable)
					{
						classObject = ParameterGroup.MasterGroup.Classes.Find(pageData.ClassId);
					}
					else
					{
						classObject = ParameterGroup.Classes.Find(pageData.ClassId);
					}

					if (classObject == null)
					{
						continue;
					}
				}

				// Objects already held from an earlier load are refreshed in place rather than
				// replaced, so references held by callers stay valid across Refresh. On the first
				// load _pages is null and every page is created anew.
				DialogPage page = _pages?.Find(p => p.Id == pageData.Key.Id);
				if (page == null)
				{
					page = new DialogPage(ParameterGroup, classObject, pageData);
				}
				else
				{
					page.Refresh(pageData);
				}

				pages.Add(page);
			}

			List<Dialog> dialogs = new List<Dialog>(data.Dialogs.Count);
			foreach (Data.Dialogs.Dialog dialogData in data.Dialogs)
			{
				ClassObject classObject = null;

				if (dialogData.ClassId != 0)
				{
					if (ParameterGroup.IsHierarchyTable)
					{
						classObject = ParameterGroup.MasterGroup.Classes.Find(dialogData.ClassId);
					}
					else
					{
						classObject = ParameterGroup.Classes.Find(dialogData.ClassId);
					}
					if (classObject == null)
					{
						continue;
					}
				}

				Dialog dialog = _dialogs?.Find(d => d.Id == dialogData.Key.Id);
				if (dialog == null)
				{
					// Dialogs are built after all pages, because each dialog is given the new page
					// list to resolve its page references.
					dialog = new Dialog(ParameterGroup, classObject, dialogData, pages);
				}
				else
				{
					dialog.Refresh(dialogData, pages);
				}

				dialogs.Add(dialog);
			}

			// Both lists are replaced only at the end, so a failure partway through leaves the
			// previous data untouched. Items not returned by the server drop out here.
			_pages = pages;
			_dialogs = dialogs;
		}

		#endregion

		#region Fields

		private List<DialogPage> _pages;
		private List<Dialog> _dialogs;

		#endregion

		#region Public methods

		/// <summary>
		/// Параметрическая группа.
		/// </summary>
		public ParameterGroup ParameterGroup { get; private set; }

		/// <summary>
		/// Список страниц диалогов
		/// </summary>
		public ReadOnlyCollection<DialogPage> Pages => _pages.AsReadOnly();

		/// <summary>
		/// Полный неотсортированный список диалогов для всех классов объектов
		/// </summary>
		public List<Dialog> AllDialogs => _dialogs;

		/// <summary>
		/// Возвращает диалог справочника.
		/// </summary>
		public Dialog GetGroupDialog()
		{
			// The group dialog is the one with no class, and at most one such dialog is expected.
			// CreateGroupDialog refuses to add a second.
			return _dialogs.FirstOrDefault(d => d.Class == null);
		}

		/// <summary>
		/// Возвращает диалог класса объектов.
		/// </summary>
		/// <param name="classObject">Класс объектов</param>
		/// <returns>Диалог или null, если не найден</returns>
		public Dialog GetClassDialog(ClassObject classObject)
		{
			return _dialogs.FirstOrDefault(d => d.Class == classObject);
		}

		/// <summary>
		/// Удаляет диалог
		/// </summary>
		/// <param name="dialog">Диалог</param>
		internal void RemoveDialog(Dialog dialog)
		{
			_dialogs.Remove(dialog);
		}

		/// <summary>
		/// Удаляет страницу
		/// </summary>
		/// <param name="dialogPage">Страница диалога</param>
		internal void RemovePage(DialogPage dialogPage)
		{
			// Removing a page also detaches it from every group of every dialog, so no dialog
			// keeps pointing to a page that is gone.
			_pages.Remove(dialogPage);

			foreach (var dialog in _dialogs)
			{
				foreach (var dialogGroup in dialog.Groups)
				{
					dialogGroup.RemoveDialogPage(dialogPage);
				}
			}
		}

		internal void ValidateLicense()
		{
			// The licence required is the structure edit licence of the group's reference.
			// Creating pages and dialogs needs it, but removing them does not check it.
			if (!ParameterGroup.Connection.HasLicense(ParameterGroup.ReferenceGroup.ReferenceInfo.GetStructureEditLicense()))
			{
				throw new InvalidOperationException(string.Format(Messages.ReferenceStructureEditLicenseError, ParameterGroup.ReferenceGroup));
			}
		}

		/// <summary>
		/// Создает диалог справочника.
		/// </summary>
		/// <returns>Диалог</returns>
		public Dialog CreateGroupDialog()
		{
			// The licence is checked before any argument is validated, so a caller without the
			// structure edit licence gets the licence error even for null input.
			ValidateLicense();

			Dialog dialog = GetGroupDialog();
			if (dialog == null)
			{
				dialog = new Dialog(ParameterGroup, null, Type);
				_dialogs.Add(dialog);
				return dialog;
			}

			throw new InvalidOperationException(string.Format(Messages.DialogExistsError, ParameterGroup));
		}

		/// <summary>
		/// Создает диалог класса объектов
		/// </summary>
		/// <param name="classObject">Класс объектов</param>
		/// <returns>Диалог</returns>
		public Dialog CreateClassDialog(ClassObject classObject)
		{
			ValidateLicense();

			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			ValidateClassObject(classObject);

			Dialog dialog = GetClassDialog(classObject);
			if (dialog == null)
			{
				dialog = new Dialog(ParameterGroup, classObject, Type);
				_dialogs.Add(dialog);
				return dialog;
			}

			throw new InvalidOperationException(string.Format(Messages.DialogExistsError, classObject));
		}

		/// <summary>
		/// Создает страницу общих атрибутов
		/// </summary>
		/// <returns>Страница</returns>
		public DialogPage CreateGroupPage()
		{
			ValidateLicense();

			DialogPage dialogPage = new DialogPage(ParameterGroup, null, Type);
			_pages.Add(dialogPage);
			return dialogPage;
		}

		/// <summary>
		/// Создает страницу атрибутов класса объектов
		/// </summary>
		/// <param name="classObject">Класс объектов</param>
		/// <returns>Страница</returns>
		public DialogPage CreateClassPage(ClassObject classObject)
		{
			ValidateLicense();

			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			ValidateClassObject(classObject);

			DialogPage dialogPage = new DialogPage(ParameterGroup, classObject, Type);
			_pages.Add(dialogPage);
			return dialogPage;
		}

		private void ValidateClassObject(ClassObject classObject)
		{
			ParameterGroup parameterGroup = ParameterGroup.IsHierarchyTable ? ParameterGroup.MasterGroup : ParameterGroup;
			// The class must belong to the same group whose classes FillData searches, or it would
			// be dropped at the next refresh.
			if (parameterGroup.Id != classObject.Classes.Owner.Id)
			{
				throw new ArgumentException(
					string.Format(Messages.ItemDoesNotContainItemError, new object[] { Texts.Class, classObject, parameterGroup.Type, parameterGroup }),
					nameof(classObject));
			}
		}

		/// <summary>
		/// Возвращает диалог объекта. Если объект относится к классу, которому диалог не определен, возвращает диалог справочника для объекта.
		/// </summary>
		/// <param name="referenceObject">Объект справочника</param>
		/// <returns>Диалог</returns>
		public Dialog GetObjectDialog(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			// An object from another group would resolve to a dialog that does not belong to this
			// manager.
			if (referenceObject.Reference.ParameterGroup != ParameterGroup)
			{
				throw new ArgumentException(
					string.Format(Messages.ItemDoesNotContainItemError, new object[] { Texts.ObjectCaption, referenceObject, ParameterGroup.Type, ParameterGroup }),
					nameof(referenceObject));
			}

			ClassObject classObject = referenceObject.Class;
			// Walks up the base classes, so a class without its own dialog inherits the nearest
			// ancestor's. For a class C with base B and root A, where only A has a dialog, A's
			// dialog is returned. If no class in the chain has one, the group dialog is used.
			while (classObject != null)
			{
				if (classObject.Dialog == null)
				{
					classObject = classObject.Base;
				}
				else
				{
					return classObject.Dialog;
				}
			}

			return ParameterGroup.Dialog;
		}

		/// <summary>
		/// Возвращает диалог объекта для WEB. Если объект относится к классу, которому диалог не определен, возвращает диалог справочника для объекта.
		/// </summary>
		/// <param name="referenceObject">Объект справочника</param>
		/// <returns>Диалог</returns>
		public Dialog GetObjectWebDialog(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			if (referenceObject.Reference.ParameterGroup != ParameterGroup)
			{
				throw new ArgumentException(
					string.Format(Messages.ItemDoesNotContainItemError, new object[] { Texts.ObjectCaption, referenceObject, ParameterGroup.Type, ParameterGroup }),
					nameof(referenceObject));
			}

			ClassObject classObject = referenceObject.Class;
			while (classObject != null)
			{
				if (classObject.WebDialog == null)
				{
					classObject = classObject.Base;
				}
				else
				{
					return classObject.WebDialog;
				}
			}

			return ParameterGroup.WebDialog;
		}

		/// <summary>
		/// Возвращает первый найденный диалог класса для WEB. Если не найден, возвращает диалог справочника для WEB.
		/// </summary>
		/// <returns>Диалог</returns>
		public Dialog GetEmptyWebDialog()
		{
			// Returns the web dialog of the first class in AllClasses order that has one, whatever
			// the object is; the result depends on that order.
			for (int i = 0; ParameterGroup.Classes.AllClasses.Count > i; i++)
			{
				ClassObject classObject = ParameterGroup.Classes.AllClasses[i];
				if (classObject.WebDialog != null)
				{
					return classObject.WebDialog;
				}
			}
			return ParameterGroup.WebDialog;
		}

		/// <summary>
		/// Возвращает диалог связи справочника-иерархии. Если объект относится к классу, которому диалог не определен, возвращает диалог справочника для данной связи.
		/// </summary>
		/// <param name="link">Связь</param>
		/// <returns>Диалог</returns>
		public Dialog GetLinkDialog(ComplexHierarchyLink link)
		{
			if (link == null)
			{
				throw new ArgumentNullException(nameof(link));
			}

			// A link is accepted only when its reference's hierarchy group is this manager's
			// group, meaning the manager serves the hierarchy table.
			if (link.Reference.ParameterGroup.HierarchyGroup != ParameterGroup)
			{
				throw new ArgumentException(
					string.Format(Messages.ItemDoesNotContainItemError, new object[] { Texts.Link, link, ParameterGroup.Type, ParameterGroup }),
					nameof(link));
			}

			return GetLinkDialog(link.ChildObject);
		}

		/// <summary>
		/// Возвращает диалог связи справочника-иерархии. Если объект относится к классу, которому диалог не определен, возвращает диалог справочника для данной связи.
		/// </summary>
		/// <param name="linkChildObject">Дочерний объект связи</param>
		/// <returns>Диалог</returns>
		public Dialog GetLinkDialog(ReferenceObject linkChildObject)
		{
			if (linkChildObject == null)
			{
				throw new ArgumentNullException(nameof(linkChildObject));
			}

			// Unlike the object overload, this overload does not check which group the child
			// object belongs to.
			ClassObject classObject = linkChildObject.Class;
			while (classObject != null)
			{
				if (classObject.HierarchyLinkDialog == null)
				{
					classObject = classObject.Base;
				}
				else
				{
					return classObject.HierarchyLinkDialog;
				}
			}

			// When no class in the chain has a hierarchy link dialog, the fallback is this group's
			// ordinary dialog.
			return ParameterGroup.Dialog;
		}

		/// <summary>
		/// Проверяет, используется ли страница в каком-нибудь диалоге
		/// </summary>
		/// <param name="page">Страница</param>
		/// <returns>Да - если используется</returns>
		public bool IsUsed(DialogPage page)
		{
			// Compares against the pages held in each dialog group, so after RemovePage the
			// removed page no longer counts as used.
			return _dialogs.Any(dlg => dlg.Groups.Any(g => g.Pages.Contains(page)));
		}

		#endregion
	}
}
