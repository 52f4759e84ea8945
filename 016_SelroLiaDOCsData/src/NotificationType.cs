using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// What a change notification is about (NotificationManager on the server picks the watch key
	/// by it). Numbered in the order the server lists them; not stored.
	/// </summary>
	[DataContract]
	public enum NotificationType
	{
		[EnumMember] Objects = 0,
		[EnumMember] ObjectsWithDescendants = 1,
		[EnumMember] ObjectsExceptAreas = 2,
		[EnumMember] AllObjects = 3,
		[EnumMember] HierarchyItems = 4,
		[EnumMember] HierarchyItemsWithDescendants = 5,
		[EnumMember] HierarchyAreas = 6,
		[EnumMember] ReferenceCatalog = 7,
		[EnumMember] AccessRights = 8,
		[EnumMember] StaticReference = 9,
	}
}
