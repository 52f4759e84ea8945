/*
 * A worker entry with a settable piece-time ratio, prep and piece times, mechanization, rationing,
 * worker count and category, and labour conditions. Profession is a read-only reference object.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalWorkerParametersProvider : ITechnologicalObjectParametersProvider
	{
		double PieceTimeRatio { get; set; }
		double PrepTime { get; set; }
		double PieceTime { get; set; }
		double Mechanization { get; set; }
		int UnitRationing { get; set; }
		int NumberOfWorkers { get; set; }
		int CategoryOfWorker { get; set; }
		string LabourConditions { get; set; }
		ReferenceObject Profession { get; }
    }
}
