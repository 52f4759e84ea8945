namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Which authors a data exchange export sends with the objects. None sends none; All (also
	/// Include) sends every author; Signed only the authors of signatures; Shortened and Minimal
	/// send reduced user records; InFirstVersion sends them only with the first version.
	/// </summary>
	public enum SendAuthorsMode
	{
		None = 0,
		All = 1,
		Include = All,
		Signed = 2,
		Shortened = 3,
		Minimal = 4,
		InFirstVersion = 5
	}
}
