/*
 * Gives a process access to its variables while acting as its extended data adapter, built on the
 * storage procedure. Variables load lazily on first access: from legacy extended data when it
 * exists, otherwise from the procedure's VariablesData XML. Only variable changes count as
 * modifications, and applying changes is not supported. Cancelling drops the loaded data, so the
 * next access reloads it.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcessDataAdapter : BaseDataAdapter, IProcessExtendedDataAdapter, IExtendedDataAdapter
	{
		private ProcessVariablesData _variablesData;

		public ProcessDataAdapter(ProcessReferenceObject process)
			: base(GetProcedure(process))
		{
			Process = process;
		}

		public ProcessReferenceObject Process
		{
			get;
		}

		protected override string LegacyDataTag => "<ProcessExtendedData>";

		public override ProcessVariableCollection Variables => GetVariablesData().Variables;

		public override bool IsModified => VariableCollectionChanged;

		private bool VariableCollectionChanged
		{
			get
			{
				var collection = _variablesData?.Variables;

				if (collection == null)
					return false;

				if (collection.IsChanged)
					return true;

				// The collection counts as changed if it reports a change itself or if any
				// ProcessVariable in it does.
				return collection.Count > 0 && collection.OfType<ProcessVariable>().Any(v => v.IsChanged);
			}
		}

		private static ProcedureReferenceObject GetProcedure(ProcessReferenceObject process)
		{
			if (process == null)
				throw new ArgumentNullException($"{nameof(process)}");

			// Adds the VariablesData field to the procedure reference's load settings before the
			// storage procedure is taken, so GetVariablesData can read that field later.
			process.ProcedureReference.LoadSettings.AddParameters(ProcedureReferenceObject.FieldKeys.VariablesData);
			return process.StorageProcedure;
		}

		private ProcessVariablesData GetVariablesData()
		{
			if (_variablesData == null)
			{
				_variablesData = new ProcessVariablesData(Connection);
				var legacyData = GetLegacyData<ProcessExtendedData>();

				if (legacyData == null)
					DataAdapterXmlHelper.Read(Procedure.VariablesData, _variablesData);
				else
					_variablesData.Variables = legacyData.Variables?.Variables;
			}

			return _variablesData;
		}

		public override void ApplyChanges()
		{
			throw new NotSupportedException();
		}

		public override void ApplyChanges(ReferenceObject ro)
		{
			throw new NotSupportedException();
		}

		public override void CancelChanges()
		{
			_variablesData = null;
		}

		public override void CancelChanges(ReferenceObject ro)
		{
			throw new NotSupportedException();
		}

		protected override ExtendedDataAdapter CreateLegacyDataAdapter() => new ProcessExtendedDataAdapter(Process);

		public TaskSendMode TaskSendMode => throw new NotSupportedException();
	}
}
