/*
 * Timeout constants in seconds, built from a one-minute unit of 60: queries 180, long operations
 * 1800, setup, create and drop 3600, and backup and restore 36000.
 */
namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal static class Timeouts
	{
		private const int _oneMinute = 60;
		private const int _oneHour = 60 * _oneMinute;

		public const int QueryTimeout = 3 * _oneMinute;
		public const int LongOperationTimeout = 30 * _oneMinute;
		public const int LongSetupOperationTimeout = 1 * _oneHour;
		public const int BackupTimeout = 10 * _oneHour;
		public const int RestoreTimeout = 10 * _oneHour;
		public const int CreateDatabaseTimeout = 1 * _oneHour;
		public const int DropDatabaseTimeout = 1 * _oneHour;
	}
}
