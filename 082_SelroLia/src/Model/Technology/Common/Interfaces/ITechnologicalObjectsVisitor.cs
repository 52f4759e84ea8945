/*
 * A visitor with one Visit overload for each of six technological types: piece selection,
 * technological element, DSE group, process, step and operation. Every implementing visitor must
 * handle all six.
 */
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ITechnologicalObjectsVisitor
	{
		void Visit(PieceSelectionObject pieceSelection);
		void Visit(StructureTechnologicalElement technologicalElement);
		void Visit(StructuredGroupDSE structuredGroup);
		void Visit(StructuredTechnologicalProcess techProcess);
		void Visit(StructuredTechnologicalStep step);
		void Visit(StructuredTechnologicalOperation operation);
	}
}
