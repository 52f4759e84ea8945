/*
 * Keeps the tree of project-management types and works out which associated parameters link a
 * project element to its type. GetAssociatedParameters finds the inclusion-rules reference in the
 * connection's catalog, takes it from the element reference's storage or creates it, and uses the
 * first rule that matches the type and the element's ruleset. With no such rule it falls back to
 * GetDefaultAssociatedParameters, which maps the owner's default visible parameter to a path
 * ending at the linked type's or linked reference's default visible parameter. Well-known types
 * are exposed as properties looked up by fixed GUID keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Procedures;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Model.Tables;
using SelroLia.DOCs.References.InclusionRules;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class ProjectManagementTypes : SpecialClassTree<ProjectManagementType>
	{
		/// <summary>
		/// Both overloads give TaskTypeAttributes, one when a class object is being built and one
		/// for an existing type.
		/// </summary>
		protected override ClassObjectAttributes CreateAttributes(ClassObjectBuilder builder)
		{
			return new TaskTypeAttributes(builder);
		}

		protected override ClassObjectAttributes CreateAttributes(ProjectManagementType classObject)
		{
			return new TaskTypeAttributes(classObject);
		}

		/// <summary>
		/// Returns an empty sequence when either argument is null, when the inclusion-rules
		/// reference is not in the catalog, or when its activity status is anything other than
		/// Normal.
		/// </summary>
		public IEnumerable<AssociatedParameterInfo> GetAssociatedParameters(ProjectManagementType projectManagementType, ProjectElement pe)
		{
			if (projectManagementType == null || pe == null)
			{
				return Enumerable.Empty<AssociatedParameterInfo>();
			}

			ReferenceInfo inclusionRulesReferenceInfo = pe.Reference.Connection.ReferenceCatalog.Find(InclusionRulesReference.ReferenceId);
			if (
				inclusionRulesReferenceInfo == null
				|| inclusionRulesReferenceInfo.ActivityStatus != GroupActivityStatus.Normal
			)
			{
				return Enumerable.Empty<AssociatedParameterInfo>();
			}

			// The instance already in the element reference's storage is preferred, and a new one
			// is created only when none is found. If the result is not an InclusionRulesReference,
			// the as cast yields null and the null-conditional chain below falls through to the
			// defaults.
			InclusionRulesReference inclusionRulesReference = (
					pe.Reference
					.FindStorageInReference()
					?.Get(InclusionRulesReference.ReferenceId, true) ?? inclusionRulesReferenceInfo.CreateReference()
				)
				as InclusionRulesReference;

			// Only the first rule for this type and the element's ruleset id is used. Any further
			// matches are ignored.
			ProjectElementInclusionRuleObject peRule = inclusionRulesReference
				?.FindProjectElementRules(projectManagementType, pe.InclusionRulesetId)
				?.FirstOrDefault();
			if (peRule == null)
			{
				return GetDefaultAssociatedParameters(projectManagementType);
			}

			return peRule.GetAssociatedParameters();
		}

		/// <summary>
		/// The collection holds at most one entry. It stays empty when there is no linked default
		/// parameter or when that parameter's type cannot convert to the owner's default visible
		/// parameter type.
		/// </summary>
		public static AssociatedParametersCollection GetDefaultAssociatedParameters(ProjectManagementType projectManagementType)
		{
			var collection = new AssociatedParametersCollection();

			var defaultVisibleParameter = projectManagementType.Classes.Owner.DefaultVisibleParameter;
			var linkedDefaultParameter = GetLinkedDefaultParameter(projectManagementType);
			if (linkedDefaultParameter != null)
			{
				if (linkedDefaultParameter.Type.SupportsConversionTo(defaultVisibleParameter.Type))
				{
					collection.Add(
						new AssociatedParameterInfo
						{
							SourceObjectParameter = defaultVisibleParameter.Guid,
							LinkedObjectParameter = ParameterToPath(linkedDefaultParameter, projectManagementType),
						}
					);
				}
			}

			return collection;
		}

		/// <summary>
		/// The path starts at the slave group of the type's link group. For a hierarchy table,
		/// child objects are added before the parameter, so the path reaches the parameter through
		/// the child rows rather than the top level only.
		/// </summary>
		private static ReferencePath ParameterToPath(ParameterInfo parameter, ProjectManagementType type)
		{
			ReferencePath path = new ReferencePath(type.LinkGroup.SlaveGroup);
			if (type.LinkGroup.SlaveGroup.IsHierarchyTable)
			{
				path.AddChildObjects();
			}

			path.AddParameter(parameter);

			return path;
		}

		/// <summary>
		/// A linked type takes precedence; without one, the linked reference is used, and with
		/// neither there is no default parameter.
		/// </summary>
		private static ParameterInfo GetLinkedDefaultParameter(ProjectManagementType projectManagementType)
		{
			if (projectManagementType.LinkedType != null)
			{
				return projectManagementType.LinkedType.Classes.Owner.DefaultVisibleParameter;
			}
			else
			{
				return projectManagementType.LinkedReference?.Classes.Owner.DefaultVisibleParameter;
			}
		}

		/// <summary>
		/// Internal, so instances are built only inside this assembly over a given parameter group.
		/// </summary>
		internal ProjectManagementTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// Fixed class GUIDs used by the lookup properties below.
		/// </summary>
		public class Keys
		{
			public static readonly Guid ProjectFolder = new Guid("AE994D8A-7193-4EE3-8EF6-E443B23F7F54");
			public static readonly Guid ProjectElement = new Guid("7C968A5B-D1A4-468F-A8CC-D9DBF7ECC990");
			public static readonly Guid Project = new Guid("9906A1E9-DC3B-4B27-A083-B3DBA9EE8ED0");
			public static readonly Guid Task = new Guid("C0BEF497-CF64-44A7-9839-A704DC3FACB2");
			public static readonly Guid ControlPoint = new Guid("0A765629-2A9E-4680-995F-368B317A660D");
			public static readonly Guid ProductionSchedule = new Guid("8A420F2C-6F85-4AB1-9B17-06CA80CFFB7C");
			public static readonly Guid ProductionPlan = new Guid("F3112469-ACE2-405C-9E5B-AF226C892827");
			public static readonly Guid LaunchParty = new Guid("CE197102-4D3C-4930-B609-E9E425BA7599");
			public static readonly Guid ManufactureParty = new Guid("873F4414-CDF2-476C-A2B1-05A4B345F057");
			public static readonly Guid ManufacturePosition = new Guid("5203D978-0FC8-4FB4-960C-3A2178F5547D");
			public static readonly Guid LaunchPosition = new Guid("5B197868-69FB-4907-8B28-79E02700F739");
			public static readonly Guid Subassembly = new Guid("95D9323F-752B-432D-A5DD-BADB9D33D4FA");
		}

		/// <summary>
		/// Each property calls Find on every access and does not cache the result.
		/// </summary>
		public ProjectManagementType ProjectFolder => Find(Keys.ProjectFolder);
		public ProjectManagementType ProjectElement => Find(Keys.ProjectElement);
		public ProjectManagementType Project => Find(Keys.Project);
		public ProjectManagementType Task => Find(Keys.Task);
		public ProjectManagementType ControlPoint => Find(Keys.ControlPoint);

		/// <summary>
		/// The class GUID is not used, so every class object in this tree is a
		/// ProjectManagementType owned by this instance.
		/// </summary>
		protected override ProjectManagementType CreateClassObject(Guid classGuid)
		{
			return new ProjectManagementType(this);
		}
		public ProjectManagementType ProductionSchedule => Find(Keys.ProductionSchedule);
		public ProjectManagementType ProductionPlan => Find(Keys.ProductionPlan);
		public ProjectManagementType ManufactureParty => Find(Keys.ManufactureParty);
		public ProjectManagementType ManufacturePosition => Find(Keys.ManufacturePosition);
		public ProjectManagementType LaunchParty => Find(Keys.LaunchParty);
		public ProjectManagementType LaunchPosition => Find(Keys.LaunchPosition);
		public ProjectManagementType Subassembly => Find(Keys.Subassembly);
	}
}
