/*
 * Options for fetching an assembly: whether to fill parameters and which relation profile to use,
 * with a copy that clones the profile.
 */
using System;

namespace SelroLia.PdmFramework.Nomenclature
{
	public class GetAssemblyOptions : ICloneable
	{
		/// <summary>
		/// Starts with a fresh profile, so RelationProfile is non-null unless a caller sets it to
		/// null.
		/// </summary>
		public GetAssemblyOptions() 
		{
			RelationProfile = new PDMApplicationRelationProfile();
		}

		public bool FillParameters { set; get; }

		public PDMApplicationRelationProfile RelationProfile { set; get; }

		public object Clone()
		{
			return Copy();
		}

		/// <summary>
		/// A null profile stays null in the copy.
		/// </summary>
		public GetAssemblyOptions Copy()
		{
			return new GetAssemblyOptions()
			{
				FillParameters = this.FillParameters,
				RelationProfile = this.RelationProfile?.Clone() as PDMApplicationRelationProfile
			};
		}
	}
}
