/*
 * When a typical step is newly added under a typical operation, it copies that operation's
 * variable data into its own variable-data table. Only entries that resolve to process-level
 * variable data are copied. OnBeginChanges collects those process-level objects through
 * FindTPVariableDataObject and hands them to CreateVariableData. CreateVariableData adds one
 * StepVariableDataObject for each process object not yet referenced, and RemoveVariableData
 * deletes the step entries that point at a given process object. Entries are matched by the system
 * Guid of the process object they reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.BOM;
using SelroLia.Model.Technology.Constraints;
using SelroLia.Model.Technology.Drawings;
using SelroLia.Model.Technology.FixtureDevices;
using SelroLia.Model.Technology.Graphs;
using SelroLia.Model.Technology.MachiningGroups;
using SelroLia.Model.Technology.ProcessSheets;
using SelroLia.Model.Technology.ProductOutput;
using SelroLia.Model.Technology.References.TechnologyElements.VariableData;
using SelroLia.Model.Technology.StandardTimeSet;
using SelroLia.Model.Technology.TechObject;
using SelroLia.Technology;
using SelroLia.Technology.References;
using SelroLia.Technology.References.FixtureDevices;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TypicalStep : StructuredTechnologicalStep
	{
		internal TypicalStep(TechnologicalProcessReference reference) : base(reference)
		{
		}

		public OneToManyTable VariableData
		{
			// Picks the one-to-many table whose link group Guid is the variable-data key; the `as`
			// cast yields null if no such table is found.
			get => Links.ToMany.FirstOrDefault(l => l.LinkGroup.Guid == TechnologyElementToManyTables.VariableData) as OneToManyTable;
		}

		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);

			// Copying happens only for a newly added step; changes to an existing step stop here
			// after the base call.
			if (!isAdded)
				return;

			var operation = Parent as TypicalOperation;
			if (operation == null)
				return;

			// The operation's entries are loaded before CountLoaded is checked, so the count
			// reflects stored entries.
			operation.VariableData.Objects.Load();
			if (operation.VariableData.Objects.CountLoaded <= 0)
				return;

			var tpVariableData = new List<TPVariableDataObject>();
			foreach (var varData in operation.VariableData.OfType<OperationVariableDataObject>())
			{
				// An operation entry whose process-level object cannot be found is skipped rather
				// than copied.
				var tpVarData = varData.FindTPVariableDataObject();

				if (tpVarData is null)
					continue;

				tpVariableData.Add(tpVarData);
			}

			if (tpVariableData.Count > 0)
				CreateVariableData(tpVariableData);
		}

		internal void CreateVariableData(IEnumerable<TPVariableDataObject> tpVariableData)
		{
			if (tpVariableData is null)
				return;

			// Loading first lets the duplicate check below see entries already stored for this
			// step.
			VariableData.Objects.Load();

			var variableDataReferenece = VariableData.LinkReference as VariableDataReference;

			foreach (var tpVarData in tpVariableData)
			{
				// If a loaded step entry already names the same process object by Guid, no second
				// entry is created.
				if (VariableData.OfType<StepVariableDataObject>().Any(o => o.Name.Value != null && o.Name.Value.SystemFields.Guid == tpVarData.SystemFields.Guid))
					continue;

				var stepVarData = (StepVariableDataObject)variableDataReferenece.CreateReferenceObject(variableDataReferenece.Classes.StepVariableData);
				stepVarData.Name.Value = tpVarData;
				// EndChanges commits each new step entry as it is created.
				stepVarData.EndChanges();
			}
		}

		internal void RemoveVariableData(TPVariableDataObject tpVariableData)
		{
			if (tpVariableData is null)
				return;

			VariableData.Objects.Load();
			// ToArray takes a snapshot of the matches, so the table is not being enumerated while
			// entries are deleted.
			var operVariableDataObjs = VariableData.OfType<StepVariableDataObject>().Where(o => o.Name.Value != null && o.Name.Value.SystemFields.Guid == tpVariableData.SystemFields.Guid).ToArray();

			foreach (var operVariableDataObj in operVariableDataObjs)
				operVariableDataObj.Delete();
		}
	}
}
