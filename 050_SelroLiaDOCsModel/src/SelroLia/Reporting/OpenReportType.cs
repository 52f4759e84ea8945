namespace SelroLia.Reporting
{
	/// <summary>
	/// How a generated report file is opened. The report stores the value as a number.
	/// </summary>
	public enum OpenReportType
	{
		/// <summary>
		/// As the user's settings say.
		/// </summary>
		UseSettings = 0,

		/// <summary>
		/// In the program associated with the file.
		/// </summary>
		Default = 1,

		/// <summary>
		/// In a tab of the client.
		/// </summary>
		Tab = 2,

		/// <summary>
		/// Not opened.
		/// </summary>
		DoNotOpen = 3,
		None = DoNotOpen,
	}
}
