/*
 * Provides the class tree for appointment reference types, creating an AppointmentsType for every
 * class and finding the folder base, deleted folder and appointment classes by fixed Guids. Each
 * AppointmentsType answers questions about its kind by checking inheritance from those Guids.
 * Parent validation uses these answers to tell appointment and deleted folders apart.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Messages
{
	public class AppointmentsTypes : SpecialClassTree<AppointmentsType>
	{
		#region Guids типов

		public static class Keys
		{
			public static readonly Guid FolderBase = new Guid("153b3847-7d93-4e7f-9b11-dfd50369c236");
			public static readonly Guid Appointment = new Guid("59b7d6e6-fac9-4407-a47d-c0bd3f83e417");
			public static readonly Guid FolderInboxAppointment = new Guid("6d9ebf2a-41d1-4147-98c7-3ce43a536ec4");
			public static readonly Guid FolderDeleted = new Guid("512cc8ff-f848-4068-8267-c99e02801897");
		}

		#endregion Guids типов

		internal AppointmentsTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// The class Guid is not used, so every class in this tree gets the same wrapper type.
		/// </summary>
		protected override AppointmentsType CreateClassObject(Guid classGuid)
		{
			return new AppointmentsType(this);
		}

		public AppointmentsType GetFolderBaseClass()
		{
			return this.Find(Keys.FolderBase);
		}

		public AppointmentsType GetFolderDeletedClass()
		{
			return this.Find(Keys.FolderDeleted);
		}

		public AppointmentsType GetAppointmentClass()
		{
			return this.Find(Keys.Appointment);
		}
	}

	public class AppointmentsType : ClassObject
	{
		internal AppointmentsType(AppointmentsTypes owner)
			: base(owner)
		{
		}

		public new AppointmentsTypes Classes
		{
			get { return (AppointmentsTypes)base.Classes; }
		}

		public bool IsAppointment
		{
			get { return this.IsInherit(AppointmentsTypes.Keys.Appointment); }
		}

		/// <summary>
		/// Matches only the base folder class itself, whereas IsFolderBase is also true for every
		/// class that inherits from it.
		/// </summary>
		public bool IsFolderNotInherit
		{
			get { return Guid == AppointmentsTypes.Keys.FolderBase; }
		}

		public bool IsFolderBase
		{
			get { return this.IsInherit(AppointmentsTypes.Keys.FolderBase); }
		}

		public bool IsFolderAppointment
		{
			get { return this.IsInherit(AppointmentsTypes.Keys.FolderInboxAppointment); }
		}

		public bool IsFolderDeleted
		{
			get { return this.IsInherit(AppointmentsTypes.Keys.FolderDeleted); }
		}
	}
}
