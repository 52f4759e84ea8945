/*
 * Copies resources between linked project elements, either from supervisors or from subordinates,
 * depending on the work logic's FromSupervisor flag, which is read once in the constructor. The
 * caller is expected to use IsEnabled and GetSynchronizedElements, then GetSynchronizedObjects,
 * and then DoWork. GetSynchronizedObjects shows the dialog and keeps its result in _dialogResult.
 * DoWork reads that kept result, so it must run after GetSynchronizedObjects on the same instance.
 * It attaches the project's undo manager to every object involved and hands all the work to
 * IDoWorkLogic.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    /// <summary>
    /// Реализует синхронизацию ресурсов
    /// </summary>
    public class SynchronizeResourcesCommandLogic : ISynchronizationCommandLogic
    {
        /// <summary>
        /// Receives the elements to synchronize and the direction. The command accepts a null
        /// result: GetSynchronizedObjects then returns null, and DoWork passes null on.
        /// </summary>
        public interface IDialogService
        {
            DialogResult Show(ProjectElement[] elements, bool fromSupervisor);
        }

        /// <summary>
        /// Performs the actual copying; its FromSupervisor value fixes the direction and name of
        /// the whole command.
        /// </summary>
        public interface IDoWorkLogic
        {
            bool FromSupervisor { get; }

            void DoWork(DialogResult dialogResult, ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects,
                IWaitingService waitingService, ISynchronizationLogger logger);
        }

        /// <summary>
        /// Holds the choices made in the dialog; DoWork passes the whole object unchanged to the
        /// work logic.
        /// </summary>
        public class DialogResult
        {
            public readonly SynchronizationObject[] SynchronizationObjects;
            public readonly PlanningCategory[] PlanningCategories;
            public readonly SynchronizationResourceObject[] SynchronizationResourceObjects;

            public readonly ChartStepEnum Step;

            public DialogResult(SynchronizationObject[] synchronizationObjects, PlanningCategory[] planningCategories,
                SynchronizationResourceObject[] synchronizationResourceObjects, ChartStepEnum step)
            {
                SynchronizationObjects = synchronizationObjects;
                PlanningCategories = planningCategories;
                SynchronizationResourceObjects = synchronizationResourceObjects;
                Step = step;
            }
        }

        private readonly bool _fromSupervisor;
        private readonly IDoWorkLogic _doWorkLogic;
        public readonly IDialogService DialogService;
        #region Конструкторы

        public SynchronizeResourcesCommandLogic(IDialogService dialogService, IDoWorkLogic doWorkLogic)
        {
            DialogService = dialogService;
            // The direction is copied here and never changes afterwards, so Name and IsEnabled
            // always agree with the work logic given at construction.
            _fromSupervisor = doWorkLogic.FromSupervisor;
            _doWorkLogic = doWorkLogic;
        }
        #endregion
        #region ISynchronizationCommandLogic
        public string Name => _fromSupervisor ? Texts.ResourcesCopyFromSupervisor : Texts.ResourcesCopyFromSubordinate;

        public IconImage Icon => IconImage.Get("Preferences");

        public string IconName => "Preferences";

        public ProjectAccesses Access => ProjectAccesses.Resources;

        public bool IsEnabled(ProjectElement[] selectedObjects)
        {
            // Enabled when at least one selected element has a linked element in the chosen
            // direction; an empty selection gives false. For example, with fromSupervisor true,
            // one element that has a single supervisor is enough.
            return selectedObjects.Any(x => (_fromSupervisor ? x.GetSupervisors() : x.GetSubordinates()).Any());
        }

        public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
        {
            return SynchronizationCommandBaseLogic.GetSynchronizedElements(selectedElements, _fromSupervisor, false, userInteractionService);
        }

        /// <summary>
        /// Filled by GetSynchronizedObjects and read by DoWork; each dialog call overwrites it,
        /// including with null.
        /// </summary>
        private DialogResult _dialogResult;
        public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
        {
            _dialogResult = DialogService.Show(synchronizedElements.ToArray(), _fromSupervisor);
            return _dialogResult?.SynchronizationObjects;
        }

        public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService,
            ISynchronizationLogger logger, IUserInteractionService userInteractionService)
        {
            var undoManager = projectManager.Project.Reference.UndoManager;

            // Each of the three collections is null-guarded separately. An object found in both
            // the dialog result and the passed list gets the same undo manager twice.
            _dialogResult?.SynchronizationResourceObjects?.ForEach(x => UndoSetters.SetUndoManager(undoManager, x));
            _dialogResult?.SynchronizationObjects?.ForEach(x => UndoSetters.SetUndoManager(undoManager, x));
            synchronizedObjects?.ForEach(x => UndoSetters.SetUndoManager(undoManager, x));

            // userInteractionService is not forwarded, and the dialog result handed over may be
            // null.
            _doWorkLogic.DoWork(_dialogResult, projectManager, synchronizedObjects, waitingService, logger);
        }

        /// <summary>
        /// The command needs no step after execution.
        /// </summary>
        public void AfterExecute()
        {
        }

        #endregion
    }
}
