/*
 * Combines the object, sketch and parameter-owner providers for a piece selection. It adds a
 * settable piece-drawing file and a separate set of piece parameters with its own create method.
 * It also has a call that attaches the drawing to an engineering document.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface IPieceSelectionParametersProvider : ITechnologicalObjectParametersProvider, ITechnologicalObjectSketchProvider, IParametersOwnerParametersProvider
	{
		FileObject PieceDrawing { get; set; }
		IEnumerable<ITechnologicalParameterParametersProvider> PieceParameters { get; }
		ITechnologicalParameterParametersProvider CreatePieceParameter(ITechnologicalParameterParametersProvider parameter);
		void AttachDrawingToDocument(EngineeringDocumentObject document);
	}
}
