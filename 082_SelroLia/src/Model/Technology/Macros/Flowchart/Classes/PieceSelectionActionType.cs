/*
 * Lists the piece-selection items that a flowchart action can target.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum PieceSelectionActionType
	{
		Sketch,
		PieceDrawing,
		Parameters,
		Parameter,
		PieceParameters,
		PieceParameter
	}
}
