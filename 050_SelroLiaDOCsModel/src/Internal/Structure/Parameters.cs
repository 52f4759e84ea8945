/*
 * Defines the system parameters of a parameter group, each as a subclass that fixes a GUID
 * identity, a data type, a localized name and comment, and flags such as visibility and
 * editability. The credential and master server parameters turn stored text, ids and GUIDs into
 * reference objects through the group's connection, for serialization, parsing and building search
 * terms. The deleted and primary flags turn a true or false search value into a comparison against
 * 0. The Guid, logical object Guid and hierarchy link id parameters convert between their typed
 * values and strings.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Credentials;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	#region System Parameters
	#region Credential

	/// <summary>
	/// Credential parameter stored as text whose values stand for credential reference objects,
	/// found on the group's connection.
	/// </summary>
	internal class CredentialIdParameterInfo : SystemParameterInfo
	{
		public CredentialIdParameterInfo(ParameterGroup group) : base(group) { }

		/// <summary>
		/// Each call parses the same constant text, so every instance reports the same fixed
		/// identity for this parameter.
		/// </summary>
		public override Guid Guid => new Guid("5AA8A169-4554-4BB5-B8C1-259927797075");
		public override string Name => Texts.CredentialIdParameterName;
		public override string Comment => Texts.CredentialIdParameterComment;
		public override SystemParameterType SystemType => SystemParameterType.CredentialId;
		public override ParameterType Type => ParameterType.NVarChar;
		public override int Length => -1;

		/// <summary>
		/// A new list is built on every call, so a caller may change it without affecting others;
		/// only equality and set membership are offered.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators() => new List<ComparisonOperator>(4)
		{
			ComparisonOperator.Equal, ComparisonOperator.NotEqual, ComparisonOperator.IsOneOf, ComparisonOperator.IsNotOneOf
		};

		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			// A string is returned as given, without being resolved to a credential, so text that
			// is already serialized passes straight through.
			if (value is string valueString)
				return valueString;

			// Resolves ids, GUIDs or names to a credential object, with Find as the lookup; an
			// unresolved value serializes to null.
			var credentialReference = this.ConvertTermValueCore(value, true, Find);
			if (credentialReference == null)
				return null;

			// Any mode other than Name writes the GUID, so a later ParseValue call takes its GUID
			// branch; Name mode writes the credential's name.
			return mode != ObjectSerializationMode.Name ? credentialReference.Guid.ToString() : (string)credentialReference.Name;
		}

		public override object ParseValue(string value)
		{
			// Null or empty text means no credential rather than a failed lookup.
			if (string.IsNullOrEmpty(value))
				return null;

			var credentialReference = Group.Connection.References.Credentials;
			// Text that parses as a GUID is looked up by GUID; all other text, including digits
			// such as "42", is matched against the Name field.
			if (Guid.TryParse(value, out var guid))
				return credentialReference.Find(guid);

			var nameParameter = credentialReference.ParameterGroup.Parameters.Find(CredentialsReferenceObject.FieldKeys.Name);
			return credentialReference.FindOne(nameParameter, value);
		}

		/// <summary>
		/// Null needs no conversion; otherwise the conversion runs without throwing, its success
		/// flag is ignored, and the caller gets whatever value holds afterwards.
		/// </summary>
		internal override object ConvertTermValue(object value)
		{
			if (value == null)
				return null;

			this.TryConvertTermValue(ref value, false, Find);
			return value;
		}

		/// <summary>
		/// Reference paths are handled by the base class; any other value is resolved and sent to
		/// the server as the credential's Id, or null if nothing matches.
		/// </summary>
		internal override object GetServerTermValue(object value)
		{
			if (value is ReferencePath)
				return base.GetServerTermValue(value);

			return this.ConvertTermValueCore(value, Find)?.Id;
		}

		/// <summary>
		/// Answers false for every operator.
		/// </summary>
		public override bool SkipUsingServerTermValue(ComparisonOperator comparisonOperator)
		{
			return false;
		}

		/// <summary>
		/// Reference paths go to the base check; other values must first resolve through Find and
		/// are then checked as a CredentialsReferenceObject.
		/// </summary>
		internal override bool IsValidTermValue(object value, Model.Search.Term term, bool throwOnError)
		{
			if (value is ReferencePath)
				return base.IsValidTermValue(value, term, throwOnError);

			if (!this.TryConvertTermValue(ref value, throwOnError, Find))
				return false;

			return IsValidTermValue(value, term, typeof(CredentialsReferenceObject), true, throwOnError);
		}

		/// <summary>
		/// Lookup order: a boxed int is an Id, a Guid is a GUID, and anything else is turned into
		/// text and matched by name. Unlike ParseValue, a string holding GUID text is matched by
		/// name here.
		/// </summary>
		private CredentialsReferenceObject Find(object value)
		{
			var credentialReference = Group.Connection.References.Credentials;

			if (value is int intValue)
				return credentialReference.Find(intValue);

			if (value is Guid guidValue)
				return credentialReference.Find(guidValue);

			var nameParameter = credentialReference.ParameterGroup.Parameters.Find(CredentialsReferenceObject.FieldKeys.Name);
			return credentialReference.FindOne(nameParameter, value.ToString());
		}
	}

	#endregion

	/// <summary>
	/// Hidden boolean system parameter whose name and comment are both the same text.
	/// </summary>
	internal class DeletedInDesignContextParameterInfo : SystemParameterInfo
	{
		public DeletedInDesignContextParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid => new Guid("04310B68-2ED2-44CA-8328-61BF4D9A215D");
		public override ParameterType Type => ParameterType.Boolean;
		public override string Name => Texts.DeletedInDesignContextText;
		public override string Comment => Texts.DeletedInDesignContextText;
		public override SystemParameterType SystemType => SystemParameterType.DeletedInDesignContext;
		public override ParameterActivityStatus ActivityStatus => ParameterActivityStatus.Normal;
		public override bool IsVisible => false;
	}
	internal class DeletedParameterInfo : SystemParameterInfo
	{
		public DeletedParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("61409638-B61C-49BC-8DE2-756DC0B15893");
		public override ParameterType Type => ParameterType.Boolean;
		public override int Length => -1;
		public override string Name => Texts.DeletedObject;
		public override string Comment => Texts.DeletedObjectDescription;
		public override SystemParameterType SystemType => SystemParameterType.Deleted;

		#region MacroCode

		/// <summary>
		/// The value is either a literal bool or a Variable whose Value is a bool. True becomes
		/// "not equal to 0" and false becomes "equal to 0", so true matches any nonzero stored
		/// flag.
		/// </summary>
		internal override Data.Search.TermGroupItem GetTermGroupItem(Model.Search.Term term, MacroContext formulaContext)
		{
			var searchTerm = term.CreateSearchTerm();
			bool isDeleted = (bool)(term.Value is bool ? term.Value : (term.Value as Model.Configuration.Variables.Variable).Value);
			searchTerm.Operation = isDeleted ? Data.Search.OperationType.NotEqual : Data.Search.OperationType.Equal;
			searchTerm.Second = Data.Search.ValueOperand.Create(0);

			return searchTerm;
		}

		#endregion
	}
	/// <summary>
	/// Hidden integer system parameter for the design context id.
	/// </summary>
	internal class DesignContextIdParameterInfo : SystemParameterInfo
	{
		public DesignContextIdParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("54EA06FF-2A99-449B-A20D-7A4220A9B816");
		public override ParameterType Type => ParameterType.Int;
		public override string Name => Texts.DesignContextIdText;
		public override string Comment => Texts.DesignContextIdText;
		public override SystemParameterType SystemType => SystemParameterType.DesignContextId;
		public override ParameterActivityStatus ActivityStatus => ParameterActivityStatus.Normal;
		public override bool IsVisible => false;
	}
	internal class EditDateParameterInfo : SystemParameterInfo
	{
		public EditDateParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("622D2395-01ED-431C-AADC-E0AE90E0EBE6");
		public override ParameterType Type => ParameterType.DateTime;
		/// <summary>
		/// "g" is the .NET general short date and time format.
		/// </summary>
		public override string Format => "g";
		public override string Name => Texts.EditDateText;
		public override string Comment => Texts.LastObjectChangeDateTime;
		public override SystemParameterType SystemType => SystemParameterType.EditDate;
	}
	internal class EditorParameterInfo : UserSystemParameterInfo
	{
		public EditorParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("7E294C2C-3867-4857-BECE-52B5EBE65189");
		public override string Name => Texts.EditorNameText;
		public override string Comment => Texts.LastObjectEditor;
		public override SystemParameterType SystemType => SystemParameterType.Editor;
	}

	/// <summary>
	/// The one date parameter here that is nullable and can be changed from the UI.
	/// </summary>
	internal class EndDateParameterInfo : SystemParameterInfo
	{
		public EndDateParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("C1C33DBB-EAF7-422B-A004-E20890DCFD21");
		public override ParameterType Type => ParameterType.Date;
		public override string Name => Texts.EndDateParameterText;
		public override string Comment => Texts.EndDateParameterText;
		public override SystemParameterType SystemType => SystemParameterType.EndDate;

		public override bool Nullable => true;
		public override ParameterEditType EditType => ParameterEditType.ChangeFromUIAllowed;
		public override bool CanEdit => true;
		public override ParameterActivityStatus ActivityStatus => ParameterActivityStatus.Normal;
	}
	internal class GuidParameterInfo : SystemParameterInfo
	{
		public GuidParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("C8A03A3C-92B3-465E-AD2C-6FCD32554A7A");
		public override ParameterType Type => ParameterType.UniqueIdentifier;
		public override string Name => "Guid";
		public override string Comment => Texts.UniqueIdentifierParameterTypeText;
		public override SystemParameterType SystemType => SystemParameterType.Guid;
		public override bool IsSystemKey => true;

		/// <summary>
		/// A non-Guid value is turned into text and parsed, so an invalid string throws here, while
		/// ParseValue below returns null instead.
		/// </summary>
		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			if (value == null)
				return null;

			if (!(value is Guid))
				value = new Guid(value.ToString());

			return value.ToString();
		}

		public override object ParseValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			// Malformed text is caught and gives null, so callers cannot tell bad input from empty
			// input.
			try
			{
				return new Guid(value);
			}
			catch
			{
				return null;
			}
		}
	}
	internal class HierarchyLinkIdParameterInfo : SystemParameterInfo
	{
		public HierarchyLinkIdParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("ED50883A-1B0C-4D0B-B7A7-07ABB5CCA55C");
		public override ParameterType Type => ParameterType.Int;
		public override string Name => "ID";
		public override string Comment => Texts.HierarchyLinkIdParameter;
		public override SystemParameterType SystemType => SystemParameterType.HierarchyLinkId;
		public override bool IsSystemKey => true;

		/// <summary>
		/// Non-int values go through Convert.ToInt32, for example a long 5 or the string "7" both
		/// serialize as their digits.
		/// </summary>
		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			if (value == null)
				return null;

			if (!(value is int))
				value = Convert.ToInt32(value);

			return value.ToString();
		}

		public override object ParseValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			// Text that is not an integer, such as "abc", gives null; "42" gives a boxed int 42.
			if (!int.TryParse(value, out var result))
				return null;

			return result;
		}
	}
	internal class InstanceGroupGuidParameterInfo : SystemParameterInfo
	{
		public InstanceGroupGuidParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("078F91CB-571D-4D60-8707-8E44DA0E6DB5");
		public override ParameterType Type => ParameterType.UniqueIdentifier;
		public override string Name => Texts.InstanceGroupGuidParameterCaption;
		public override string Comment => Texts.InstanceGroupGuidParameterCaption;
		public override SystemParameterType SystemType => SystemParameterType.InstanceGroupGuid;
		/// <summary>
		/// Unlike the hidden instance mapping type below, the instance group GUID and sequence
		/// numbers are visible.
		/// </summary>
		public override bool IsVisible => true;
	}
	internal class InstanceMappingTypeParameterInfo : SystemParameterInfo
	{
		public InstanceMappingTypeParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("0A574780-2CE9-45FB-98B7-BC7742BA4FBD");
		public override ParameterType Type => ParameterType.Int;
		public override string Name => Texts.InstanceMappingTypeParameterCaption;
		public override string Comment => Texts.InstanceMappingTypeParameterComment;
		public override SystemParameterType SystemType => SystemParameterType.InstanceMappingType;
		public override bool IsVisible => false;
	}
	internal class InstanceSequenceNumbersParameterInfo : SystemParameterInfo
	{
		public InstanceSequenceNumbersParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("781006A6-076F-4197-AAE7-FDAB103818CE");
		public override ParameterType Type => ParameterType.NVarChar;
		public override string Name => Texts.InstanceSequenceNumbersParameterCaption;
		public override string Comment => Texts.InstanceSequenceNumbersParameterComment;
		public override SystemParameterType SystemType => SystemParameterType.InstanceSequenceNumbers;
		public override bool IsVisible => true;
	}
	internal class IsPrimaryParameterInfo : SystemParameterInfo
	{
		public IsPrimaryParameterInfo(ParameterGroup group) : base(group)
		{
		}

		public override Guid Guid => new Guid("84B12D02-2A65-41BA-89E1-0F8885B47938");
		public override ParameterType Type => ParameterType.Boolean;
		public override int Length => -1;
		public override string Name => Texts.PrimaryUsage;
		public override string Comment => Texts.PrimaryObjectUsage;
		public override SystemParameterType SystemType => SystemParameterType.IsPrimary;

		#region MacroCode

		internal override Data.Search.TermGroupItem GetTermGroupItem(Model.Search.Term term, MacroContext formulaContext)
		{
			var searchTerm = term.CreateSearchTerm();
			// Same numeric mapping as the deleted flag: true means "not 0". The value is either a
			// literal bool or a variable holding one.
			bool isPrimary = (bool)(term.Value is bool ? term.Value : (term.Value as Model.Configuration.Variables.Variable).Value);
			searchTerm.Operation = isPrimary ? Data.Search.OperationType.NotEqual : Data.Search.OperationType.Equal;
			searchTerm.Second = Data.Search.ValueOperand.Create(0);

			return searchTerm;
		}

		#endregion
	}

	/// <summary>
	/// Visible boolean parameter that can be changed from the UI.
	/// </summary>
	internal class IsStandaloneProductParameterInfo : SystemParameterInfo
	{
		public IsStandaloneProductParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("9055316A-7DB4-41D1-A49F-2446AA187E38");
		public override ParameterType Type => ParameterType.Boolean;
		public override string Name => Texts.IsStandaloneProductParameterCaption;
		public override string Comment => Texts.IsStandaloneProductParameterCaption;
		public override SystemParameterType SystemType => SystemParameterType.IsStandaloneProduct;
		public override bool IsVisible => true;
		public override bool CanEdit => true;
		public override ParameterEditType EditType => ParameterEditType.ChangeFromUIAllowed;
	}

	internal class LastRevisionNameParameterInfo : SystemParameterInfo
	{
		public LastRevisionNameParameterInfo(ParameterGroup group) : base(group) { }

		public override Guid Guid => new Guid("E3E8CB80-8878-4F27-B556-DEBF69B01A9E");
		public override ParameterType Type => ParameterType.NVarChar;
		public override int Length => -1;
		public override string Name => Texts.LastRevisionNameColumnCaption;
		/// <summary>
		/// The comment repeats the caption.
		/// </summary>
		public override string Comment => Name;
		public override SystemParameterType SystemType => SystemParameterType.LastRevisionName;
		public override bool Nullable => true;
	}

	[Obsolete]
	internal class LinkedToNomenclatureParameterInfo : SystemParameterInfo
	{
		public LinkedToNomenclatureParameterInfo(ParameterGroup group) : base(group)
		{
		}

		public override Guid Guid => new Guid("69213BA5-4245-42C2-B389-BD092D2EC780");
		public override ParameterType Type => ParameterType.Boolean;
		public override int Length => -1;
		public override string Name => Texts.LinkedToNomenclature;
		public override string Comment => Texts.LinkedToNomenclatureObject;
		public override SystemParameterType SystemType => SystemParameterType.LinkedToNomenclature;

		#region MacroCode

		/// <summary>
		/// Hands term building to the shared prepared-term path instead of the 0 comparison used by
		/// the deleted and primary flags.
		/// </summary>
		internal override Data.Search.TermGroupItem GetTermGroupItem(Model.Search.Term term, MacroContext formulaContext)
		{
			return Model.Structure.ParameterInfo.GetPreparedTermGroupItem(term, formulaContext);
		}

		#endregion
	}
	/// <summary>
	/// Same string handling as the Guid parameter: serializing bad text throws, parsing bad text
	/// gives null.
	/// </summary>
	internal class LogicalObjectGuidParameterInfo : SystemParameterInfo
	{
		public LogicalObjectGuidParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid => new Guid("49C7B3EC-FA35-4BB1-92A5-01D4D3A40D16");
		public override ParameterType Type => ParameterType.UniqueIdentifier;
		public override string Name => Texts.LogicalObjectGuidText;
		public override string Comment => Texts.LogicalObjectIdentifierText;
		public override SystemParameterType SystemType => SystemParameterType.LogicalObjectGuid;

		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			if (value == null)
				return null;

			if (!(value is Guid))
				value = new Guid(value.ToString());

			return value.ToString();
		}

		public override object ParseValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			try
			{
				return new Guid(value);
			}
			catch
			{
				return null;
			}
		}
	}
	/// <summary>
	/// Master data server parameter whose values resolve to reference objects in the connection's
	/// master data servers reference, with one server class marked as the current one.
	/// </summary>
	internal sealed class MasterServerParameterInfo : SystemParameterInfo
	{
		/// <summary>
		/// Class GUID matched against a server's Class, both to find the current server and to send
		/// it to the server as 0.
		/// </summary>
		private static readonly Guid _currentMasterDataServer = new Guid("c82f5bbe-6626-4dbf-b07a-c673b8d60a96");

		public MasterServerParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid => new Guid("2E4E6F27-3034-44D6-84DD-9FBA2103250D");
		public override string Name => Texts.MasterServerParameterName;
		public override string Comment => Texts.MasterServerParameterComment;
		public override SystemParameterType SystemType => SystemParameterType.MasterServer;
		public override ParameterType Type => ParameterType.NVarChar;
		public override int Length => -1;

		public override List<ComparisonOperator> GetComparisonOperators() => new List<ComparisonOperator>(4)
		{
			ComparisonOperator.Equal, ComparisonOperator.NotEqual, ComparisonOperator.IsOneOf, ComparisonOperator.IsNotOneOf
		};

		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			if (value is string valueString)
				return valueString;

			var reference = this.ConvertTermValueCore(value, true, Find);
			if (reference == null)
				return null;

			// Name mode uses the reference's ToString result, not a Name field as the credential
			// parameter does.
			return mode != ObjectSerializationMode.Name ? reference.Guid.ToString() : reference.ToString();
		}

		/// <summary>
		/// Unlike the credential parameter, empty or null text does not give null; it resolves to
		/// the current master data server.
		/// </summary>
		public override object ParseValue(string value)
		{
			if (!string.IsNullOrEmpty(value))
				return Find(value);

			return FindCurrent();
		}

		internal override object ConvertTermValue(object value)
		{
			if (value == null)
				return null;

			this.TryConvertTermValue(ref value, false, Find);
			return value;
		}

		/// <summary>
		/// A reference path whose base value is null becomes 0. Otherwise an unresolved value and a
		/// server of the current-server class both give 0, and any other server gives its Id; for
		/// example a remote server with Id 12 sends 12.
		/// </summary>
		internal override object GetServerTermValue(object value)
		{
			if (value is ReferencePath)
				return base.GetServerTermValue(value) ?? 0;

			var reference = this.ConvertTermValueCore(value, Find);

			return reference == null || reference.Class.Guid == _currentMasterDataServer ? 0 : reference.Id;
		}

		public override bool SkipUsingServerTermValue(ComparisonOperator comparisonOperator)
		{
			return false;
		}

		/// <summary>
		/// Reference paths use the base check; other values must resolve through Find and are then
		/// checked as a ReferenceObject.
		/// </summary>
		internal override bool IsValidTermValue(object value, Model.Search.Term term, bool throwOnError)
		{
			if (value is ReferencePath)
				return base.IsValidTermValue(value, term, throwOnError);

			if (!this.TryConvertTermValue(ref value, throwOnError, Find))
				return false;

			return IsValidTermValue(value, term, typeof(ReferenceObject), true, throwOnError);
		}

		/// <summary>
		/// Lookup order: null is the current server, a boxed int is an Id, a Guid or text that
		/// parses as one is a GUID, and any other value goes to Find with its text. Unlike the
		/// credential lookup, GUID text is matched by GUID here.
		/// </summary>
		private ReferenceObject Find(object value)
		{
			var masterServerReference = Group.Connection.References.MasterDataServers;

			if (value == null)
				return FindCurrent();

			if (value is int intValue)
				return masterServerReference.Find(intValue);

			if (value is Guid guidValue || (value is string stringValue && Guid.TryParse(stringValue, out guidValue)))
				return masterServerReference.Find(guidValue);

			return masterServerReference.Find(value.ToString());
		}

		/// <summary>
		/// Takes the first server whose Class equals the current-server class GUID; the using block
		/// disposes the filter once FindOne has returned.
		/// </summary>
		private ReferenceObject FindCurrent()
		{
			var masterServerReference = Group.Connection.References.MasterDataServers;
			var masterServerGroup = masterServerReference.ParameterGroup;

			using (var filter = new Filter(masterServerGroup))
			{
				filter.Terms.AddTerm(masterServerGroup[SystemParameterType.Class], ComparisonOperator.Equal, _currentMasterDataServer);
				return masterServerReference.FindOne(filter, null);
			}
		}
	}
	#endregion
}
