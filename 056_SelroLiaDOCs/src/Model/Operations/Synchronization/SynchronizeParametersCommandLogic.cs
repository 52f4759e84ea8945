/*
 * Copies parameter values between tasks and their supervisors or subordinates; the direction is
 * fixed when the object is constructed. The dialog's chosen parameters and show-log flag are
 * stored in fields. DoWork runs the update inside one save set and collects a text log, and
 * AfterExecute displays it. The calls must therefore run as GetSynchronizedObjects, then DoWork,
 * then AfterExecute on the same instance.
 */
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Model.Types;
using System.Collections.Generic;
using SynchronizationObject = SelroLia.DOCs.Model.Operations.Synchronization.SyncObject.SynchronizationObject;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class SynchronizeParametersCommandLogic : ISynchronizationCommandLogic
	{
		public interface IDialogService
		{
			DialogResult Show(ProjectElement[] elements, bool fromSupervisor);

			void ShowLog(string log, string caption, IconImage icon);
		}

		public class DialogResult
		{
			public readonly SynchronizationObject[] SynchronizationObjects;
			public readonly ParameterInfo[] Parameters;
			public readonly bool ShowLog;

			public DialogResult(SynchronizationObject[] synchronizationObjects, ParameterInfo[] parameters, bool showLog)
			{
				SynchronizationObjects = synchronizationObjects;
				Parameters = parameters;
				ShowLog = showLog;
			}
		}

		/// <summary>
		/// Starts from the dialog's choice; DoWork forces it to true when the update fails without
		/// being canceled.
		/// </summary>
		private bool _showLog;
		/// <summary>
		/// Filled by the update inside DoWork and read by ShowLog.
		/// </summary>
		private StringBuilder _log;
		private List<ParameterInfo> _parameters;
		private readonly bool _fromSupervisor;
		public readonly IDialogService DialogService;

		public string Name => _fromSupervisor ? Texts.ParametersCopyFromSupervisor : Texts.ParametersCopyFromSubordinate;

		public IconImage Icon => IconImage.Get(IconName);

		public string IconName => "Preferences";

		public ProjectAccesses Access => ProjectAccesses.Parameters;

		public SynchronizeParametersCommandLogic(IDialogService dialogService, bool fromSupervisor)
		{
			DialogService = dialogService;
			_fromSupervisor = fromSupervisor;
		}

		public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
		{
			// Uses the shared filter with the editable check, so linked tasks that cannot be
			// edited are dropped and reported.
			return SynchronizationCommandBaseLogic.GetSynchronizedElements(selectedElements, _fromSupervisor, true, userInteractionService);
		}

		public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
		{
			var result = DialogService.Show(synchronizedElements.ToArray(), _fromSupervisor);
			if (result == null)
				return null;
			_showLog = result.ShowLog;
			_parameters = result.Parameters.ToList();
			return result.SynchronizationObjects;
		}

		public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
		{
			ReferenceObjectSaveSetExtensions.RunWithSaveSet((ReferenceObjectSaveSet @set) =>
			{
				_log = new StringBuilder();
				// end tells whether the update finished; the log text is collected in _log.
				var end = UpdateParametersLogic.TryUpdate(_parameters, @set, synchronizedObjects.ToList(), waitingService, logger, _log, userInteractionService);

				// A NextStep call with no text after the update checks whether the user canceled.
				var isCanceled = !waitingService.NextStep();
				// If the update did not finish and was not canceled, the log is forced to show. If
				// it finished, or was canceled, the dialog's choice is kept.
				_showLog = _showLog || (!end && !isCanceled);
				// On failure or cancel, the changes gathered in the set are canceled instead of
				// saved.
				if (!end || isCanceled)
				{
					@set.CancelChanges();
				}
			});
		}

		public bool IsEnabled(ProjectElement[] selectedObjects)
		{
			// Enabled when any selected element has a link in the configured direction;
			// editability is not checked here.
			return selectedObjects.Any(x => _fromSupervisor ? x.GetSupervisors().Any() : x.GetSubordinates().Any());
		}

		public void AfterExecute()
		{
			ShowLog();
		}

		private void ShowLog()
		{
			var log = _log.ToString();
			// The log dialog appears only when the flag is set and the log text is not empty.
			if (_showLog && !string.IsNullOrEmpty(log))
				DialogService.ShowLog(log, Name, Icon);
		}
	}
}
