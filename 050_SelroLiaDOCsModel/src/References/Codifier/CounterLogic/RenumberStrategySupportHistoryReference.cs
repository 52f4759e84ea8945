/*
 * Renumbers objects that must be checked out before they are edited. It checks out the given
 * collection and renumbers the returned objects through ChangeCode. It then checks them in with a
 * fixed comment. On any failure, including cancellation, it undoes the check-out and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	using Resources = SelroLia.DOCs.Resources;
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	class RenumberStrategySupportHistoryReference : RenumberStrategyBase
	{
		#region Constructors
		public RenumberStrategySupportHistoryReference(CodifierReferenceObject codifierReferenceObject) 
			: base(codifierReferenceObject)
		{
		}
		#endregion

		///<exception cref="System.ObjectDisposedException"></exception>
		///<exception cref="System.OperationCanceledException"></exception>
		public override void Renumber(ICollection<ReferenceObject> referenceObjects, IGetNumberStrategy getNumberStrategy, ParameterInfo parameterToWriteCode, IProgress<ProgressInformation> progress, CancellationToken cancellationToken)
		{
			// OfType drops any result of the check-out that is not a ReferenceObject; only the
			// remaining objects are renumbered, checked in or released.
			var checkedOutReferenceObjects = Desktop.Desktop.CheckOut(referenceObjects, false)
				.OfType<ReferenceObject>().ToList();
			try
			{
				ChangeCode(checkedOutReferenceObjects, getNumberStrategy, parameterToWriteCode, progress, cancellationToken);

				// ChangeCode has already reported completion; this report shows the check-in stage
				// at 100 percent.
				progress?.Report(new ProgressInformation { CurrentPercent = 100, Message = Resources.Strings.Texts.ObjectApplyChanges });
				Desktop.Desktop.CheckIn(checkedOutReferenceObjects, Resources.Strings.Messages.CodeChangedByCodifier, false);
			}
			catch
			{
				// Runs after ChangeCode has cancelled its own changes, so the objects are released
				// unchanged.
				Desktop.Desktop.UndoCheckOut(checkedOutReferenceObjects);
				throw;
			}
		}
	}
}
