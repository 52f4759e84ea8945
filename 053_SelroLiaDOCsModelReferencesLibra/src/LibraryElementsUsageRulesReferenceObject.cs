/*
 * Models one usage rule that ties a library to a target reference, and adds a parameter to that
 * target's structure. Typed accessors read the name, description, library and target-reference
 * parameters, plus a master-data binding link, by fixed keys. Changing the target needs
 * structure-change rights on that reference, because the first save of a new rule makes OnSave add
 * a boolean parameter to the target reference. LibraryReferenceObject later finds that same
 * parameter through the identical name and field-name resource strings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Libraries.References;
using SelroLia.DOCs.Model.References.Libraries.References.Creators;
using SelroLia.DOCs.References.MasterDataBindings;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryElementsUsageRulesReferenceObject : SpecialReferenceObject<LibraryElementsUsageRulesReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("3922454b-0a03-47e9-9aa1-110ac9c35cbf");
			public static readonly Guid Description = new Guid("5c3045cc-3f4d-4430-a83b-18f186e46dfd");
			public static readonly Guid Library = new Guid("428ed38a-ca05-46c5-8a52-91705a33a967");
			public static readonly Guid TargetReference = new Guid("924096cb-3db9-47d2-b866-5f6eef79e727");
		}

		public class RelationKeys
		{
			public static readonly Guid UsageRule = new Guid("e9edf390-87c8-498a-ab09-4e42c7b738b7");
		}

		internal LibraryElementsUsageRulesReferenceObject(LibraryElementsUsageRulesReference reference)
			: base(reference)
		{ }

		new public LibraryElementsUsageRulesType Class
		{
			get { return (LibraryElementsUsageRulesType)base.Class; }
		}

		new public StringParameter Name
		{
			get { return (StringParameter)base[LibraryElementsUsageRulesReferenceObject.FieldKeys.Name]; }
		}

		new public StringParameter Description
		{
			get { return (StringParameter)base[LibraryElementsUsageRulesReferenceObject.FieldKeys.Description]; }
		}

		public GuidParameter Library
		{
			get { return (GuidParameter)base[LibraryElementsUsageRulesReferenceObject.FieldKeys.Library]; }
		}

		public GuidParameter TargetReference
		{
			get { return (GuidParameter)base[LibraryElementsUsageRulesReferenceObject.FieldKeys.TargetReference]; }
		}

		/// <summary>
		/// Reads as null when nothing is linked or when the linked object is not a
		/// MasterDataBindingReferenceObject.
		/// </summary>
		public MasterDataBindingReferenceObject UsageRuleLink
		{
			get { return GetObject(LibraryElementsUsageRulesReferenceObject.RelationKeys.UsageRule) as MasterDataBindingReferenceObject; }
			set {  SetLinkedObject(LibraryElementsUsageRulesReferenceObject.RelationKeys.UsageRule, value); }
		}

		/// <summary>
		/// A non-empty target reference is accepted only when the current user may change that
		/// reference's structure. Without that right this throws, with the reference name in the
		/// message, instead of returning false. Clearing the target to Guid.Empty, and any change
		/// to another parameter, go straight to the base check.
		/// </summary>
		public override bool CanChangeParameter(Parameter parameter, object newValue)
		{
			if (parameter.ParameterInfo.Guid == FieldKeys.TargetReference && (Guid)newValue != Guid.Empty)
            {
				var reference = Reference.Connection.ReferenceCatalog.Find((Guid)newValue);
                if(AccessRights.IsCommandAllowed(SelroLia.DOCs.Model.Access.AccessType.Reference.ChangeStructure, reference))
                    return base.CanChangeParameter(parameter, newValue);

				throw new InvalidOperationException(string.Format(Strings.Messages.NoRightsToChangeReferenceStructure, reference.Name));
            }   
			else
				return base.CanChangeParameter(parameter, newValue);
		}

		protected override void OnSave(bool isAdded)
		{
			// The base save runs first, so the parameter is created only after it returns. Later
			// saves of an existing rule leave the target reference untouched.
			base.OnSave(isAdded);
			if(isAdded)
				CreateUnderdeterminedParam();
		}

		public void CreateUnderdeterminedParam()
        {
			// When the catalog has no reference for the target id, the call returns without
			// creating anything.
			var referenceInfo = Reference.Connection.ReferenceCatalog.Find(TargetReference.GetGuid());
			if (referenceInfo is null)
				return;
			ParameterCreator.CreateParameter(
				new ParameterCreatorData(
					referenceInfo,
					Resources.Strings.UnderdeterminedParamName,
					Resources.Strings.UnderdeterminedParamTableName,
					Structure.ParameterType.GetType(typeof(bool)),
					false));
        }

		/// <summary>
		/// Follows the same steps as CreateUnderdeterminedParam, but awaits the creation with the
		/// caller's cancellation token.
		/// </summary>
		public async ValueTask CreateUnderdeterminedParamAsync(
			CancellationToken token)
		{
			var referenceInfo = Reference.Connection.ReferenceCatalog.Find(TargetReference.GetGuid());
			if (referenceInfo is null)
				return;
			await ParameterCreator.CreateParameterAsync(
				new ParameterCreatorData(
					referenceInfo,
					Resources.Strings.UnderdeterminedParamName,
					Resources.Strings.UnderdeterminedParamTableName,
					Structure.ParameterType.GetType(typeof(bool)),
					false),
				token).ConfigureAwait(false);
		}
	}
}
