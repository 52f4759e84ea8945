using System;

namespace SelroLia.DOCs.Common.Helpers.Annotations
{
	/// <summary>
	/// Indicates that library member is a part of public API
	/// </summary>
	[System.Diagnostics.Conditional("JETBRAINS_ANNOTATIONS")]
	public sealed class PublicAPIAttribute : Attribute
	{
		/// <summary>
		/// The Conditional attribute keeps uses of this attribute only in builds that define
		/// JETBRAINS_ANNOTATIONS.
		/// </summary>
		public PublicAPIAttribute()
		{
		}

		public PublicAPIAttribute( string comment )
		{
			Comment = comment;
		}

		public string Comment
		{
			get; private set;
		}
	}
}
