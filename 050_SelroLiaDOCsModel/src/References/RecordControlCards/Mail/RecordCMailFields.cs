/*
 * Describes a resolution mail message and how its fields are stored and read. A MailResolution
 * keeps its responsible user, control status and comment in a lazily created ResolutionMailData
 * object, which GetData and SetData turn to and from an XML string. The static MailField
 * definitions in MailResolutionFields read these values from a mail item through the TryGet
 * methods, or from the stored XML through the element and attribute names they declare.
 * CheckStatusTypeConverter and the GetString extension supply the display text for the control
 * status.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.References.RecordControlCards.Mail
{
	#region MailResolutionFields class
	/// <summary>
	/// Представляет поля почтового сообщения на резолюцию.
	/// </summary>
	public abstract class MailResolutionFields : MailTaskFields
	{
		/// <summary>
		/// Ответственный исполнитель при рассмотрении запроса на резолюцию.
		/// Может быть NULL, если в сообщении нe задан исполнитель.
		/// </summary>
		public static readonly MailField Responsible = new ResponsibleMailResolutionField("MailResolution.Fields.Responsible", Texts.MailFieldResponsible, ParameterType.NVarChar, false, TryGetResponsible)
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ResolutionMailData",
			XQuery_AttributeName = "ResponsibleGuid",
			XQuery_FieldType = "nvarchar(50)",
		};

		/// <summary>
		/// Статус контроля при рассмотрении запроса на резолюцию.
		/// </summary>
		public static readonly MailField CheckStatus = new MailCheckStatusField("MailResolution.Fields.CheckStatus", Texts.MailFieldCheckStatus, ParameterType.Int, true, TryGetCheckStatus, typeof(MailResolution.CheckStatusType))
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ResolutionMailData",
			XQuery_AttributeName = "CheckStatus",
			XQuery_FieldType = "nvarchar(50)",
		};

		/// <summary>
		/// Комментарий при рассмотрении запроса на резолюцию.
		/// </summary>
		public static readonly MailField UncheckComment = new MailTaskField("MailResolution.Fields.UncheckComment", Texts.MailFieldComment, ParameterType.NVarChar, false, TryGetUncheckComment)
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ResolutionMailData",
			XQuery_AttributeName = "Comment",
			XQuery_FieldType = "nvarchar(50)",
		};


		/// <summary>
		/// Each TryGet method returns true even when the item is not a MailResolution, in which
		/// case value is null. This one yields the responsible user's ToString text, or null when
		/// no user is set.
		/// </summary>
		private static bool TryGetResponsible(MailItem item, out object value)
		{
			MailResolution mailResolution = item as MailResolution;
			value = (mailResolution != null && mailResolution.Data.Responsible != null) ? mailResolution.Data.Responsible.ToString() : null;

			return true;
		}

		private static bool TryGetCheckStatus(MailItem item, out object value)
		{
			MailResolution mailResolution = item as MailResolution;

			// The enum is boxed as object so both branches of the conditional share one type.
			value = (mailResolution != null) ? (object)mailResolution.CheckStatus : null;
			return true;
		}

		private static bool TryGetUncheckComment(MailItem item, out object value)
		{
			MailResolution mailResolution = item as MailResolution;
			// An empty comment is reported as null, the same as a missing one.
			value = (mailResolution != null && String.IsNullOrEmpty(mailResolution.Comment) == false) ? mailResolution.Comment : null;

			return true;
		}
	}
	#endregion

	#region MRMailData class
	/// <summary>
	/// Holds the values that MailResolution serializes into its data string. Only the Guid is
	/// written; the User object is resolved from it on demand.
	/// </summary>
	[Serializable]
	public class ResolutionMailData
	{
		private User _responsible;
		private Guid _responsibleGuid;

		public ResolutionMailData()
		{
			this.Comment = string.Empty;
		}

		/// <summary>
		/// Статус контроля.
		/// </summary>
		[XmlAttribute]
		public Int32 CheckStatus { get; set; }

		/// <summary>
		/// Setting a different Guid drops the cached User, so the next read of Responsible looks
		/// the user up again. Setting the same Guid keeps the cache.
		/// </summary>
		[XmlAttribute]
		public Guid ResponsibleGuid
		{
			get
			{
				return _responsibleGuid;
			}
			set
			{
				if (_responsibleGuid == value)
				{
					return;
				}

				_responsible = null;
				_responsibleGuid = value;
			}
		}

		[XmlIgnore]
		public User Responsible
		{
			get
			{
				// A Guid of Guid.Empty means no responsible user, so the getter returns null
				// without a lookup.
				if (_responsible == null && ResponsibleGuid != Guid.Empty)
				{
					// The lookup throws InvalidOperationException when no user has this Guid,
					// rather than returning null.
					_responsible = ServerGateway.Connection.References.Users.Find(ResponsibleGuid) as User;

					if (_responsible == null)
					{
						throw new InvalidOperationException(String.Format("Can't find user by Guid: {{{0}}}", ResponsibleGuid));
					}
				}

				return _responsible;
			}
			set
			{
				// Assigning null always runs through, clearing both the cached user and the Guid.
				if (_responsible == value && value != null)
				{
					return;
				}

				_responsible = value;

				if (value != null)
				{
					_responsibleGuid = value.SystemFields.Guid;
				}
				else
				{
					_responsibleGuid = Guid.Empty;
				}
			}
		}

		/// <summary>
		/// The constructor sets Comment to an empty string, which equals this default, so
		/// XmlSerializer leaves the attribute out when there is no comment.
		/// </summary>
		[DefaultValue("")]
		[XmlAttribute]
		public string Comment { get; set; }

	}
	#endregion

	#region MailResolution class
	/// <summary>
	/// Почтовое сообщение на резолюцию.
	/// </summary>
	public class MailResolution : MailTask
	{
		private static Type _checkStatusEnumType = typeof(CheckStatusType);
		private ResolutionMailData _data;

		/// <summary>
		/// Возможные статусы при рассмотрении запроса на резолюцию.
		/// </summary>
		[TypeConverter(typeof(CheckStatusTypeConverter))]
		public enum CheckStatusType
		{
			WithoutControl,
			WithControl
		}

		[Obsolete]
		public MailResolution()
		{
		}

		public MailResolution(ServerConnection connection) : base(connection)
		{
		}

		public MailResolution(MailResolution item) : base(item)
		{
			// The copy shares the source's data object rather than cloning it, so changes made
			// through either message show in both.
			this._data = item._data;
		}

		public MailResolution(DOCsAccount account, object taskData) : base(account, taskData)
		{
		}

		protected override String GetData()
		{
			if (Data == null)
			{
				return string.Empty;
			}

			// Data is created on first access, so a new message serializes an empty
			// ResolutionMailData rather than nothing.
			return XmlSerializerManager.Serialize<ResolutionMailData>(Data, ServerGateway.Connection, true, true);
		}

		protected override void SetData(String data)
		{
			// A null or empty string leaves the current data in place.
			if (String.IsNullOrEmpty(data) == false)
			{
				Data = XmlSerializerManager.Deserialize<ResolutionMailData>(data, ServerGateway.Connection, true);
			}
		}

		public override Boolean CanReject
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Created on first read, so callers never see null unless null is assigned through the
		/// setter.
		/// </summary>
		protected internal ResolutionMailData Data
		{
			get
			{
				if (_data == null)
				{
					_data = new ResolutionMailData();
				}

				return _data;
			}
			set
			{
				_data = value;
			}
		}

		public User Responsible
		{
			get
			{
				return Data.Responsible;
			}
			set
			{
				Data.Responsible = value;
				// Each setter marks the message as modified after writing to Data.
				SetModified();
			}
		}

		public CheckStatusType CheckStatus
		{
			get
			{
				// Enum.ToObject does not check the stored number, so a value such as 5 comes back
				// as an unnamed CheckStatusType.
				return (CheckStatusType)Enum.ToObject(_checkStatusEnumType, Data.CheckStatus);
			}
			set
			{
				Data.CheckStatus = (int)value;
				SetModified();
			}
		}

		public String Comment
		{
			get
			{
				return Data.Comment;
			}
			set
			{
				Data.Comment = value;
				SetModified();
			}
		}
	}
	#endregion

	public static class Converter
	{
		public static string GetString(this SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution.CheckStatusType type)
		{
			// Values with no named member fall through the switch and return an empty string.
			string result = string.Empty;

			switch (type)
			{
				case SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution.CheckStatusType.WithoutControl:
					result = Texts.WithoutControl;
					break;

				case SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution.CheckStatusType.WithControl:
					result = Texts.UnderControl;
					break;
			}

			return result;
		}
	}

	///<summary>
	///Работа с возможными статусами по рассмотрению запроса на резолюцию
	/// --------
	/// Задача: Вернуть список строк для управляющих элементов отвеающих за статус контроля. 
	/// Задача: Вернуть возможные строковые значения выбираемые в соответствии с названиями CheckStatusType. 
	///</summary>
	public class CheckStatusTypeConverter : TypeConverter
	{
		private static readonly Type stringType = typeof(String);

		// возможные значения статуса по рассмотрению запроса на резолюцию
		private System.Collections.ArrayList values;

		public CheckStatusTypeConverter()
		{
			// The standard values are plain integers, not CheckStatusType members.
			values = new System.Collections.ArrayList(new int[] { 0, 1, 2 });
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(values);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == stringType)
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Only CheckStatusType values become localized text here; every other value and target
			// type goes to the base TypeConverter.
			if (destinationType == stringType && value is SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution.CheckStatusType)
			{
				return ((SelroLia.DOCs.Model.References.RecordControlCards.Mail.MailResolution.CheckStatusType)value).GetString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}

	}

}
