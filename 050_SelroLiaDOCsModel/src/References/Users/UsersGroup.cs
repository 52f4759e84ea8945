/*
 * A user group in the users reference that gives typed access to its contact parameters and its
 * link to a caching file server. The string properties read the object's ParameterValues by fixed
 * guids in Fields. CachingFileServer reads and writes a one-to-one link through Links.ToOne, using
 * a relation key declared on UserReferenceObject.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.References.CachingFileServer;

namespace SelroLia.DOCs.Model.References.Users
{
	using Resources = SelroLia.DOCs.Resources;
	[Subject("{08BDBD42-8D63-42C3-B632-27FD7083CD20}")]
	public class UsersGroup : UserReferenceObject
	{
		/// <summary>
		/// Parameter guids used as keys into ParameterValues; each must match the guid of the
		/// stored parameter.
		/// </summary>
		internal static class Fields
		{
			public static readonly Guid PostAddress = new Guid("D34CB1D1-792C-49AD-9381-734A94AE6F91");
			public static readonly Guid Email = new Guid("CC241EC7-B355-4BD5-90AC-6F5A53EA5E40");
			public static readonly Guid ContactPhone = new Guid("E9105E4C-6E04-4AE3-9D17-6E9758BFECB8");
			public static readonly Guid SID = new Guid("e2d5b73b-36ee-4636-bb49-a5071bfcbd7e");
		}

		/// <summary>
		/// This nested class hides UserReferenceObject.RelationKeys inside UsersGroup, which is why
		/// CachingFileServer writes out the base class name.
		/// </summary>
		internal static class RelationKeys
		{
			public static readonly Guid GroupManager = new Guid("fdb41549-2adb-40b0-8bb5-d8be4a6a8cd2");
		}

		public static readonly Guid MailResponsible = new Guid("8ef0a93f-41cd-41da-933e-5cfc2d4b5fb6");

		/// <summary>
		/// Internal, so only this assembly creates groups, each tied to the UserReference it
		/// belongs to.
		/// </summary>
		internal UsersGroup(UserReference reference)
			: base(reference)
		{
		}

        [Subject(@"{0208F642-B0F6-4EB1-B05E-A61570F792FC} DescriptionAndMethodsSubjects\{74AC9983-3450-44ED-880E-1DD066D88F18} Group Property, Method, and Event #\Group Parameters\{FB5A7635-766E-4E9A-946C-24E949765CA2} «PostAddress»")]
        public StringParameter PostAddress
		{
			// A direct cast, so if the stored parameter is not a StringParameter this throws
			// InvalidCastException instead of returning null.
			get { return (StringParameter)ParameterValues[Fields.PostAddress]; }
		}

        [Subject(@"{0208F642-B0F6-4EB1-B05E-A61570F792FC} DescriptionAndMethodsSubjects\{74AC9983-3450-44ED-880E-1DD066D88F18} Group Property, Method, and Event #\Group Parameters\{C92606B2-6422-4815-9A01-5137F99F9BA8} «ContactPhone»")]
        public StringParameter ContactPhone
		{
			get { return (StringParameter)ParameterValues[Fields.ContactPhone]; }
		}

        [Subject(@"{0208F642-B0F6-4EB1-B05E-A61570F792FC} DescriptionAndMethodsSubjects\{74AC9983-3450-44ED-880E-1DD066D88F18} Group Property, Method, and Event #\Group Parameters\{3F1E8872-AC35-4CF8-949E-40857D93C768} «Email»")]
        public StringParameter Email
		{
			get { return (StringParameter)ParameterValues[Fields.Email]; }
		}

        [Subject(@"{0208F642-B0F6-4EB1-B05E-A61570F792FC} DescriptionAndMethodsSubjects\{74AC9983-3450-44ED-880E-1DD066D88F18} Group Property, Method, and Event #\Group Parameters\{55CE9623-D78D-42F1-A75E-7572B0FA0283} SID")]
        public StringParameter Sid
		{
			// Reads the parameter stored under Fields.SID, with the same cast rule as the
			// properties above.
			get { return (StringParameter)ParameterValues[Fields.SID]; }
		}

        [Subject(@"{0208F642-B0F6-4EB1-B05E-A61570F792FC}  DescriptionAndMethodsSubjects\{74AC9983-3450-44ED-880E-1DD066D88F18} Group Property, Method, and Event #\{D9374EC5-3B20-479D-9214-B5FF27D50B8A}  CachingFileServer")]
        // Caption key "UserProperties.General.CachingFileServer.Caption": no caption attribute or
        // resource of that name exists in this build, so only the subject marks the property.
        public CachingFileServerObject CachingFileServer
        {
            // Returns null when no object is linked or when the linked object is not a
            // CachingFileServerObject, because "as" gives null instead of throwing.
            get { return Links.ToOne[UserReferenceObject.RelationKeys.CachingFileServer].LinkedObject as CachingFileServerObject; }
            // Passing null hands null to SetLinkedObject; what that does to the link is decided
            // there.
            set { Links.ToOne[UserReferenceObject.RelationKeys.CachingFileServer].SetLinkedObject(value); }
        }
	}
}
