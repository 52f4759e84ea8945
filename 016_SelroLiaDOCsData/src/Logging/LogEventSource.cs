namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Which log an event comes from. The per-group data log tables are made under the name
	/// Tenant (same value as DataLog) and named under Meta (same value as ObjectStructure).
	/// </summary>
	public enum LogEventSource
	{
		SystemLog = 0,
		DataLog = 1,
		Tenant = DataLog,
		StructureLog = 2,
		SessionsLog = 3,
		UpdatesLog = 4,
		ObjectStructure = 5,
		Meta = ObjectStructure
	}
}
