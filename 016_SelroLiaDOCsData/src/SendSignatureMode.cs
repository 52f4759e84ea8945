namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Which signature data a data exchange export sends. None (also NoSend) sends no signatures;
	/// NoUsers drops user and access data; ExceptUsersSignatures drops access data only.
	/// </summary>
	public enum SendSignatureMode
	{
		None = 0,
		NoSend = None,
		Signatures = 1,
		Both = 2,
		NoUsers = 3,
		ExceptUsersSignatures = 4,
		WithSignatureHash = 5,
		InFirstVersion = 6
	}
}
