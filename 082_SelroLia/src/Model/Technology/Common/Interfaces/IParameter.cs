/*
 * Reads a parameter's value either as an Int32 or as a string.
 */
namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface IParameter
	{
		int GetInt32();
		string GetString();
	}
}
