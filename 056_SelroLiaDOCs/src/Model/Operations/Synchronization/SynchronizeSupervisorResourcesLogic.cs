/*
 * Replaces resource-usage records on each synchronized element with copies from its linked
 * element, limited to the chosen planning categories. DoWork suspends resource recalculation, then
 * for each synchronization object deletes matching records from the source element, copies
 * matching records from the linked element, saves them as one batch, registers them with the
 * source element's resources manager and logs the pair. A false reply from the waiting service at
 * any progress step ends the run, which skips the final cache reload. The recalculation lock is
 * released in finally, so it is freed on cancel or exception too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.References.PlanningCategories;
using RU = SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	using Resources = SelroLia.DOCs.Resources.ProjectManagement;

	public class SynchronizeSupervisorResourcesLogic : SynchronizeResourcesCommandLogic.IDoWorkLogic
	{
		#region Реализация IDoWorkLogic
		public bool FromSupervisor { get { return true; } }
		public void DoWork(SynchronizeResourcesCommandLogic.DialogResult dialogResult,
			SelroLia.DOCs.References.ProjectManagement.ProjectManager projectManager,
			IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger)
		{
			SelroLia.DOCs.References.ProjectManagement.ProjectManagementReference pmReference = projectManager.Project.Reference;
			var undoManager = ((Reference)pmReference).UndoManager;
			try
			{
				RU.ResourcesUsedReference.LockRecalc();

				List<Guid> relationKeys = new List<Guid>();
				// The copy made at CreateCopy below is given only the project element link key.
				relationKeys.Add(RU.ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks);

				ReferencesStorage storage = pmReference.FindStorageInReference();
				// Categories from the dialog take priority; when none are given, every category
				// loaded from the reference's storage is used, so all matching records are
				// replaced.
				PlanningCategory[] planningCategory = dialogResult.PlanningCategories ?? PlanningCategoriesHelper.LoadPlanningCategories(pmReference.Connection, storage).ToArray();

				//Синхронизация - удаляем ссылки из задач ведомого проекта и копируем из верхних задач
				foreach (SynchronizationObject so in synchronizedObjects)
				{ 
					string format = so.SourceElement.Class.IsProject ? Resources.Messages.RemovingProjectRU : Resources.Messages.RemovingTaskRU;
					if (!waitingService.NextStep(string.Format(format, so.SourceElement)))
						return; 

					var sourceManager = so.SourceElement.ResourcesManager;
					// Attaching the undo manager lets the deletions and additions below be undone.
					UndoSetters.SetUndoManager(undoManager, sourceManager);

					var relInSource = so.SourceElement.ProjectElementResLinks;
					// Reload before reading so current links are used; ToArray takes a snapshot
					// because records are deleted while looping.
					relInSource.Reload();
					foreach (RU.ResourcesUsedReferenceObject ru in relInSource.OfType<RU.ResourcesUsedReferenceObject>().ToArray())
					{
						UndoSetters.SetUndoManager(undoManager, ru);
						if (planningCategory.Contains(ru.StoragePlanningCategory))
						{
							// The record is removed from the manager before the object itself is
							// deleted; records outside the chosen categories stay untouched.
							sourceManager.DeleteRU(ru.SystemFields.Id, false);
							ru.Delete();
						}
					}

					List<RU.ResourcesUsedReferenceObject> resourcesCopyList = new List<RU.ResourcesUsedReferenceObject>();
					using (ReferenceObjectSaveSet saveResources = new ReferenceObjectSaveSet())
					{
						var relInTarget = so.LinkedElement.ProjectElementResLinks;
						relInTarget.Reload();
						// Every linked record is first copied into the source manager's reference,
						// and only then filtered by category.
						foreach (RU.ResourcesUsedReferenceObject ru in relInTarget.Select(x => x.CopyAllTo(sourceManager.RuReference)).OfType<RU.ResourcesUsedReferenceObject>().ToArray())
						{
							UndoSetters.SetUndoManager(undoManager, ru);
							if (planningCategory.Contains(ru.StoragePlanningCategory))
							{
								format = so.SourceElement.Class.IsProject ? Resources.Messages.CopyingRUToProject : Resources.Messages.CopyingRUToTask;
								if (!waitingService.NextStep(string.Format(format, so.SourceElement, ru)))
									return;

								RU.ResourcesUsedReferenceObject newRu = (RU.ResourcesUsedReferenceObject)ru.CreateCopy(ru.Class, ru.Parent, relationKeys, true, true);
								newRu.SetResourcesManager(sourceManager);
								saveResources.Add(newRu);
								// Links the new record to the source element, not to the linked
								// element it was copied from.
								newRu.SetLinkedObject(RU.ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks, so.SourceElement);
								resourcesCopyList.Add(newRu);
							}
						}

						format = so.SourceElement.Class.IsProject ? Resources.Messages.SavingProjectRU : Resources.Messages.SavingTaskRU;
						if (!waitingService.NextStep(string.Format(format, so.SourceElement)))
							return;

						// All new records are saved together before being registered with the
						// manager.
						saveResources.EndChanges();

						foreach (var ru in resourcesCopyList)
							sourceManager.AddRU(ru, false);

						// Logged only after the batch has been saved and registered.
						logger.LogSynchronizationOperation(Resources.Texts.ResourcesSyncronization, so.LinkedElement, so.SourceElement, true);
					}
				}

				//Перегрузка кеша ресурсов.
				projectManager.Project.ResourcesManager.Reload(true);
			}
			finally
			{
				RU.ResourcesUsedReference.UnLockRecalc();
			}
		}
		#endregion
	}
}
