/*
 * Copies project structure (children) between linked elements, either from supervisors or from
 * subordinates, as set by the constructor flag. GetSynchronizedObjects shows the dialog, stores
 * its SameDates choice in a field and returns the chosen objects. DoWork passes those objects, the
 * stored flag and the structure-sync text to CreateObjectOnSyncLogic. GetSynchronizedObjects must
 * therefore run first; otherwise _sameDates keeps its default of false.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    /// <summary>
    /// Реализует синхронизацию структуры проекта
    /// </summary>
    public class SynchronizeStructureCommandLogic : ISynchronizationCommandLogic
    {
        public interface IDialogService
        {
            DialogResult Show(ProjectElement[] elements, bool fromSupervisor);
        }

        /// <summary>
        /// Holds the dialog's choices: the objects to synchronize and the SameDates option.
        /// </summary>
        public class DialogResult
        {
            public readonly SynchronizationObject[] SynchronizationObjects;
            public readonly bool SameDates;

            public DialogResult(SynchronizationObject[] synchronizationObjects, bool sameDates)
            {
                SynchronizationObjects = synchronizationObjects;
                SameDates = sameDates;
            }
        }

        private readonly bool _fromSupervisor;
        public readonly IDialogService DialogService;
        /// <summary>
        /// Written only by GetSynchronizedObjects and read later by DoWork.
        /// </summary>
        private bool _sameDates;
        #region Конструкторы

        public SynchronizeStructureCommandLogic(IDialogService dialogService, bool fromSupervisor)
        {
            _fromSupervisor = fromSupervisor;
            DialogService = dialogService;
        }
        #endregion
        #region ISynchronizationCommandLogic
        public string Name => _fromSupervisor ? Texts.StructureCopyFromSupervisor : Texts.StructureCopyFromSubordinate;

        public IconImage Icon => IconImage.Get("Preferences");

        public string IconName => "Preferences";

        public ProjectAccesses Access => ProjectAccesses.Children;

        public bool IsEnabled(ProjectElement[] selectedObjects)
        {
            // Same rule as the resource command: at least one selected element must have a
            // supervisor (or subordinate); an empty selection disables the command.
            return selectedObjects.Any(x => (_fromSupervisor ? x.GetSupervisors() : x.GetSubordinates()).Any());
        }

        public IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService)
        {
            return SynchronizationCommandBaseLogic.GetSynchronizedElements(selectedElements, _fromSupervisor, false, userInteractionService);
        }

        public IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements)
        {
            var dialogResult = DialogService.Show(synchronizedElements.ToArray(), _fromSupervisor);

            // A null dialog result resets the flag to false, so the choice from an earlier run is
            // not reused.
            _sameDates = dialogResult?.SameDates ?? false;

            return dialogResult?.SynchronizationObjects;
        }

        public void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger, IUserInteractionService userInteractionService)
        {
            // synchronizedObjects must not be null here, since ToArray throws on null; the
            // sequence is copied into an array before the shared logic runs.
            CreateObjectOnSyncLogic.DoWork(_sameDates, Texts.StructureSyncronization, _fromSupervisor, projectManager, synchronizedObjects.ToArray(), waitingService, logger, userInteractionService);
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
