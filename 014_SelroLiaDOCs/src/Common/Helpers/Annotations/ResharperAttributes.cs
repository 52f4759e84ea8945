using System;

#pragma warning disable 1591
namespace SelroLia.DOCs.Common.Helpers.Annotations
{
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Declared before Itself but still equal to it: 1.
		/// </summary>
		Default = Itself,

		Itself = 1,

		Members = 2,

		/// <summary>
		/// combination WithMembers = Itself | Members
		/// </summary>
		WithMembers = Itself | Members
	}

	/// <summary>
	/// Default is 1 | 2 | 4 = 7; InstantiatedNoFixedConstructorSignature (8) is not part of it.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// combination Default = Access | Assign | InstantiatedWithFixedConstructorSignature
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

		Access = 1,

		/// <summary>
		/// Indicates implicit assignment to a member.
		/// </summary>
		Assign = 2,

		InstantiatedWithFixedConstructorSignature = 4,

		InstantiatedNoFixedConstructorSignature = 8
	}

	[Flags]
	public enum CollectionAccessType
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		/// <summary>
		/// 2 | 4 = 6, so UpdatedContent also tests true for ModifyExistingContent.
		/// </summary>
		UpdatedContent = ModifyExistingContent | 4
	}
}
