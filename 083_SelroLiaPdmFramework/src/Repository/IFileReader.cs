namespace SelroLia.PdmFramework.Repository
{
	/// <summary>
	/// Reads the content of a working copy's file; made for a path by a FileReaderFactory.
	/// </summary>
	public interface IFileReader
	{
	}
}
