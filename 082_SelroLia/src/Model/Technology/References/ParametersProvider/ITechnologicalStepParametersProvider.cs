/*
 * Describes a technological step for macros: order, text and text template, base and additional
 * time, index, version, its operation and its technological element. It has collections of
 * equipment, materials, processing modes and instructions. Processing modes are created by name,
 * and equipment through the same three overloads used by operations and processes.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalStepParametersProvider : ITechnologicalObjectParametersProvider, ITechnologicalObjectSketchProvider, IParametersOwnerParametersProvider
	{
		string Order { get; set; }
		string Text { get; set; }
		string TextTemplate { get; set; }
		double BaseTime { get; set; }
		double AdditionalTime { get; set; }
		string Index { get; set; }
		string Version { get; set; }
		ITechnologicalOperationParametersProvider Operation { get; }
		IEnumerable<ITechnologicalEquipmentParametersProvider> Equipments { get; }
		IEnumerable<ITechnologicalMaterialParametersProvider> Materials { get; }
		IEnumerable<IProcessingModeParametersProvider> ProcessingModes { get; }
		IEnumerable<ITechnologicalInstructionParametersProvider> Instructions { get; }
		ITechnologicalElementParametersProvider TechnologicalElement { get; }
		/// <summary>
		/// Only the name is passed. The returned provider's Name is read-only, while its Value and
		/// Unit remain settable.
		/// </summary>
		IProcessingModeParametersProvider CreateProcessingMode(string processingModeName);
		ITechnologicalEquipmentParametersProvider CreateEquipment(string searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(Filter searchFilter);
		ITechnologicalEquipmentParametersProvider CreateEquipment(ReferenceObject stoEquipment);
	}
}
