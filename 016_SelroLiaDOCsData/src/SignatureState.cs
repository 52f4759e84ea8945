namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Server-side state of a signature record. None (also read as Undefined) is 0 and means no
	/// state. New and Success are the names the server gives a signature it has just added, the
	/// same value as Signed. Inactive is what an import reads when the attribute is missing.
	/// </summary>
	public enum SignatureState
	{
		None = 0,
		Undefined = None,
		Signed = 1,
		New = Signed,
		Success = Signed,
		Inactive = 2
	}
}
