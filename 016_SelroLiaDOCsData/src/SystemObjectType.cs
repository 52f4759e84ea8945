using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// System mark of an object, class, group, parameter or access group, stored with it. 0, 3
	/// and 4 are the client's Model.Structure.SystemObjectType numbers (NotSystem, NotReplace,
	/// NotChange); System and MasterServer take the client's Undeletable and
	/// NotTransferMasterServer places. The marks the server's import and export set (Insert,
	/// DefaultContext, MasterDataServer, BuiltInObject, Original, Object) and the kinds of system
	/// access groups (Account, ApplicationSetup, TaskScheduler) follow from 6 on.
	/// </summary>
	[DataContract]
	public enum SystemObjectType
	{
		[EnumMember] NotSystem = 0,
		[EnumMember] System = 1,
		/// <summary>The client's ReadOnly (2): the item may not be changed by users.</summary>
		[EnumMember] ReadOnly = 2,
		[EnumMember] NotReplace = 3,
		[EnumMember] NotChange_ForExport = 4,
		[EnumMember] MasterServer = 5,
		[EnumMember] Insert = 6,
		[EnumMember] DefaultContext = 7,
		[EnumMember] MasterDataServer = 8,
		[EnumMember] BuiltInObject = 9,
		[EnumMember] Original = 10,
		[EnumMember] Object = 11,
		[EnumMember] Account = 12,
		[EnumMember] ApplicationSetup = 13,
		[EnumMember] TaskScheduler = 14,

		/// <summary>Other name of NotSystem, used by the import and export code.</summary>
		[XmlIgnore] None = NotSystem,
	}
}
