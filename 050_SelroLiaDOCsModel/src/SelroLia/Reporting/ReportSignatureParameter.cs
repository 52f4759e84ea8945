namespace SelroLia.Reporting
{
	/// <summary>
	/// The columns of a report's signature table (a column named after a member gets that value of
	/// each signature); the upper-case names are the ones the report designers write.
	/// </summary>
	public enum ReportSignatureParameter
	{
		Type = 0,
		TYPE = Type,

		LastName = 1,
		FIRST_NAME = LastName,

		ShortName = 2,
		SHORT_NAME = ShortName,

		Date = 3,
		DATE = Date,

		Resolution = 4,
		RESOLUTION = Resolution,

		SignatureImageBinnary = 5,
		IMAGE = SignatureImageBinnary,

		Actual = 6,
		ACTUALITE = Actual,
	}
}
