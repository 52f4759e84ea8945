namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	/// <summary>
	/// Constants of the hierarchy structure that readers load.
	/// </summary>
	internal static class DataStructure
	{
		/// <summary>
		/// How deep a simple hierarchy reader reads below the parents it is given; -1 stands for
		/// all the levels below.
		/// </summary>
		internal static class InheritanceLevel
		{
			/// <summary>
			/// Только сами объекты.
			/// </summary>
			internal const int None = 0;

			/// <summary>
			/// Только объекты первого уровня.
			/// </summary>
			internal const int OnlyParent = 1;
		}
	}
}
