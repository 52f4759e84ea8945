using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Parameters.Serialization;
using SelroLia.DOCs.Model.Processes.Dialogs.Serialization;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal abstract class BaseDataAdapter : IExtendedDataAdapter
	{
		private Tuple<ExtendedDataAdapter, BaseExtendedData> _legacyData;

		protected abstract string LegacyDataTag
		{
			get;
		}
		
		public abstract bool IsModified
		{
			get;
		}

		public abstract ProcessVariableCollection Variables
		{
			get;
		}
		
		public ProcedureReferenceObject Procedure { get; }

		public ServerConnection Connection => Procedure.Reference.Connection;

		/// <summary>
		/// Creates a new instance of BaseDataAdapter.
		/// </summary>
		/// <param name="procedure">Procedure to work with.</param>
		public BaseDataAdapter(ProcedureReferenceObject procedure)
		{
			Procedure = procedure ?? throw new ArgumentNullException(nameof(procedure));
		}

		/// <summary>
		/// If necessary initializes legacy wizard configuration.
		/// Returns a pair of <see langword="null"/> values if the configuration is not legacy.
		/// </summary>
		private Tuple<ExtendedDataAdapter, BaseExtendedData> GetLegacyDataAdapterCore()
		{
			// Computed once and cached; a later change to VariablesData is not picked up.
			if (_legacyData == null)
			{
				string legacyData = (string) Procedure.VariablesData;
				// Only data starting with LegacyDataTag is treated as the older wizard format.
				if (!string.IsNullOrEmpty(legacyData) && legacyData.StartsWith(LegacyDataTag))
				{
					var adapter = CreateLegacyDataAdapter();
					_legacyData = Tuple.Create((ExtendedDataAdapter) adapter, adapter.GetExtendedData());
				}
				else
				{
					// A pair of nulls marks "not legacy" and stops the check from being repeated.
					_legacyData = new Tuple<ExtendedDataAdapter, BaseExtendedData>(null, null);
				}
			}

			return _legacyData;
		}

		protected abstract ExtendedDataAdapter CreateLegacyDataAdapter();

		protected T GetLegacyDataAdapter<T>() where T : ExtendedDataAdapter => GetLegacyDataAdapterCore()?.Item1 as T;
		
		protected T GetLegacyData<T>() where T : BaseExtendedData => GetLegacyDataAdapterCore()?.Item2 as T;

		#region IExtendedDataAdapter Members

		/// <summary>
		/// Prepares the adapter for storing any changes.
		/// </summary>
		/// <exception cref="InvalidOperationException">Changes have been already made before this method was called, but not commited.</exception>
		public void BeginChanges()
		{
			// Throws if uncommitted changes already exist, so nested edit sessions are rejected.
			if (IsModified)
				throw new InvalidOperationException();
		}

		public abstract void ApplyChanges();

		public void ApplyChanges(bool endChanges)
		{
			if (IsModified)
				ApplyChanges();
		}

		public abstract void ApplyChanges(ReferenceObject ro);

		public abstract void CancelChanges();

		public abstract void CancelChanges(ReferenceObject ro);

		#endregion
	}
}
