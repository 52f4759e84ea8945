/*
 * Describes a technological operation for macros: scalar fields, times with their units, shop,
 * area and workplace, production units and its process. It has child collections of steps,
 * equipment, materials, instructions and workers. Steps and equipment can be created through it,
 * and the three CreateEquipment overloads accept a search string, a search Filter, or a catalogue
 * ReferenceObject. Sketch access comes from ITechnologicalObjectSketchProvider.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalOperationParametersProvider : ITechnologicalObjectParametersProvider, ITechnologicalObjectSketchProvider
	{
		string Order { get; set; }
		string Index { get; set; }
		string Name { get; set; }
		string Code { get; set; }
		int Koid { get; set; }
		string NCProgram { get; set; }
		/// <summary>
		/// PieceTime and PrepTime are plain doubles, and their units sit in PieceTimeUnit and
		/// PrepTimeUnit, so read each value together with its unit.
		/// </summary>
		double PieceTime { get; set; }
		double PrepTime { get; set; }
		Guid AlternativeEquipmentGroup { get; set; }
        Unit PrepTimeUnit { get; set; }
        Unit PieceTimeUnit { get; set; }
        string Version { get; set; }
        ITechnologicalProcessParametersProvider TechnologicalProcess { get; }
        IEnumerable<ITechnologicalStepParametersProvider> Steps { get; }
        IEnumerable<ITechnologicalEquipmentParametersProvider> Equipments { get; }
        IEnumerable<ITechnologicalMaterialParametersProvider> Materials { get; }
        IEnumerable<ITechnologicalInstructionParametersProvider> Instructions { get; }
        IEnumerable<ITechnologicalWorkerParametersProvider> Workers { get; }
		IEnumerable<UserReferenceObject> ProductionUnits { get; }
		ProductionUnit Shop { get; set; }
		ProductionUnit Area { get; set; }
		ProductionUnit Workplace { get; set; }
		ITechnologicalStepParametersProvider CreateStep(ITechnologicalStepParametersProvider technologicalStepParametersProvider);
		ITechnologicalEquipmentParametersProvider CreateEquipment(string searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(Filter searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(ReferenceObject stoEquipment);
	}
}
