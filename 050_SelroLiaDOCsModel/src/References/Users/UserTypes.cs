/*
 * Class tree for the users reference that creates UserType objects and exposes typed shortcuts to
 * the system user classes. It is built from a ParameterGroup passed to SpecialClassTree. Each
 * shortcut property calls the inherited Find with a key from SystemClasses.Users, the same keys
 * UserType's Is* properties use. Lookups run on every read, so what they return follows the tree's
 * current contents.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Users
{
	[Subject("{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9}")]
	public class UserTypes : SpecialClassTree<UserType>
	{
		/// <summary>
		/// Fixed guids published for other code to use with this tree.
		/// </summary>
		public static class Keys
		{
			/// <summary>
			/// Must keep this exact value for anything already stored against it.
			/// </summary>
			public static readonly Guid ProductionParameters = new Guid("0515e8c7-ab25-4a9a-8ff6-9589a2961581");
		}

		/// <summary>
		/// Internal, so only this assembly builds the tree, from the parameter group that backs it.
		/// </summary>
		internal UserTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// Each class the base tree creates becomes a UserType owned by this tree, which lets
		/// UserType.Classes cast its owner back to UserTypes.
		/// </summary>
		protected override UserType CreateClassObject(Guid classGuid)
		{
			return new UserType(this);
		}

        /// <summary>
        /// Calls Find with the Group key on every read; nothing is cached, so the result follows
        /// the tree's contents. The properties below use the same pattern.
        /// </summary>
        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType GroupBaseType
		{
			get { return Find(SystemClasses.Users.Group); }
		}

        /// <summary>
        /// Looks up the ActiveDirectoryGroup key, which UserType.IsActiveDirectoryGroup also
        /// checks.
        /// </summary>
        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType ActiveDirectoryGroup
		{
			get { return Find(SystemClasses.Users.ActiveDirectoryGroup); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType SubdivisionType
		{
			get { return Find(SystemClasses.Users.Subdivision); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType EnterpriseType
		{
			get { return Find(SystemClasses.Users.Enterprise); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType DivisionType
		{
			get { return Find(SystemClasses.Users.Division); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType UserBaseType
		{
			get { return Find(SystemClasses.Users.User); }
		}

        /// <summary>
        /// Looks up SystemClasses.Users.Employee, the key UserType.IsEmployee checks.
        /// </summary>
        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType EmployerType
		{
			get { return Find(SystemClasses.Users.Employee); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType DisconnectedUserType
		{
			get { return Find(SystemClasses.Users.DisconnectedUser); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType OutsideUserType
		{
			get { return Find(SystemClasses.Users.OutsideUser); }
		}

        [Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
        public UserType AdministratorType
		{
			get { return Find(SystemClasses.Users.Administrator); }
		}

		/// <summary>
		/// Looks up the Post key; the properties from here to WorkplaceType cover the
		/// organisational and production classes.
		/// </summary>
		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType PostBaseType
		{
			get { return Find(SystemClasses.Users.Post); }
		}

		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType ProductionUnitType
		{
			get { return Find(SystemClasses.Users.ProductionUnit); }
		}

		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType ShopType
		{
			get { return Find(SystemClasses.Users.Shop); }
		}

		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType AreaType
		{
			get { return Find(SystemClasses.Users.Area); }
		}

		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType WorkplaceType
		{
		    get { return Find(SystemClasses.Users.Workplace); }
		}

		/// <summary>
		/// Looks up the WorkflowRole key, the class used for WorkflowRole objects' roles.
		/// </summary>
		[Subject(@"{156F2FBD-B0A3-489E-A2EF-2FCEF6135EE9} DescriptionAndMethodsSubjects\{BFE54D11-9505-404F-BC0D-9C6DB5A70EEC} Specialized Class Tree Property, Method, and Event #\Class Property")]
		public UserType WorkflowRoleType
		{
            get { return Find(SystemClasses.Users.WorkflowRole); }
        }
	}
}
