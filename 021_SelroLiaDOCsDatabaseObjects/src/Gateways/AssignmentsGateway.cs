/*
 * Hands out sequential assignment numbers from a counter held as an integer parameter on one
 * record of the GlobalParameters group. GetAssignmentNewNumber takes a static write lock, shared
 * by every instance in the process, so concurrent calls within the process cannot read the same
 * value. It then loads the group, checks that it exists and is active, loads the record with only
 * the counter parameter, increments the counter and writes the record back.
 */
using System;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class AssignmentsGateway : Gateway
	{
		/// <summary>
		/// Id of the global-parameters record that holds the counter.
		/// </summary>
		private static readonly Guid _globalParamNumber = new Guid("d5e7c1bd-74aa-4347-b4ec-11357946f734");
		/// <summary>
		/// Id of the integer parameter that holds the last issued number.
		/// </summary>
		private static readonly Guid _paramIntValue = new Guid("c47b4be2-0938-4811-a0a0-cc16d3990cb9");

		private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

		public AssignmentsGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public int GetAssignmentNewNumber()
		{
			ParameterInfo paramInfoIntValue;

			using (var _ = new WriteLockSlimHelper(_lock, 60000))
			using (new DatabaseSession(this.Database))
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(this.Database, this.Session);

				ParameterGroup globalParameters = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.GlobalParameters, true, true, true, true);
				if (globalParameters == null)
				{
					// A missing group or an inactive group is reported as a fault rather than
					// starting a new counter.
					throw Fault.Build(FaultType.ObjectNotFound, nameof(SystemParameterGroups.GlobalParameters));
				}
				if (globalParameters.ActivityStatus != GroupActivityStatus.Normal)
				{
					throw Fault.Build(FaultType.ReferenceIsNotActiveError, SystemParameterGroups.GlobalParameters.ToString(), globalParameters.Caption);
				}

				var groupRecordGateway = new ReferenceGateway(parameterGroupsGateway, globalParameters);

				var dataLoadSettings = new DataLoadSettings(globalParameters);
				paramInfoIntValue = globalParameters.Parameters.Find(_paramIntValue);
				// Only the counter parameter is added to the load settings.
				dataLoadSettings.LoadParameters.Parameters.Add(paramInfoIntValue.Key.Id);

				var globalParamNumber = groupRecordGateway.GetRecord(_globalParamNumber, dataLoadSettings, true, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.None);

				if (globalParamNumber == null)
				{
					throw Fault.Build(FaultType.ObjectNotFound, $@"'{globalParameters.Caption}':'{_globalParamNumber}'", new[] { globalParameters.Caption, _globalParamNumber.ToString() });
				}

				Parameter parameterIntValue = globalParamNumber.Parameters.First(p => p.ParameterId == paramInfoIntValue.Key.Id);
				// For example, a stored 41 becomes 42, which is saved and returned, so the stored
				// value is the last number handed out.
				int assignmentNumber = (int)parameterIntValue.Value;
				assignmentNumber++;
				parameterIntValue.Value = assignmentNumber;

				// The update runs while the lock is still held, so the next caller reads the new
				// value.
				groupRecordGateway.UpdateRecord(globalParamNumber);

				return assignmentNumber;
			}
		}
	}
}
