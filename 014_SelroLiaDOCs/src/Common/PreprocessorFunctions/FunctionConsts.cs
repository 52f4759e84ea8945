namespace SelroLia.DOCs.Common.PreprocessorFunctions
{
	/// <summary>
	/// Function names are complete tokens delimited by '$' on both sides, for example $NEW_LINE$.
	/// Date tokens come in local and UTC forms, each as a number and as a string, except the year,
	/// which has a single local form.
	/// </summary>
	internal static class FunctionConsts
	{
		internal static class Names
		{
			internal const string NewLine = "$NEW_LINE$";
			internal const string Random = "$RANDOM$";
			internal const string RandomDouble = "$RANDOM_DOUBLE$";
			internal const string RandomDate = "$RANDOM_DATE$";
			internal const string NewGuid = "$NEW_GUID$";

			internal const string MachineName = "$MACHINE_NAME$";
			internal const string UserName = "$USER_NAME$";
			internal const string UserDomainName = "$USER_DOMAINNAME$";
			internal const string UserInteractive = "$USER_INTERACTIVE$";
			/// <summary>
			/// Note the spelling: 64BITPROCESS, like DOMAINNAME and CACHINGFILE, has no inner
			/// underscore.
			/// </summary>
			internal const string Is64BitProcess = "$IS_64BITPROCESS$";

			#region Date/Time - Для получения значений дат, дат Utc, в виде строки и в UInt64 формате.

			/// <summary>Значение секунды
			/// <para>Для следующего функционала:</para>
			/// <para>[IF $SECOND$ > 0]</para></summary>
			internal const string Second = "$SECOND$";
			/// <summary>Значение минуты</summary>
			internal const string Minute = "$MINUTE$";
			/// <summary>Значение часа</summary>
			internal const string Hour = "$HOUR$";
			/// <summary>Значение дня</summary>
			internal const string Day = "$DAY$";
			/// <summary>Значение месяца</summary>
			internal const string Month = "$MONTH$";
			/// <summary>Значение секунды Utc</summary>
			internal const string SecondUtc = "$SECOND_UTC$";
			/// <summary>Значение минуты Utc</summary>
			internal const string MinuteUtc = "$MINUTE_UTC$";
			/// <summary>Значение часа Utc</summary>
			internal const string HourUtc = "$HOUR_UTC$";
			/// <summary>Значение дня Utc</summary>
			internal const string DayUtc = "$DAY_UTC$";
			/// <summary>Значение месяца Utc</summary>
			internal const string MonthUtc = "$MONTH_UTC$";
			/// <summary>Значение года</summary>
			internal const string Year = "$YEAR$";

			/// <summary>Значение секунды в строковом формате</summary>
			internal const string SecondStr = "$SECOND_STR$";
			/// <summary>Значение минуты в строковом формате</summary>
			internal const string MinuteStr = "$MINUTE_STR$";
			/// <summary>Значение часа в строковом формате</summary>
			internal const string HourStr = "$HOUR_STR$";
			/// <summary>Значение дня в строковом формате</summary>
			internal const string DayStr = "$DAY_STR$";
			/// <summary>Значение месяца в строковом формате</summary>
			internal const string MonthStr = "$MONTH_STR$";
			/// <summary>Значение секунды Utc в строковом формате</summary>
			internal const string SecondUtcStr = "$SECOND_UTC_STR$";
			/// <summary>Значение минуты Utc в строковом формате</summary>
			internal const string MinuteUtcStr = "$MINUTE_UTC_STR$";
			/// <summary>Значение часа Utc в строковом формате</summary>
			internal const string HourUtcStr = "$HOUR_UTC_STR$";
			/// <summary>Значение дня Utc в строковом формате</summary>
			internal const string DayUtcStr = "$DAY_UTC_STR$";
			/// <summary>Значение месяца Utc в строковом формате</summary>
			internal const string MonthUtcStr = "$MONTH_UTC_STR$";

			#endregion

			internal const string EnvVar = "$ENV_VAR$";
			internal const string SpecialFolder = "$SPECIAL_FOLDER$";

			internal const string InstanceName = "$INSTANCE_NAME$";
			internal const string ProductName = "$PRODUCT_NAME$";
			internal const string ProductFullName = "$PRODUCT_FULL_NAME$";
			internal const string ProductKey = "$PRODUCT_KEY$";
			internal const string ProductVersion = "$PRODUCT_VERSION$";

			internal const string BuildTime = "$BUILD_TIME$";
			internal const string DatabaseVersion = "$DATABASE_VERSION$";
			internal const string ServerContract = "$SERVER_CONTRACT$";
			internal const string AppServerServiceName = "$APP_SERVER_SERVICE_NAME$";
			internal const string FileServerServiceName = "$FILE_SERVER_SERVICE_NAME$";
			internal const string CachingFileServerServiceName = "$CACHINGFILE_SERVER_SERVICE_NAME$";
			internal const string EventServiceName = "$EVENT_SERVICE_NAME$";
			internal const string EnumValues = "$ENUM_VALUES$";
		}
	}
}
