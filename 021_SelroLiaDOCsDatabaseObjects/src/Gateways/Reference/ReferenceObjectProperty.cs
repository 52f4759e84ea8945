namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Parameter ids of an object's stage properties in a stage search (SearchTargets.ObjectStages).
	/// The values are the ones the client puts into SearchField.ParameterId (the order of
	/// ObjectStageParameter: stage, start date, end date, user, is actual).
	/// </summary>
	public enum ReferenceObjectProperty
	{
		ObjectStageId = 0,
		StageDateStart = 1,
		StageDateEnd = 2,
		StageGetUser = 3,
		StageIsCurrent = 4,
	}
}
