/*
 * Front-end services that a macro context calls to interact with the user. They cover message and
 * question boxes, object property and class selection dialogs, and opening reference, project,
 * work, resource, file preview and working-page windows. The file also holds factories for input,
 * file, folder, waiting and selection dialogs, access to the selected objects and links and to the
 * current window, business-process and data-exchange dialogs, and running an action on the UI
 * thread. Initialize receives the MacroContext the implementation serves.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.WorkingPages;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Layout;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Catalogs;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Window = System.Windows.Window;

namespace SelroLia.DOCs.Model.Macros
{
	public interface IMacroContextUserInteraction
	{
		void Initialize(MacroContext context);

		#region Вызов диалоговых окон
		void ShowMessage(string caption, string text, params object[] args);

		bool ShowQuestion(string text);

		/// <summary>
		/// Returns a nullable bool, which allows null as a third result besides true and false.
		/// ShowQuestion returns a plain bool.
		/// </summary>
		bool? ShowQuestionWithCancel(string text);

		/// <summary>
		/// Only the object is required. caption defaults to null, inNewWindow to false and
		/// showConfirmationOnCancel to true. The mail task and mail message overloads take no
		/// options.
		/// </summary>
		bool ShowObjectPropertyDialog(ObjectAccessor @object, string caption = null, bool inNewWindow = false, bool showConfirmationOnCancel = true);

		bool ShowObjectPropertyDialog(MailTaskAccessor mailTaskAccessor);

		bool ShowObjectPropertyDialog(MailMessageAccessor mailMessageAccessor);

		ClassObject ShowClassObjectSelectionDialog(ParameterGroup parameterGroup, string caption = null);

		/// <summary>
		/// Every argument after the reference is optional and defaults to null.
		/// </summary>
		void OpenReferenceWindowCore(Reference reference, Filter filter = null, ReferenceObject rootObject = null, string viewName = null, CatalogFolder catalogFolder = null);

		/// <summary>
		/// Открытие редактора проекта
		/// </summary>
		/// <param name="projects">Коллекция объектов проекта</param>
		/// <param name="view">Вид редактора проекта</param>
		/// <param name="style">Стиль редактора проекта</param>
		void OpenProjectEditor(IEnumerable<ReferenceObject> projects, string view, string style);

		/// <summary>
		/// Открытие редактора работ, задействованных в проекте
		/// </summary>
		/// <param name="project">Объект проекта</param> 
		/// <param name="view">Вид редактора проекта</param>
		/// <param name="style">Стиль редактора проекта</param>
		void OpenWorksUsage(ReferenceObject project, string view, string style);
		
		/// <summary>
		/// Открытие редактора использования ресурсов
		/// </summary>
		/// <param name="projectElement">Элемент проекта</param>
		/// <param name="resource">Ресурс</param>
		/// <param name="view">Вид редактора проекта</param>
		/// <param name="style">Стиль редактора проекта</param>
		void OpenResourcesUsage(ReferenceObject projectElement, ReferenceObject resource, string view, string style);

		#endregion

		#region Работа с диалогами
		/// <summary>
		/// These Create methods return dialog interfaces, and each of those interfaces has its own
		/// Show method.
		/// </summary>
		IInputDialog CreateInputDialog();

		IOpenFileDialog CreateOpenFileDialog();

		IOpenFolderDialog CreateOpenFolderDialog();

		ISaveFileDialog CreateSaveFileDialog();

		/// <summary>
		/// One overload picks the reference by ReferenceInfo and the other by Reference.
		/// ISelectObjectDialog exposes both as read-only properties.
		/// </summary>
		ISelectObjectDialog CreateSelectObjectDialog(ReferenceInfo referenceInfo);

		ISelectObjectDialog CreateSelectObjectDialog(Reference reference);

		ISelectObjectsFromReferencesDialog CreateSelectObjectsFromReferencesDialog();

		ISelectListObjectsDialog CreateSelectListObjectsDialog(List<ReferenceObject> listObjects);

		ISelectClassObjectsDialog CreateSelectClassObjectsDialog(ParameterGroup parameterGroup);

		IWaitingDialog CreateWaitingDialogCore();

		#endregion

		#region Общие действия
		/// <summary>
		/// Each selection getter has a parameterless form and a form that takes a specific
		/// ILayoutItem.
		/// </summary>
		ReferenceObject[] GetSelectedObjects();

		ReferenceObject[] GetSelectedObjects(ILayoutItem layoutItem);

		ComplexHierarchyLink[] GetSelectedHierarchyLinks();

		ComplexHierarchyLink[] GetSelectedHierarchyLinks(ILayoutItem layoutItem);

		/// <summary>
		/// Обновление окна справочника
		/// </summary>
		void RefreshReferenceWindow();

		/// <summary>
		/// Обновление объектов справочника, отображаемых в текущем окне
		/// </summary>
		/// <param name="objects">Объекты справочника</param>
		void RefreshReferenceObjects(ICollection<ReferenceObject> objects);

		IWindow GetCurrentWindow();

		IProgressIndicator GetProgressIndicator();

		/// <summary>
		/// Its shape matches the createRunBusinessProcessContext Func taken by
		/// IBusinessProcessesAccessor.Run: procedure, objects, appendant objects and begin state
		/// in, object out. Here beginState defaults to null.
		/// </summary>
		object CreateRunBusinessProcessContext(
			ReferenceObject procedure,
			IEnumerable<ReferenceObject> objects,
			IEnumerable<ReferenceObject> appendantObjects,
			ReferenceObject beginState = null);
		
		/// <summary>
		/// Matches the Func&lt;ReferenceObject, IEnumerable&lt;ReferenceObject&gt;, bool&gt; that
		/// IBusinessProcessesAccessor.RunLinear takes for its dialog.
		/// </summary>
		bool ShowLinearBusinessProcessDialog(ReferenceObject procedure, IEnumerable<ReferenceObject> objects);

		bool ShowDataExchangeDialog(ReferenceObject masterDataBindingObject, object dataSettings);

		void ShowDataExchangeWaitDialog(ReferenceObject masterDataBindingObject, object dataSettings);

		#endregion Общие действия

		void RunOnUIThread(Action action);

		void OpenFilePreview(IReadOnlyCollection<ReferenceObject> files);

		void OpenWorkingPage(WorkingPage workingPage);
	}
}
