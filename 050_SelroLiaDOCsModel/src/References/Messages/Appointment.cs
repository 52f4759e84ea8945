/*
 * Appointment exposes a stored appointment's fields as typed parameter objects, each looked up by
 * a fixed Guid key in ParameterValues, with the recurrence fields grouped in a lazily created
 * nested wrapper. MoveToFolder relocates the appointment by reparenting it into the author's
 * appointment folder, the shared appointment folder or a deleted folder, and it opens its own
 * BeginChanges/EndChanges edit only when the caller has none open. The abstract base class adds
 * embedded files and linked objects and only accepts parents that are folders under an appointment
 * or deleted folder. It also refreshes the two attachment counters from UpdateDynamicParameters
 * before base processing, and it implements Remove as a move to the deleted folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Messages
{
	public class Appointment : AppointmentSupportsFilesBase
	{
		/// <summary>
		/// Created on the first read of Recurrence and then reused; it stores no values of its own,
		/// only a back-reference to this appointment.
		/// </summary>
		private RecurrenceInfo _recurrence;

		internal Appointment(AppointmentsReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Перемещает объект "Встреча" в указанную папку.
		/// </summary>
		/// <param name="folderType">Тип папки, в которую необходимо переместить объект.</param>
		/// <returns>true, если перемещение выполнено успешно, false - если произошла ошибка.</returns>
		public override bool MoveToFolder(Folder.FolderType folderType)
		{
			// The target folders depend on whose appointment this is, so without an author nothing
			// is moved and false is returned before any edit is opened.
			User author = SystemFields.Author;

			if (author == null)
				return false;

			// Records whether the caller already has an edit open; only when it does not does this
			// method open, end or cancel its own, so a move made inside a larger edit is committed
			// by the caller.
			bool outerChange = Changing;

			if (!outerChange)
				BeginChanges(true);

			try
			{
				switch (folderType)
				{
					case Folder.FolderType.Appointment:
						// The current user's appointment goes to the reference's own appointment
						// folder; another author's goes to the folder found for that author's Id.
						if (author.IsCurrent)
							SetParent(Reference.AppointmentFolder);
						else
							SetParent(Reference.GetFolderAppointmentForUser(author.SystemFields.Id));
						break;
					case Folder.FolderType.SharedAppointment:
						Reference.SharedFolder.Children.Load();
						SetParent(Reference.SharedAppointmentFolder);
						break;
					case Folder.FolderType.Deleted:
						// If the deleted folder's class can hold this object's class, the
						// appointment is reparented there (or into the author's deleted folder);
						// otherwise it is deleted outright and the method still reports success.
						if (Reference.DeletedFolder.Class.CanCreateChildObject(Class))
						{
							if (author.IsCurrent)
								SetParent(Reference.DeletedFolder);
							else
								SetParent(Reference.GetFolderDeletedForUser(author.SystemFields.Id));
						}
						else
						{
							// The edit opened here is cancelled before Delete so that no pending
							// edit opened by this method is left around the deletion; an outer
							// edit is left to the caller.
							if (!outerChange)
								CancelChanges();

							Delete();

							return true;
						}
						break;
					// Any other folder type is not handled: the edit opened here is cancelled and
					// false is returned.
					default:
						if (!outerChange)
							CancelChanges();

						return false;
				}
			}
			catch
			{
				// Exceptions from the folder lookups, SetParent or Delete are not rethrown;
				// changes are cancelled and the caller only sees false.
				CancelChanges();
				return false;
			}

			// Reached after the Appointment and SharedAppointment cases, and after the Deleted
			// case when the object was reparented rather than deleted.
			if (!outerChange)
				EndChanges();

			return true;
		}

		#region Свойства ссылки типа Встреча
		/// <summary>
		/// Место проведения
		/// </summary>
		public StringParameter Location
		{
			get { return (StringParameter)this.ParameterValues[AppointmentFields.Location]; }
		}

		/// <summary>
		/// Начало события
		/// </summary>
		public DateTimeParameter StartTime
		{
			get { return (DateTimeParameter)this.ParameterValues[AppointmentFields.StartTime]; }
		}

		/// <summary>
		/// Конец события
		/// </summary>
		public DateTimeParameter EndTime
		{
			get { return (DateTimeParameter)this.ParameterValues[AppointmentFields.EndTime]; }
		}

		/// <summary>
		/// Отображать время
		/// </summary>
		public Int32Parameter ShowTimeAs
		{
			get { return (Int32Parameter)this.ParameterValues[AppointmentFields.ShowTimeAs]; }
		}

		/// <summary>
		/// Reads and writes the same integer parameter as ShowTimeAs, so a change through either
		/// property shows in both. A stored number with no member, such as 2, comes back as an
		/// unnamed enum value, not as an error.
		/// </summary>
		public ShowTimeAsType ShowTimeAsEnum
		{
			get { return (ShowTimeAsType)((Int32Parameter)ParameterValues[AppointmentFields.ShowTimeAs]).Value; }
			set { ((Int32Parameter)ParameterValues[AppointmentFields.ShowTimeAs]).Value = (int)value; }
		}

		/// <summary>
		/// Ярлык
		/// </summary>
		public Int32Parameter Label
		{
			get { return (Int32Parameter)this.ParameterValues[AppointmentFields.Label]; }
		}

		/// <summary>
		/// Shares its storage with Label. As with ShowTimeAsEnum, the cast does not check that the
		/// stored integer has a member.
		/// </summary>
		public LabelType LabelAsEnum
		{
			get { return (LabelType)((Int32Parameter)ParameterValues[AppointmentFields.Label]).Value; }
			set { ((Int32Parameter)ParameterValues[AppointmentFields.Label]).Value = (int)value; }
		}

		/// <summary>
		/// Событие на целый день
		/// </summary>
		public BooleanParameter AllDayEvent
		{
			get { return (BooleanParameter)this.ParameterValues[AppointmentFields.AllDayEvent]; }
		}

		/// <summary>
		/// Комментарии
		/// </summary>
		public StringParameter Text
		{
			get { return (StringParameter)this.ParameterValues[AppointmentFields.DescriptionText]; }
		}

		/// <summary>
		/// Метаинформация о рекуррентности события
		/// </summary>
		public RecurrenceInfo Recurrence
		{
			get
			{
				// Lazy creation without locking; concurrent first reads may each build a wrapper,
				// but every wrapper reads the same ParameterValues.
				if (_recurrence == null)
					_recurrence = new RecurrenceInfo(this);

				return _recurrence;
			}
		}

		#endregion Свойства ссылки типа Встреча
		#region Метаинформация о рекуррентности

		/// <summary>
		/// Метаинформация о рекуррентности события
		/// </summary>
		public class RecurrenceInfo
		{
			/// <summary>
			/// Each getter reads through this appointment's ParameterValues, so the wrapper always
			/// reflects the appointment's current parameter entries.
			/// </summary>
			private Appointment _appointment;

			internal RecurrenceInfo(Appointment appointment)
			{
				_appointment = appointment;
			}

			/// <summary>
			/// Начало повторяющегося события
			/// </summary>
			public DateTimeParameter Start
			{
				get { return (DateTimeParameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Start]; }
			}

			/// <summary>
			/// Конец повторяющегося события
			/// </summary>
			public DateTimeParameter End
			{
				get { return (DateTimeParameter)this._appointment.ParameterValues[Appointment.AppointmentFields.End]; }
			}

			/// <summary>
			/// Порядковый номер дня (1 - 31)
			/// </summary>
			public Int32Parameter DayNumber
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.DayNumber]; }
			}

			/// <summary>
			/// Длительность повторяющегося события
			/// </summary>
			public DateTimeParameter Duration
			{
				get { return (DateTimeParameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Duration]; }
			}

			/// <summary>
			/// Событие на целый день
			/// </summary>
			public BooleanParameter AllDay
			{
				get { return (BooleanParameter)this._appointment.ParameterValues[Appointment.AppointmentFields.AllDay]; }
			}

			/// <summary>
			/// Месяц
			/// </summary>
			public Int32Parameter Month
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Month]; }
			}

			/// <summary>
			/// Количество повторений (0 - нет ограничений)
			/// </summary>
			public Int32Parameter OccurenceCount
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.OccurenceCount]; }
			}

			/// <summary>
			/// Периодичность повторения
			/// </summary>
			public Int32Parameter Periodicity
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Periodicity]; }
			}

			/// <summary>
			/// Интервал (0 - Число повторений)
			/// </summary>
			public Int32Parameter Range
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Range]; }
			}

			/// <summary>
			/// Тип повторения
			/// </summary>
			public Int32Parameter Type
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.Type]; }
			}

			/// <summary>
			/// Дни недели
			/// </summary>
			public Int32Parameter WeekDays
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.WeekDays]; }
			}

			/// <summary>
			/// № недели
			/// </summary>
			public Int32Parameter WeekOfMonth
			{
				get { return (Int32Parameter)this._appointment.ParameterValues[Appointment.AppointmentFields.WeekOfMonth]; }
			}
		}

		#endregion
		#region Guids параметров

		/// <summary>
		/// Keys into ParameterValues. Each property getter casts the entry found under its key to a
		/// specific parameter type, so a key must name a parameter of that type or the cast throws.
		/// </summary>
		public static class AppointmentFields
		{
			/// <summary>
			/// Место проведения
			/// </summary>
			public static readonly Guid Location = new Guid("cb55f7ab-d208-44f2-b83e-1e7f8c813716");

			/// <summary>
			/// Начало события
			/// </summary>
			public static readonly Guid StartTime = new Guid("3a8e8d76-8b5a-4294-a4fd-0756e904d40a");

			/// <summary>
			/// Конец события
			/// </summary>
			public static readonly Guid EndTime = new Guid("ace2063b-b205-463b-b6c4-c647c200b50a");

			/// <summary>
			/// Отображать время
			/// </summary>
			public static readonly Guid ShowTimeAs = new Guid("b8541fe9-fca3-4a43-a11e-d95ac965db62");

			/// <summary>
			/// Ярлык
			/// </summary>
			public static readonly Guid Label = new Guid("76b6d7cb-8d05-46ee-b3b2-39f5c7cd9d4b");

			/// <summary>
			/// Событие на целый день
			/// </summary>
			public static readonly Guid AllDayEvent = new Guid("0e94bac6-fe4f-48ee-b532-6393b6fce303");

			/// <summary>
			/// Комментарии
			/// </summary>
			public static readonly Guid DescriptionText = new Guid("0ccd556e-d42c-4aa9-9a19-f4e0e7716bff");

			/// <summary>
			/// Начало повторяющегося события
			/// </summary>
			public static readonly Guid Start = new Guid("c24488a5-c7e6-49d0-b891-1a6249dadb6a");

			/// <summary>
			/// Конец повторяющегося события
			/// </summary>
			public static readonly Guid End = new Guid("25852e18-7f83-457c-a34f-2408e235076c");

			/// <summary>
			/// Порядковый номер дня (1 - 31)
			/// </summary>
			public static readonly Guid DayNumber = new Guid("3dfb4837-923a-481d-909b-0ed450781547");

			/// <summary>
			/// Длительность повторяющегося события
			/// </summary>
			public static readonly Guid Duration = new Guid("0fed82dc-7c5e-421e-bacc-0fae74f89d5f");

			/// <summary>
			/// Событие на целый день
			/// </summary>
			public static readonly Guid AllDay = new Guid("e5daa082-bea3-453e-a39e-85888e1148ab");

			/// <summary>
			/// Месяц
			/// </summary>
			public static readonly Guid Month = new Guid("a198923d-4ce6-414a-af4d-69810310574d");

			/// <summary>
			/// Количество повторений (0 - нет ограничений)
			/// </summary>
			public static readonly Guid OccurenceCount = new Guid("99ea55e9-d566-474a-92c2-d457d5adaa3e");

			/// <summary>
			/// Периодичность повторения
			/// </summary>
			public static readonly Guid Periodicity = new Guid("9705aa32-171e-4985-ace0-63440aeb1451");

			/// <summary>
			/// Интервал (0 - Число повторений)
			/// </summary>
			public static readonly Guid Range = new Guid("82c00a95-15ee-4d5c-b5a8-2e2fff13ae11");

			/// <summary>
			/// Тип повторения
			/// </summary>
			public static readonly Guid Type = new Guid("905fc097-1520-4eed-80f0-2974defe02fe");

			/// <summary>
			/// Дни недели
			/// </summary>
			public static readonly Guid WeekDays = new Guid("4df7974d-f75e-40d6-94cc-925448f39fc9");

			/// <summary>
			/// № недели
			/// </summary>
			public static readonly Guid WeekOfMonth = new Guid("01cac47a-0c57-4398-a121-3391c7d0e2df");
		}

		#endregion
		/// <summary>
		/// Значения для параметра "Отображать время"
		/// </summary>
		public enum ShowTimeAsType
		{
			/// <summary>
			/// The values are not contiguous, and 2 has no member.
			/// </summary>
			Free = 1,
			Busy = 3,
			OutOfOffice = 4
		}

		/// <summary>
		/// Значения для параметра "Ярлык"
		/// </summary>
		public enum LabelType
		{
			/// <summary>
			/// Numbering starts at 1 with None, so a stored 0 has no member.
			/// </summary>
			None = 1,
			Important = 2,
			Business = 3,
			Personal = 4,
			Vacation = 5,
			MustAttend = 6,
			TravelRequired = 7,
			NeedsPreparation = 8,
			Birthday = 9,
			Anniversary = 10,
			PhoneCall = 11
		}
	}

	/// <summary>
	/// Shared base for appointment objects. It keeps attachment links and counters, checks parent
	/// folders, and leaves the folder move itself to MoveToFolder.
	/// </summary>
	public abstract class AppointmentSupportsFilesBase : AppointmentsReferenceObject, ISupportEmbeddedObjects
	{
		#region Guids параметров

		/// <summary>
		/// Keys of the two counter parameters that SaveEmbeddedObjectsCounters writes.
		/// </summary>
		public static class MessageBaseFields
		{
			/// <summary>
			/// Количество файлов (требуется для поиска по QueryDesigner)
			/// </summary>
			public static readonly Guid EmbeddedFilesCount = new Guid("B6D28D69-609C-4679-8D6A-442A7158C518");
			
			/// <summary>
			/// Количество объектов, прикрепленных ссылками
			/// </summary>
			public static readonly Guid EmbeddedObjectsCount = new Guid("6A5B8CF2-33AA-48f4-8158-C7F03254DB3C");
		}

		#endregion

		/// <summary>
		/// Remove relies on this for its Deleted move, so an override decides whether removal
		/// reparents the object or deletes it.
		/// </summary>
		public abstract bool MoveToFolder(Folder.FolderType folderType);

		internal AppointmentSupportsFilesBase(AppointmentsReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// The cast assumes a Folder parent, which ValidateParentObject requires of any parent it
		/// accepts.
		/// </summary>
		public new Folder Parent
		{
			get { return (Folder)base.Parent; }
		}

		#region Common

		public Int32Parameter EmbeddedFilesCount
		{
			get { return (Int32Parameter)this.ParameterValues[MessageBaseFields.EmbeddedFilesCount]; }
		}

		public Int32Parameter EmbeddedObjectsCount
		{
			get { return (Int32Parameter)this.ParameterValues[MessageBaseFields.EmbeddedObjectsCount]; }
		}

		/// <summary>
		/// Reports unsaved changes on the same link that SaveEmbeddedObjectsCounters checks before
		/// recounting.
		/// </summary>
		public bool EmbeddedObjectsModified
		{
			get { return Links.AnyReference[AppointmentsReferenceGroups.AppointmentsEmbeddedObjects].IsModified; }
		}

		public bool EmbeddedFilesModified
		{
			get { return Links.ToMany[AppointmentsReferenceGroups.AppointmentsEmbeddedFiles].IsModified; }
		}

		public Links.AnyReferenceLink EmbeddedObjects
		{
			get { return Links.AnyReference[AppointmentsReferenceGroups.AppointmentsEmbeddedObjects]; }
		}

		public EmbeddedFilesReference EmbeddedFiles
		{
			// The as-cast yields null when the link's reference is of another type.
			get { return Links.ToMany[AppointmentsReferenceGroups.AppointmentsEmbeddedFiles].LinkReference as EmbeddedFilesReference; }
		}

		public bool IsShared
		{
			// True when the shared folder appears anywhere in this object's GetPath() sequence,
			// compared with ==.
			get { return GetPath().FirstOrDefault(ro => ro == Reference.SharedFolder) != null; }
		}

		#endregion Common

		public override bool ValidateParentObject(
			ReferenceObject parentObject,
			Classes.ClassObject classObject = null,
			bool throwOnError = true)
		{
			// The folder rule runs first. When it fails, false is returned without throwing even
			// if throwOnError is true, and base validation is never reached.
			if (!CanSetAppointmentFolderParent(parentObject))
				return false;

			return base.ValidateParentObject(parentObject, classObject, throwOnError);
		}

		/// <summary>
		/// Non-Folder parents are rejected. The first folder in the candidate's GetPath order whose
		/// class is an appointment or deleted folder decides by whether it can hold this class, and
		/// a path with no such folder is rejected.
		/// </summary>
		private bool CanSetAppointmentFolderParent(ReferenceObject parentObject)
		{
			Folder parentFolder = parentObject as Folder;

			if (parentFolder == null)
				return false;

			foreach (Folder folder in parentFolder.GetPath().OfType<Folder>())
			{
				if (folder.Class.IsFolderAppointment || folder.Class.IsFolderDeleted)
					return folder.Class.CanCreateChildObject(Class);
			}

			return false;
		}

		public void SaveEmbeddedObjectsCounters()
		{
			// Counters are recomputed only when their link has unsaved changes; otherwise the
			// stored values stay as they are.
			if (Links.ToMany[AppointmentsReferenceGroups.AppointmentsEmbeddedFiles].IsModified)
			{
				// The file list is loaded if needed, and embedded images are excluded from the
				// count: three attached files, one of them an embedded image, store 2.
				if (EmbeddedFiles.Objects.State != LoadState.Loaded)
					EmbeddedFiles.Objects.Load();

				// The collection enumerates both as ReferenceObject and as its own type, so the element
				// type is given explicitly.
				EmbeddedFilesCount.Value = EmbeddedFiles.Objects.Cast<AppointmentEmbeddedFile>().Count(o => !((bool)o.IsEmbeddedImage));
			}

			if (Links.AnyReference[AppointmentsReferenceGroups.AppointmentsEmbeddedObjects].IsModified)
			{
				if (EmbeddedObjects.State != LoadState.Loaded)
					EmbeddedObjects.Load();

				// CountLoaded is read only after Load has run when the state was not Loaded.
				EmbeddedObjectsCount.Value = EmbeddedObjects.CountLoaded;
			}
		}

		protected override void UpdateDynamicParameters()
		{
			// The counters are written before base processing runs, so
			// base.UpdateDynamicParameters sees the updated values.
			SaveEmbeddedObjectsCounters();
			base.UpdateDynamicParameters();
		}

		public virtual bool Remove()
		{
			// Returns MoveToFolder's result; for an Appointment this either reparents into a
			// deleted folder or deletes the object.
			return MoveToFolder(Folder.FolderType.Deleted);
		}

		public void ChangeEmbeddedObjects(EmbeddedObject[] objects)
		{
			// A null array is ignored. Each entry is applied in order, added when Linked is true
			// and removed otherwise.
			if (objects == null)
				return;

			foreach (EmbeddedObject changeObject in objects)
			{
				if (changeObject.Linked)
				{
					EmbeddedObjects.AddLinkedObject(changeObject.ReferenceObject);
				}
				else
				{
					EmbeddedObjects.RemoveLinkedObject(changeObject.ReferenceObject);
				}
			}
		}

		public virtual List<EmbeddedObject> GetObjects()
		{
			// Flat list built from the current links, with every entry at level 0 and marked
			// Linked, so passing it to ChangeEmbeddedObjects would add each object again.
			return this.EmbeddedObjects
				.Select(o => new EmbeddedObject(o)
				{
					Level = 0,
					Linked = true
				})
				.ToList();
		}

		public virtual List<EmbeddedObject> GetAllObjects()
		{
			// No tree is built here, which matches SupportObjectsTree returning false.
			return GetObjects();
		}

		public virtual bool SupportObjectsTree
		{
			get { return false; }
		}
	}
}
