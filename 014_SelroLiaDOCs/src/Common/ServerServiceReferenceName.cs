/*
 * Holds the fixed names of the server-side service references. Being const, they are compiled into
 * calling code.
 */
using SelroLia.DOCs.Common.CustomAttributes;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common
{
	public static class ServerServiceReferenceName
	{
		public const string ApplicationServer	= "SelroLiaDOCsApplicationServer";
		public const string FileServer			= "SelroLiaDOCsFileServer";
		public const string MailServer			= "SelroLiaDOCsMail";
		public const string MailFileServer		= "SelroLiaDOCsMailFiles";
		public const string ConfigurationService = "SelroLiaDOCsConfigurationService";
		public const string Profiler = "SelroLiaDOCsProfiler";
		public const string AutoUpdateService= "SelroLiaDOCsAutoUpdateService";
	}
}
