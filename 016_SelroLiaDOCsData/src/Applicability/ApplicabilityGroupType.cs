namespace SelroLia.DOCs.Data.Applicability
{
	/// <summary>
	/// The applicability group a record belongs to, as stored in the ApplicabilityGroup column of
	/// the applicability records and sent in <see cref="ApplicabilitySettingsData.ApplicabilityGroupType"/>.
	/// The values are those the client model stores (0 no group, 1 the object's group, 2 the group
	/// on a hierarchy link).
	/// </summary>
	public enum ApplicabilityGroupType
	{
		/// <summary>
		/// No group: applicability in general.
		/// </summary>
		None = 0,

		/// <summary>
		/// The object's group, for every link of the object (read-only use of the structure).
		/// </summary>
		Readonly = 1,

		/// <summary>
		/// The group on the hierarchy link parameter group; terms match the products-table column.
		/// </summary>
		Hierarchy = 2,
	}
}
