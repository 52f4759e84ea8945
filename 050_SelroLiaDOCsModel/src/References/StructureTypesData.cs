using System;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The active structure types of older versions' configuration settings
	/// (<see cref="ConfigurationSettings.ActiveStructures"/>); nothing reads it any more, the
	/// active structure is <see cref="ConfigurationSettings.ActiveStructure"/>.
	/// </summary>
	[Obsolete("Use ConfigurationSettings.ActiveStructure intead")]
	public class StructureTypesData
	{
	}
}
