/*
 * Base class for renumbering strategies. A subclass implements Renumber and relies on ChangeCode
 * to do the work. For each object, ChangeCode asks the number strategy for a number, opens changes
 * on the object, writes the number into the target parameter and adds the object to one save set.
 * It then saves everything with a single EndChanges. Any exception, including cancellation,
 * cancels all pending changes and is rethrown, so no partial renumbering is saved. Progress is
 * reported at 0, roughly every tenth of the list, before saving, and at 100 once the save
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	using Resources = SelroLia.DOCs.Resources;
	abstract class RenumberStrategyBase
	{
		#region Fields
		/// <summary>
		/// The codifier object that every number request is made against.
		/// </summary>
		private readonly CodifierReferenceObject _codifierReferenceObject;
		#endregion

		#region Template method
		/// <exception cref="System.OperationCanceledException"></exception>
		public abstract void Renumber(ICollection<ReferenceObject> referenceObjects, IGetNumberStrategy getNumberStrategy, ParameterInfo parameterToWriteCode, IProgress<ProgressInformation> progress, CancellationToken cancellationToken);
		#endregion

		protected RenumberStrategyBase(CodifierReferenceObject codifierReferenceObject)
		{
			_codifierReferenceObject = codifierReferenceObject;
		}

		/// <exception cref="System.OperationCanceledException"></exception>
		protected void ChangeCode(ICollection<ReferenceObject> filteredReferenceObjectsList,
			IGetNumberStrategy getNumberStrategy, ParameterInfo parameterToWriteCode, IProgress<ProgressInformation> progress, CancellationToken cancellationToken)
		{
			bool operationIsSuccess = false;

			using (var referenceObjectSaveSet = new ReferenceObjectSaveSet())
			{
				try
				{
					// This is a tenth of the list, so reports arrive about every 10 percent. For
					// example, 250 objects give 25, with reports at 10, 20 and so on. With fewer
					// than 10 objects it is 0, and every object triggers a report.
					int onePercentCountOfReferenceObjects = filteredReferenceObjectsList.Count / 10;
					int countOfProcessedReferenceObject = 0;
					int savedCountOfProcessedReferenceObject = 0;
					int percentProcessed = 0;

					progress?.Report(new ProgressInformation { CurrentPercent = 0, Message = Resources.Strings.Texts.RenumberingCaption });
					foreach (var referenceObject in filteredReferenceObjectsList)
					{
						// Cancellation is checked before each object; the exception it throws
						// reaches the catch block, which cancels the whole save set.
						cancellationToken.ThrowIfCancellationRequested();

						var number = getNumberStrategy.GetNumber(_codifierReferenceObject, referenceObject);
						// Changes must be opened before the parameter is written; the save set
						// later commits or cancels them together.
						referenceObject.BeginChanges();
						referenceObject[parameterToWriteCode.Guid].Value = number;
						referenceObjectSaveSet.Add(referenceObject);

						countOfProcessedReferenceObject++;

						if (countOfProcessedReferenceObject - savedCountOfProcessedReferenceObject < onePercentCountOfReferenceObjects)
							continue;

						percentProcessed = countOfProcessedReferenceObject * 100 / filteredReferenceObjectsList.Count;
						savedCountOfProcessedReferenceObject = countOfProcessedReferenceObject;

						progress?.Report(new ProgressInformation { CurrentPercent = percentProcessed, Message = Resources.Strings.Texts.RenumberingCaption });
					}

					// The saving report repeats the last percentage reached during the loop.
					progress?.Report(new ProgressInformation { CurrentPercent = percentProcessed, Message = Resources.Strings.Texts.Saving });
					referenceObjectSaveSet.EndChanges();
					operationIsSuccess = true;
				}
				catch
				{
					// Rolls back every object gathered so far before rethrowing.
					referenceObjectSaveSet.CancelChanges();
					throw;
				}
				finally
				{
					// The 100 percent report is sent only when EndChanges completed.
					if (operationIsSuccess)
						progress?.Report(new ProgressInformation { CurrentPercent = 100, Message = Resources.Strings.Texts.CompletedTaskStatusText });
				}
			}
		}
	}
}
