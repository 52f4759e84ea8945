/*
 * Lists the worker fields a flowchart action can target; each member matches an
 * ITechnologicalWorkerParametersProvider property.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Classes
{
	public enum TechnologicalWorkerActionType
	{
		UnitRationing,
		NumberOfWorkers,
		PieceTimeRatio,
		Profession,
		CategoryOfWorker,
		Mechanization,
		PrepTime,
		PieceTime,
		LabourConditions
	}
}
