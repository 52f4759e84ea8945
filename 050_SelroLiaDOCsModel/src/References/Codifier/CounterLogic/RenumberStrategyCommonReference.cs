/*
 * Renumbers the given objects by passing them straight to ChangeCode, with no check-out or
 * check-in around the change, unlike RenumberStrategySupportHistoryReference.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	class RenumberStrategyCommonReference : RenumberStrategyBase
	{
		#region Constructors
		public RenumberStrategyCommonReference(CodifierReferenceObject codifierReferenceObject) 
			: base(codifierReferenceObject)
		{
		}
		#endregion

		/// <exception cref="System.OperationCanceledException"></exception>
		public override void Renumber(ICollection<ReferenceObject> referenceObjects, IGetNumberStrategy getNumberStrategy, ParameterInfo parameterToWriteCode, IProgress<ProgressInformation> progress, CancellationToken cancellationToken)
		{
			// Cancellation or a save failure propagates from ChangeCode after it has cancelled the
			// pending changes.
			ChangeCode(referenceObjects, getNumberStrategy, parameterToWriteCode, progress, cancellationToken);
		}
	}
}
