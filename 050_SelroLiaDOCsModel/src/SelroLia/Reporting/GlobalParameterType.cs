namespace SelroLia.Reporting
{
	/// <summary>
	/// Where a report-wide parameter's value comes from.
	/// </summary>
	public enum GlobalParameterType
	{
		Constant = 0,

		/// <summary>
		/// A parameter of the chosen object.
		/// </summary>
		Parameter = 1,

		/// <summary>
		/// A formula.
		/// </summary>
		Macro = 2,

		/// <summary>
		/// A value the generator fills itself (page numbers, author...).
		/// </summary>
		SpecialParameter = 3,

		TablePart = 4,

		/// <summary>
		/// The file a GOST attached-file parameter of the object links to.
		/// </summary>
		GostAttachedFile = 5,

		/// <summary>
		/// Values of the object's actual signature of the type the parameter names (by guid).
		/// </summary>
		SignatureDate = 6,
		SignatureResolution = 7,
		SignatureUserShortName = 8,
		SignatureUserFullName = 9,
		SignatureImage = 10,

		CurrentOrPreviousPurchasingCooperationOrder = 11,

		/// <summary>
		/// The older name of <see cref="CurrentOrPreviousPurchasingCooperationOrder"/>, read from
		/// older templates.
		/// </summary>
		TypeReference = 12,
	}
}
