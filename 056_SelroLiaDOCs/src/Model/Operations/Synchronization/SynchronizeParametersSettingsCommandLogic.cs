/*
 * Opens a settings dialog for parameter synchronization toward supervisors or subordinates and
 * returns the dialog's result. Unlike the other commands, it has no undo or save logic. It is
 * enabled only when the first selected element's connection belongs to an administrator.
 */
using System.Linq;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class SynchronizeParametersSettingsCommandLogic : ISynchronizationRawCommandLogic
	{
		public interface IDialogService
		{
			bool Show(ProjectElement[] elements, bool fromSupervisor);
		}

		private readonly bool _fromSupervisor;

		public readonly IDialogService DialogService;

		public SynchronizeParametersSettingsCommandLogic(IDialogService dialogService, bool fromSupervisor)
		{
			DialogService = dialogService;
			_fromSupervisor = fromSupervisor;
		}

		public string Name => _fromSupervisor ? Texts.ParametersSettingsForSupervisor : Texts.ParametersSettingsForSubordinate;

		public IconImage Icon => IconImage.Get(IconName);

		public string IconName => "Preferences";

		public bool IsEnabled(ProjectElement[] selectedObjects)
		{
			// An empty selection gives a null connection and disables the command; only the first
			// element's connection is checked.
			var firstTask = selectedObjects.FirstOrDefault();
			var connection = firstTask?.Reference.Connection;

			return connection != null && connection.IsAdministrator;
		}

		public bool Execute(System.Collections.Generic.IEnumerable<ProjectElement> selectedElements)
		{
			return DialogService.Show(selectedElements.ToArray(), _fromSupervisor);
		}
	}
}
