/*
 * Describes the kinds of state a procedure scheme can contain. StateTypes is a class tree whose
 * CreateClassObject turns every class into a StateType, and its named properties look up
 * well-known classes by the GUIDs in StateTypes.Keys. Each StateType reads its style, default
 * transition name and entry and exit limits from its attribute collection. It answers each kind
 * question by calling IsInherit with one of those keys. StateType.Comments turns those answers
 * into a localized description, and the obsolete StateClasses keeps an older copy of most of the
 * keys.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes;
using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Styles;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	#region StateClasses class

	/// <summary>
	/// Kept for older callers. Its 22 GUIDs are identical to the matching StateTypes.Keys values,
	/// but it has no CreatingObject, TrackingObject or WaitNotification entries, so new code should
	/// read StateTypes.Keys as the attribute says. Editing a GUID here without editing the matching
	/// key makes the two sets disagree.
	/// </summary>
	[Obsolete("Use StateTypes.Keys")]
	public static class StateClasses
	{
		// Состояние
		public static readonly Guid State = new Guid( "7c25bcc9-4546-4414-aca6-948327c00056" );
		// Начало
		public static readonly Guid Begin = new Guid( "46719fec-843a-4452-b306-23ee6114199a" );
		// Окончание
		public static readonly Guid End = new Guid( "3876358f-7058-4368-bdc7-2e2c0e1b00be" );
		// Работа
		public static readonly Guid Work = new Guid( "bd103ee7-8824-41f7-9a78-5d96f0cbf9ff" );
		// Ожидание от
		public static readonly Guid DelayOf = new Guid( "ff202245-4624-4aad-bb9f-c90b847b93f0" );
		// Ожидание до
		public static readonly Guid DelayTo = new Guid( "f89f9f7d-1c12-488d-b7fb-2c0d52b8323b" );
		// Обработка исключения
		public static readonly Guid Exception = new Guid( "b4a8025e-25fb-4927-a435-0b5d9a72cba3" );
		// Резерв
		public static readonly Guid Standby = new Guid( "9a57be37-206f-4e1f-9751-04b050441188" );
		// Доставка
		public static readonly Guid Delivery = new Guid( "ffbb8b63-81f1-451b-b89a-76a9d48c17c4" );
		// Согласование
		public static readonly Guid Agreement = new Guid( "f4208140-87d9-4adb-8e98-90cb50d8e774" );
		// Инициализация процесса
		public static readonly Guid ProcessInitiation = new Guid( "48e4864f-717e-4479-84d9-14e3923e0411" );
		// Разделитель
		public static readonly Guid Splitter = new Guid( "e5f7cc95-06d3-4156-9bfd-3ca282798d68" );
		// Объединитель
		public static readonly Guid Summator = new Guid( "74e0d49d-14d8-4955-b9b8-20c0a00354ba" );
		// Параметризация
		public static readonly Guid Parametrization = new Guid( "d17ab239-07d2-4d15-8b3d-14abe494c33a" );
		// Изменение стадии
		public static readonly Guid StageChanging = new Guid( "5241ce7d-5283-4b4e-bc68-e771f63d56b6" );
		// Макросы
		public static readonly Guid Macros = new Guid( "df03e798-6c7d-4a9d-9eb2-8c54d2aa1a9b" );
		// Подписание
		public static readonly Guid Sign = new Guid( "ecf6b2bf-a3dc-430e-b189-d6e242529c02" );
		// Ожидание действия
		public static readonly Guid WaitAction = new Guid( "91c27bb1-4d94-448f-baf4-be27c2c646bd" );
		// Ветвление
		public static readonly Guid ConditionBranching = new Guid( "92c8744c-d033-44cc-a1c4-bb771bf686a9" );
		// Сложное ветвление
		public static readonly Guid ComplexConditionBranching = new Guid( "d0214eec-2b89-4b0a-984f-dc1e54aa0728" );
		// Макросы на клиенте
		public static readonly Guid ClientSideMacros = new Guid( "35b04e2c-e25f-4f20-9057-d38bad6fc3f4" );
		// Изменение доступа
		public static readonly Guid ChangingAccess = new Guid( "849be7f6-7725-4101-84ea-94fedf5e6a3e" );
	}

	#endregion

	#region StateType class

	/// <summary>
	/// Wraps one class of the state tree. The type carries no kind field: every class in a
	/// StateTypes tree is created as a StateType, and its kind is worked out on each query from
	/// IsInherit against StateTypes.Keys. Style data comes from the attributes named in
	/// AttributeNames.
	/// </summary>
	public class StateType : ClassObject, ISupportStyle
	{
		/// <summary>
		/// Internal, so instances come from inside the assembly; StateTypes.CreateClassObject
		/// passes itself as the owner.
		/// </summary>
		internal StateType( StateTypes owner )
			: base( owner )
		{
		}

		/// <summary>
		/// Hides the base Classes property with the concrete StateTypes type by casting
		/// base.Classes, so callers reach the Keys-based finders and the Owner used by Style
		/// without casting.
		/// </summary>
		public new StateTypes Classes
		{
			get
			{
				return (StateTypes)base.Classes;
			}
		}

		/// <summary>
		/// True when a Style attribute is present. The attribute itself is discarded, and Style
		/// uses this check to avoid indexing a missing attribute.
		/// </summary>
		protected bool ExistStyle
		{
			get
			{
				ClassObjectAttribute attribute;
				return Attributes.TryGetAttribute( AttributeNames.Style, out attribute );
			}
		}

		public SchemeElementStyleObject Style
		{
			get
			{
				// Without a Style attribute an empty name is passed to the lookup. The direct
				// (string) cast throws InvalidCastException when the stored value is not a string,
				// where StyleAttribute uses as instead. The lookup runs again on every read,
				// through the connection of the tree's owner.
				return StylesReference.FindSchemeElementStyleObject( Classes.Owner.Connection, ExistStyle ? (string)this.Attributes[AttributeNames.Style].Value : string.Empty );
			}
		}

		public string StyleAttribute
		{
			get
			{
				string styleName = string.Empty;
				ClassObjectAttribute attribute;
				Attributes.TryGetAttribute( AttributeNames.Style, out attribute );
				// Tests the out value rather than the bool result, so string.Empty stays only when
				// no attribute object is handed back. A non-string value becomes null through the
				// as-cast, where Style would throw.
				if( attribute != null )
					styleName = attribute.Value as string;

				return styleName;
			}
		}

		public bool ExistDefaultTransitionName
		{
			get
			{
				ClassObjectAttribute attribute;
				return Attributes.TryGetAttribute( AttributeNames.DefaultTransitionName, out attribute );
			}
		}

		public string DefaultTransitionName
		{
			get
			{
				string defaultTransitionName = string.Empty;
				// string.Empty is the result whenever the attribute is absent, so a missing name
				// and an empty one look the same to callers. A present value must be a string or
				// the cast throws.
				if( ExistDefaultTransitionName )
					defaultTransitionName = (string)this.Attributes[AttributeNames.DefaultTransitionName].Value;

				return defaultTransitionName;
			}
		}

		public bool ExistMaxEntriesAttribute
		{
			get
			{
				ClassObjectAttribute attribute;
				return Attributes.TryGetAttribute( AttributeNames.MaxEntries, out attribute );
			}
		}

		public bool ExistMaxExitsAttribute
		{
			get
			{
				ClassObjectAttribute attribute;
				return Attributes.TryGetAttribute( AttributeNames.MaxExits, out attribute );
			}
		}

		public int MaxEntriesAttribute
		{
			get
			{
				// With no MaxEntries attribute the result is int.MaxValue, the largest possible
				// int, so any count compares as within it; an attribute holding 1 yields 1. The
				// stored value must be a boxed int, since unboxing a long or a string with (int)
				// throws InvalidCastException.
				int maxEntries = int.MaxValue;
				if( ExistMaxEntriesAttribute )
					maxEntries = (int)this.Attributes[AttributeNames.MaxEntries].Value;

				return maxEntries;
			}
		}

		public int MaxExitsAttribute
		{
			get
			{
				// Same scheme as MaxEntriesAttribute for the MaxExits attribute: int.MaxValue when
				// absent, otherwise the stored boxed int.
				int maxExits = int.MaxValue;
				if( ExistMaxExitsAttribute )
					maxExits = (int)this.Attributes[AttributeNames.MaxExits].Value;

				return maxExits;
			}
		}

		/// <summary>
		/// Each Is property below asks IsInherit about exactly one key of StateTypes.Keys. Adding a
		/// kind means adding a key, a property here and a branch in Comments.GetComments, and, if
		/// wanted, a finder in StateTypes.
		/// </summary>
		public bool IsBegin
		{
			get
			{
				return IsInherit( StateTypes.Keys.Begin );
			}
		}

		public bool IsEnd
		{
			get
			{
				return IsInherit( StateTypes.Keys.End );
			}
		}

		public bool IsWork
		{
			get
			{
				return IsInherit( StateTypes.Keys.Work );
			}
		}

		public bool IsDelayOf
		{
			get
			{
				return IsInherit( StateTypes.Keys.DelayOf );
			}
		}

		public bool IsDelayTo
		{
			get
			{
				return IsInherit( StateTypes.Keys.DelayTo );
			}
		}

		public bool IsException
		{
			get
			{
				return IsInherit( StateTypes.Keys.Exception );
			}
		}

		public bool IsStandby
		{
			get
			{
				return IsInherit( StateTypes.Keys.Standby );
			}
		}

		public bool IsDelivery
		{
			get
			{
				return IsInherit( StateTypes.Keys.Delivery );
			}
		}

		public bool IsAgreement
		{
			get
			{
				return IsInherit( StateTypes.Keys.Agreement );
			}
		}

		public bool IsProcessInitiation
		{
			get
			{
				return IsInherit( StateTypes.Keys.ProcessInitiation );
			}
		}

		public bool IsSplitter
		{
			get
			{
				return IsInherit( StateTypes.Keys.Splitter );
			}
		}

		public bool IsSummator
		{
			get
			{
				return IsInherit( StateTypes.Keys.Summator );
			}
		}

		public bool IsParametrization
		{
			get
			{
				return IsInherit( StateTypes.Keys.Parametrization );
			}
		}

		/// <summary>
		/// Has no StateClasses counterpart; CreatingObject is defined only in StateTypes.Keys.
		/// </summary>
		public bool IsCreatingObject
		{
			get
			{
				return IsInherit( StateTypes.Keys.CreatingObject );
			}
		}

		public bool IsStageChanging
		{
			get
			{
				return IsInherit( StateTypes.Keys.StageChanging );
			}
		}

		public bool IsMacros
		{
			get
			{
				return IsInherit( StateTypes.Keys.Macros );
			}
		}

		public bool IsSign
		{
			get
			{
				return IsInherit( StateTypes.Keys.Sign );
			}
		}

		public bool IsWaitAction
		{
			get
			{
				return IsInherit( StateTypes.Keys.WaitAction );
			}
		}

		public bool IsConditionBranching
		{
			get
			{
				return IsInherit( StateTypes.Keys.ConditionBranching );
			}
		}

		public bool IsComplexConditionBranching
		{
			get
			{
				return IsInherit( StateTypes.Keys.ComplexConditionBranching );
			}
		}

		public bool IsClientSideMacros
		{
			get
			{
				return IsInherit( StateTypes.Keys.ClientSideMacros );
			}
		}

		public bool IsChangingAccess
		{
			get
			{
				return IsInherit( StateTypes.Keys.ChangingAccess );
			}
		}

		/// <summary>
		/// TrackingObject and WaitNotification, like CreatingObject, exist only in StateTypes.Keys
		/// and not in StateClasses.
		/// </summary>
		public bool IsTrackingObject
		{
			get
			{
				return IsInherit( StateTypes.Keys.TrackingObject );
			}
		}

		public bool IsWaitNotification
		{
			get
			{
				return IsInherit( StateTypes.Keys.WaitNotification );
			}
		}

		/// <summary>
		/// Maps a state type to its localized description text in Strings.Texts.
		/// </summary>
		public static class Comments
		{
			public static string GetComments( StateType type )
			{
				// A null type yields string.Empty rather than throwing.
				if( type == null )
					return string.Empty;

				string comment = string.Empty;
				// The chain stops at the first true property, so if a type answered true to
				// several kinds, the earliest test wins. For example, IsBegin is tested before
				// IsWork, so a type true for both gets BeginObjectComment. The plain State key is
				// never tested; 24 kinds are.
				if( type.IsBegin )
					comment = Strings.Texts.BeginObjectComment;
				else if( type.IsEnd )
					comment = Strings.Texts.EndObjectComment;
				else if( type.IsWork )
					comment = Strings.Texts.WorkObjectComment;
				else if( type.IsDelayOf )
					comment = Strings.Texts.DelayOfObjectComment;
				else if( type.IsDelayTo )
					comment = Strings.Texts.DelayToObjectComment;
				else if( type.IsException )
					comment = Strings.Texts.ExceptionObjectComment;
				else if( type.IsStandby )
					comment = Strings.Texts.StandbyObjectComment;
				else if( type.IsDelivery )
					comment = Strings.Texts.DeliveryObjectComment;
				else if( type.IsAgreement )
					comment = Strings.Texts.AgreementObjectComment;
				else if( type.IsProcessInitiation )
					comment = Strings.Texts.ProcessInitiationObjectComment;
				else if( type.IsSplitter )
					comment = Strings.Texts.SplitterObjectComment;
				else if( type.IsSummator )
					comment = Strings.Texts.SummatorObjectComment;
				else if( type.IsParametrization )
					comment = Strings.Texts.ParametrizationObjectComment;
				else if( type.IsCreatingObject )
					comment = Strings.Texts.CreatingObjectComment;
				else if( type.IsStageChanging )
					comment = Strings.Texts.StageChangingObjectComment;
				else if( type.IsMacros )
					comment = Strings.Texts.MacrosObjectComment;
				else if( type.IsSign )
					comment = Strings.Texts.SignObjectComment;
				else if( type.IsWaitAction )
					comment = Strings.Texts.WaitActionObjectComment;
				else if( type.IsConditionBranching )
					comment = Strings.Texts.ConditionBranchingComment;
				else if( type.IsComplexConditionBranching )
					comment = Strings.Texts.ComplexConditionBranchingComment;
				else if( type.IsClientSideMacros )
					comment = Strings.Texts.ClientSideMacrosComment;
				else if( type.IsChangingAccess )
					comment = Strings.Texts.ChangingAccessObjectComment;
				else if( type.IsTrackingObject )
					comment = Strings.Texts.TrackingObjectComment;
				else if( type.IsWaitNotification )
					comment = Strings.Texts.WaitNotificationObjectComment;

				// Still string.Empty when no branch matched.
				return comment;
			}
		}

		/// <summary>
		/// Attribute keys read through Attributes.TryGetAttribute and the Attributes indexer above;
		/// renaming one changes which stored attribute is read.
		/// </summary>
		internal static class AttributeNames
		{
			public const string MaxEntries = "MaxEntries";
			public const string MaxExits = "MaxExits";
			public const string Style = "Style";
			public const string DefaultTransitionName = "DefaultTransitionName";
		}
	}

	#endregion

	#region StateTypes class

	/// <summary>
	/// Class tree of state kinds. Its properties look up the well-known classes with Find and the
	/// GUIDs in Keys. Every class the tree materializes becomes a StateType, whatever its GUID.
	/// </summary>
	public class StateTypes : SpecialClassTree<StateType>
	{
		internal StateTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// Each finder below is a plain Find by the key of the same name, and the lookup is
		/// repeated on every read.
		/// </summary>
		public StateType State
		{
			get
			{
				return Find( Keys.State );
			}
		}

		public StateType Begin
		{
			get
			{
				return Find( Keys.Begin );
			}
		}

		public StateType End
		{
			get
			{
				return Find( Keys.End );
			}
		}

		public StateType Work
		{
			get
			{
				return Find( Keys.Work );
			}
		}

		public StateType DelayOf
		{
			get
			{
				return Find( Keys.DelayOf );
			}
		}

		public StateType DelayTo
		{
			get
			{
				return Find( Keys.DelayTo );
			}
		}

		public StateType Exception
		{
			get
			{
				return Find( Keys.Exception );
			}
		}

		public StateType Standby
		{
			get
			{
				return Find( Keys.Standby );
			}
		}

		public StateType Delivery
		{
			get
			{
				return Find( Keys.Delivery );
			}
		}

		public StateType Agreement
		{
			get
			{
				return Find( Keys.Agreement );
			}
		}

		public StateType ProcessInitiation
		{
			get
			{
				return Find( Keys.ProcessInitiation );
			}
		}

		public StateType Splitter
		{
			get
			{
				return Find( Keys.Splitter );
			}
		}

		public StateType Summator
		{
			get
			{
				return Find( Keys.Summator );
			}
		}

		public StateType Parametrization
		{
			get
			{
				return Find( Keys.Parametrization );
			}
		}

		public StateType CreatingObject
		{
			get
			{
				return Find( Keys.CreatingObject );
			}
		}

		public StateType StageChanging
		{
			get
			{
				return Find( Keys.StageChanging );
			}
		}

		public StateType Macros
		{
			get
			{
				return Find( Keys.Macros );
			}
		}

		public StateType Sign
		{
			get
			{
				return Find( Keys.Sign );
			}
		}

		public StateType WaitAction
		{
			get
			{
				return Find( Keys.WaitAction );
			}
		}

		public StateType ConditionBranching
		{
			get
			{
				return Find( Keys.ConditionBranching );
			}
		}

		public StateType ComplexConditionBranching
		{
			get
			{
				return Find( Keys.ComplexConditionBranching );
			}
		}

		public StateType ClientSideMacros
		{
			get
			{
				return Find( Keys.ClientSideMacros );
			}
		}

		public StateType ChangingAccess
		{
			get
			{
				return Find( Keys.ChangingAccess );
			}
		}

		public StateType TrackingObject
		{
			get
			{
				return Find( Keys.TrackingObject );
			}
		}

		public StateType WaitNotification
		{
			get
			{
				return Find( Keys.WaitNotification );
			}
		}

		/// <summary>
		/// classGuid is not used: every class becomes a plain StateType. Its kind is read later
		/// through IsInherit rather than fixed here, so the Is properties tell kinds apart, not the
		/// runtime type.
		/// </summary>
		protected override StateType CreateClassObject( Guid classGuid )
		{
			return new StateType( this );
		}

		#region Class Keys

		/// <summary>
		/// The 25 class identifiers used by the finders above and by StateType's Is properties. 22
		/// of them repeat the values of the obsolete StateClasses; CreatingObject, TrackingObject
		/// and WaitNotification appear only here.
		/// </summary>
		public static class Keys
		{
			public static readonly Guid State = new Guid( "7c25bcc9-4546-4414-aca6-948327c00056" );
			public static readonly Guid Begin = new Guid( "46719fec-843a-4452-b306-23ee6114199a" );
			public static readonly Guid End = new Guid( "3876358f-7058-4368-bdc7-2e2c0e1b00be" );
			public static readonly Guid Work = new Guid( "bd103ee7-8824-41f7-9a78-5d96f0cbf9ff" );
			public static readonly Guid DelayOf = new Guid( "ff202245-4624-4aad-bb9f-c90b847b93f0" );
			public static readonly Guid DelayTo = new Guid( "f89f9f7d-1c12-488d-b7fb-2c0d52b8323b" );
			public static readonly Guid Exception = new Guid( "b4a8025e-25fb-4927-a435-0b5d9a72cba3" );
			public static readonly Guid Standby = new Guid( "9a57be37-206f-4e1f-9751-04b050441188" );
			public static readonly Guid Delivery = new Guid( "ffbb8b63-81f1-451b-b89a-76a9d48c17c4" );
			public static readonly Guid Agreement = new Guid( "f4208140-87d9-4adb-8e98-90cb50d8e774" );
			public static readonly Guid ProcessInitiation = new Guid( "48e4864f-717e-4479-84d9-14e3923e0411" );
			public static readonly Guid Splitter = new Guid( "e5f7cc95-06d3-4156-9bfd-3ca282798d68" );
			public static readonly Guid Summator = new Guid( "74e0d49d-14d8-4955-b9b8-20c0a00354ba" );
			public static readonly Guid Parametrization = new Guid( "d17ab239-07d2-4d15-8b3d-14abe494c33a" );
			public static readonly Guid CreatingObject = new Guid( "7debe013-e6b4-46ab-a3b6-e64b8684a705" );
			public static readonly Guid StageChanging = new Guid( "5241ce7d-5283-4b4e-bc68-e771f63d56b6" );
			public static readonly Guid Macros = new Guid( "df03e798-6c7d-4a9d-9eb2-8c54d2aa1a9b" );
			public static readonly Guid Sign = new Guid( "ecf6b2bf-a3dc-430e-b189-d6e242529c02" );
			public static readonly Guid WaitAction = new Guid( "91c27bb1-4d94-448f-baf4-be27c2c646bd" );
			public static readonly Guid ConditionBranching = new Guid( "92c8744c-d033-44cc-a1c4-bb771bf686a9" );
			public static readonly Guid ComplexConditionBranching = new Guid( "d0214eec-2b89-4b0a-984f-dc1e54aa0728" );
			public static readonly Guid ClientSideMacros = new Guid( "35b04e2c-e25f-4f20-9057-d38bad6fc3f4" );
			public static readonly Guid ChangingAccess = new Guid( "849be7f6-7725-4101-84ea-94fedf5e6a3e" );
			public static readonly Guid TrackingObject = new Guid( "fa272e78-d40b-48be-955e-b72e7647c925" );
			public static readonly Guid WaitNotification = new Guid( "7933b21f-aa27-4bc5-bef5-7044a35a3a41" );
		}

		#endregion
	}

	#endregion
}
