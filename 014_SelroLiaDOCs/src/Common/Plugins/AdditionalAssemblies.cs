namespace SelroLia.DOCs.Common.Plugins
{
	/// <summary>
	/// File names of the product assemblies that are loaded at run time (through AssemblyLoader)
	/// rather than referenced. They are looked up beside SelroLia.DOCs.Common.dll.
	/// </summary>
	public static class AdditionalAssemblies
	{
		public const string WCF = "SelroLia.DOCs.WCF.dll";
		public const string GRPC = "SelroLia.DOCs.GRPC.dll";
		public const string SqlMapper = "SelroLia.DOCs.SqlMapper.dll";
		public const string Model = "SelroLia.DOCs.Model.dll";
		public const string Entities = "SelroLia.DOCs.Model.Entities.dll";
		public const string Processes = "SelroLia.DOCs.Model.Processes.dll";
		public const string DataExchange = "SelroLia.DOCs.DataExchange.dll";
		public const string DataFormatters = "SelroLia.DOCs.DataFormatters.dll";
		public const string UtilsExtensions = "SelroLia.DOCs.Utils.Extensions.dll";
		public const string UniversalLogin = "SelroLia.PdmFramework.Login.dll";
	}
}
