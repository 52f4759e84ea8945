/*
 * Describes a class in the users reference and answers which system user class it belongs to. Each
 * Is* property passes one key from SystemClasses.Users to the inherited IsInherit and returns its
 * result. The answer is worked out again on every read and is not cached. Classes narrows the
 * owning tree to UserTypes, so callers can reach the tree's typed accessors.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.References.Users
{
	[Subject("{19E46B08-2152-4AA7-AF05-DF8EAC06406}")]
	public class UserType : ClassObject
	{
		/// <summary>
		/// Internal, so only code in this assembly can create one; UserTypes.CreateClassObject
		/// passes itself as owner.
		/// </summary>
		internal UserType(UserTypes owner)
			: base(owner)
		{
		}

        /// <summary>
        /// Hides the base Classes with a narrower return type; code that holds the object as a
        /// ClassObject still gets the base property.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\{9E7C8202-40D6-4D44-890C-4F1E35825ACA} Classes")]
        public new UserTypes Classes
		{
			// A direct cast, so it throws InvalidCastException if base.Classes is not a UserTypes
			// rather than returning null.
			get { return (UserTypes)base.Classes; }
		}

        /// <summary>
        /// Calls IsInherit with the Group system class key; the properties below follow the same
        /// pattern, each with its own key.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsGroup
		{
			get { return IsInherit(SystemClasses.Users.Group); }
		}

        /// <summary>
        /// A separate check from IsGroup, made with its own ActiveDirectoryGroup key.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsActiveDirectoryGroup
		{
			get { return IsInherit(SystemClasses.Users.ActiveDirectoryGroup); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsSubdivision
		{
			get { return IsInherit(SystemClasses.Users.Subdivision); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsEnterprise
		{
			get { return IsInherit(SystemClasses.Users.Enterprise); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsDivision
		{
			get { return IsInherit(SystemClasses.Users.Division); }
		}

        /// <summary>
        /// Uses the User key; IsEmployee, IsDisconnectedUser, IsOutsideUser and IsAdministrator
        /// below each pass a different key.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsUser
		{
			get { return IsInherit(SystemClasses.Users.User); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsEmployee
		{
			get { return IsInherit(SystemClasses.Users.Employee); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsDisconnectedUser
		{
			get { return IsInherit(SystemClasses.Users.DisconnectedUser); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsOutsideUser
		{
			get { return IsInherit(SystemClasses.Users.OutsideUser); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsAdministrator
		{
			get { return IsInherit(SystemClasses.Users.Administrator); }
		}

        /// <summary>
        /// Uses the Post key; the properties from here to IsWorkcenter cover the production and
        /// organisational system classes in the same way.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsPost
		{
			get { return IsInherit(SystemClasses.Users.Post); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsProductionUnit
		{
			get { return IsInherit(SystemClasses.Users.ProductionUnit); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsShop
		{
			get { return IsInherit(SystemClasses.Users.Shop); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsArea
		{
			get { return IsInherit(SystemClasses.Users.Area); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsWorkplace
		{
			get { return IsInherit(SystemClasses.Users.Workplace); }
		}

        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsWorkcenter
		{
			get { return IsInherit(SystemClasses.Users.Workcenter); }
		}

        /// <summary>
        /// Uses the WorkflowRole key, which WorkflowRoleType in UserTypes also looks up.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsWorkflowRole
		{
			get { return IsInherit(SystemClasses.Users.WorkflowRole); }
		}

        /// <summary>
        /// Uses the Role key, separate from the WorkflowRole key above.
        /// </summary>
        [Subject(@"{19E46B08-2152-4AA7-AF05-DF8EAC06406} DescriptionAndMethodsSubjects\{14BC5052-3901-422A-954F-98DAF14827F5} Specialized Classification Property, Method, and Event #\UserType Property")]
        public bool IsRole
		{
			get { return IsInherit(SystemClasses.Users.Role); }
		}
	}
}
