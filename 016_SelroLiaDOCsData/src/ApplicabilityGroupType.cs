namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Group of applicability records that the server filters by. Values are those stored in the
	/// ApplicabilityGroup field of the applicability records (and sent as the int
	/// ApplicabilitySettingsData.ApplicabilityGroupType): 1 for the object's own group, 2 for the
	/// group on the hierarchy link parameter group.
	/// </summary>
	public enum ApplicabilityGroupType
	{
		/// <summary>
		/// Группа объекта (записи по группе справочника).
		/// </summary>
		Readonly = 1,

		/// <summary>
		/// Группа связей (записи по группе иерархии).
		/// </summary>
		Hierarchy = 2
	}
}
