/*
 * Describes a technological process for macros: name, denotation, letter, package numbers, launch
 * amount, version, mass, summed piece and prep times, tolerance group and production unit. It has
 * collections of operations, equipment, materials, instructions, produced DSE and technological
 * elements. It can create operations, elements and equipment, and load scheduling parameters.
 * Sketch and owned-parameter access come from its base interfaces.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalProcessParametersProvider : ITechnologicalObjectParametersProvider, ITechnologicalObjectSketchProvider, IParametersOwnerParametersProvider
	{
		string Name { get; set; }
		string Denotation { get; set; }
		string Letter { get; set; }
		string RefPackageNum { get; set; }
		string DocPackageNum { get; set; }
		int AmountAtLaunch { get; set; }
		string Version { get; set; }
		double DseMass { get; set; }
		/// <summary>
		/// SumPieceTime and SumPrepTime are settable doubles with no unit properties here, unlike
		/// the operation's PieceTimeUnit and PrepTimeUnit.
		/// </summary>
		double SumPieceTime { get; set; }
		double SumPrepTime { get; set; }
		int ToleranceGroup { get; set; }
		UserReferenceObject ProductionUnit { get; }
		IEnumerable<ITechnologicalOperationParametersProvider> Operations { get; }
		IEnumerable<ITechnologicalEquipmentParametersProvider> Equipments { get; }
		IEnumerable<ITechnologicalMaterialParametersProvider> Materials { get; }
		IEnumerable<ITechnologicalInstructionParametersProvider> Instructions { get; }
		IEnumerable<NomenclatureReferenceObject> ProducedDSE { get; }
		/// <summary>
		/// Typed as this same interface, so one process can refer to another process.
		/// </summary>
		ITechnologicalProcessParametersProvider CommonTechnologicalProcess { get; }
		IEnumerable<ITechnologicalElementParametersProvider> TechnologicalElements { get; }
		ITechnologicalOperationParametersProvider CreateOperation(ITechnologicalOperationParametersProvider operation);
		ITechnologicalElementParametersProvider CreateTechnologicalElement(ITechnologicalElementParametersProvider technologicalElement);
		ITechnologicalEquipmentParametersProvider CreateEquipment(string searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(Filter searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(ReferenceObject stoEquipment);
		void LoadShedulingParameters();
    }
}
