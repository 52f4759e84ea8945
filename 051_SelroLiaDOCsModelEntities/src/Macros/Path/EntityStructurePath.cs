/*
 * Declares an entity-side structure path that adds nothing to its base except a public
 * parameterless constructor.
 */
using SelroLia.DOCs.Model.Macros.Path;

namespace SelroLia.DOCs.Model.Entities.Macros.Path
{
	public class EntityStructurePath : StructurePath
	{
		public EntityStructurePath()
		{
		}
	}
}
