/*
 * Exposes a mechanical parameter's Kvalitet, its roughness class and text, and whether roughness
 * may be changed.
 */
namespace SelroLia.Model.Technology.References
{
	public interface IMechanicalParameter
	{
		int Kvalitet { get; }
		bool HasRoughness { get; }
		int RoughnessClass { get; }
		string RoughnessText { get; }
		bool AllowChangeRoughness { get; }
	}
}
