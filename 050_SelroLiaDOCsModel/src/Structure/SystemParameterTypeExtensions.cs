/*
 * Builds a negative id from group and type: group 7, type 3 gives -7003.
 */
namespace SelroLia.DOCs.Model.Structure
{
	internal static class SystemParameterTypeExtensions
	{
		public static int GetId(this SystemParameterType type, ParameterGroup group)
		{
			return -(group.Id * 1000 + (int)type);
		}
	}
}
