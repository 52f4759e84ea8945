/*
 * Flag set of grid operations. All combines the five single flags: 1+2+4+8+16 = 31.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.References
{
	[Flags]
	public enum GridOperations
	{
		None = 0,
		CreateObjects = 1,
		DeleteObjects = 2,
		LinkObjects = 4,
		UnlinkObjects = 8,
		EditObjects = 16,
		All = CreateObjects | DeleteObjects | LinkObjects | UnlinkObjects | EditObjects
	}
}
