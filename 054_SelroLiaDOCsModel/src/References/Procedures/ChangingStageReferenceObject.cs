/*
 * Represents one stage-change entry of a stage-changing object. It holds a target reference, an
 * optional link path and object type, and the stage to set. Parameter edits keep these consistent:
 * changing the reference clears or revalidates the object type and link path, and setting a link
 * path fills an empty reference Guid from the path's master group. IsMainParametersSet validates
 * the stage. As in ChangedParameterObject, a prototype key registered in OnBeginChanges is later
 * reported by GetPrototypeData.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class ChangingStageReferenceObject : SpecialReferenceObject<ChangingStagesReference>
	{
		#region - Modified -

		public override bool IsModified
		{
			// Also counts as modified when the master object, cast to StateObject, reports changes
			// for this entry through CheckIsModified.
			get { return base.IsModified || ((StateObject)MasterObject).CheckIsModified(this); }
		}

		#endregion

		#region - Prototype -

		/// <summary>
		/// Written by the copy manager through a ref argument; Guid.Empty means no prototype was
		/// recorded.
		/// </summary>
		private Guid _prototypeData = Guid.Empty;

		#endregion

		#region - Конструкторы -

		internal ChangingStageReferenceObject(ChangingStagesReference reference)
			: base(reference)
		{
		}

		#endregion

		#region - SpecialReferenceObject -

		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);

			ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this, ref _prototypeData);
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			Guid fieldKey = p.ParameterInfo.Guid;

			// An empty reference clears both ObjectType and LinkPath.
			if (fieldKey == FieldKeys.Reference)
			{
				if (p.IsEmpty)
				{
					ObjectType.Value = String.Empty;
					LinkPath.Value = String.Empty;
				}
				else
				{
					ReferencePath linkPath;

					// A set ObjectType is kept only if the new reference is found in the catalog
					// and its class tree contains that type name; otherwise it is cleared.
					if (!ObjectType.IsEmpty)
					{
						// Есть объект, нужно проверить тип
						ReferenceInfo reference = Reference.Connection.ReferenceCatalog.Find((Guid)p.Value);
						if (reference == null || reference.Classes.AllClasses.Find(ObjectType.Value) == null)
						{
							ObjectType.Value = String.Empty;
						}
					}

					// For example, after switching the reference from X to Y, a path whose master
					// group is X is dropped, while a path into Y is kept.
					if (!LinkPath.IsEmpty && (!ReferencePath.TryParse(LinkPath.Value, Reference.Connection, out linkPath) || linkPath.MasterGroup.Guid != (Guid)p.Value))
					{
						// Не удалось разобрать путь, или он относится к другому справочнику
						LinkPath.Value = String.Empty;
					}
				}
			}
			else if (fieldKey == FieldKeys.Link)
			{
				ReferencePath path;
				// Fills ReferenceGuid only while it is still empty, so a reference already chosen
				// is never overwritten by the path.
				if (ReferenceGuid.IsEmpty && ReferencePath.TryParse(p.GetString(), Reference.Connection, out path))
				{
					ReferenceGuid.Value = path.MasterGroup.Guid;
				}
			}
		}

		#endregion

		#region - Классы -

		public ChangingStageType Class
		{
			get { return (ChangingStageType)base.Class; }
		}

		#endregion

		#region - Параметры -

		public StringParameter LinkPath
		{
			get { return ParameterValues[FieldKeys.Link] as StringParameter; }
		}

		public GuidParameter ReferenceGuid
		{
			get { return ParameterValues[FieldKeys.Reference] as GuidParameter; }
		}

		public GuidParameter StageGuid
		{
			get { return ParameterValues[FieldKeys.Stage] as GuidParameter; }
		}

		public GuidParameter StageByLinkGuid
		{
			get { return ParameterValues[FieldKeys.StageByLink] as GuidParameter; }
		}

		public StringParameter ObjectType
		{
			get { return ParameterValues[FieldKeys.ObjectType] as StringParameter; }
		}

		public StringParameter ObjectTypeByLink
		{
			get { return ParameterValues[FieldKeys.ObjectTypeByLink] as StringParameter; }
		}

		public BooleanParameter IgnoreScheme
		{
			get { return ParameterValues[FieldKeys.IgnoreScheme] as BooleanParameter; }
		}

		public StringParameter Comment
		{
			get { return ParameterValues[FieldKeys.Comment] as StringParameter; }
		}

		#endregion
		
		#region - Notify -
		
		public class RelationKeys
		{
			public static readonly Guid StateChangingUser = new Guid("66bc7de0-69e2-43a7-9364-9200e779fa5c");
		}

		/// <summary>
		/// Guids that identify each parameter; the accessors above use them as ParameterValues
		/// keys.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("8a5bc825-a9af-4427-a534-02d386917ba5");
			public static readonly Guid Link = new Guid("95aa83dd-fe91-4541-8730-d16fe8661740");
			public static readonly Guid Reference = new Guid("f675802d-7032-48bb-a953-53b831f6f544");
			public static readonly Guid Stage = new Guid("924e42dd-b3bc-4d42-bb45-f1f8c09441d6");
			public static readonly Guid StageByLink = new Guid("39690808-02e1-408b-acc3-c76741bb2bdb");
			public static readonly Guid ObjectType = new Guid("c57956bc-487f-4da5-a5f9-9e89193ff2d0");
			public static readonly Guid ObjectTypeByLink = new Guid("1b48af5d-88da-49bb-8b3b-cf7302a56336");
			public static readonly Guid IgnoreScheme = new Guid("fc18c0f9-c5fd-4ae3-b3f3-8951096a7323");
			public static readonly Guid Comment = new Guid("05f77ace-4490-47a7-888e-a268903e6955");
		}

		#endregion

		#region - Проверка -

		/// <summary>
		/// Marks the Guid as visited and returns success on a repeat visit. With an empty
		/// StageGuid, the check fails unless the master object holds a value for the Stage field.
		/// With a set StageGuid, it fails with a system detail when Stage.Find cannot locate that
		/// stage through the connection.
		/// </summary>
		public CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
		{
			if (checkedItems.Contains(Guid))
			{
				return CheckRuleResult.Success;
			}
			checkedItems.Add(Guid);

			StageChangingObject stageChanging = (StageChangingObject)MasterObject;

			if (StageGuid == Guid.Empty)
			{
				if (stageChanging.GetParameterValue(this, FieldKeys.Stage) == null)
				{
					return CheckRuleResult.Get(
						new FailureRuleResultDetail(
							String.Format(Texts.StateFailureRuleDetailNameFormat, stageChanging, stageChanging.OwnerProcedure),
							String.Format(
								Texts.InvalidListObjectNoParameterException,
								stageChanging.ChangedStagesLink.LinkGroup.Name,
								this,
								StageGuid.ParameterInfo.Name
							),
							DetailTypes.Parameter
						)
					);
				}
			}
			else
			{
				if (Stage.Find(Reference.Connection, StageGuid) == null)
				{
					return CheckRuleResult.Get(
						new SystemFailureRuleDetail(
							String.Format(
								Texts.InvalidListObjectParameterException,
								stageChanging.ChangedStagesLink.LinkGroup.Name,
								this,
								StageGuid.ParameterInfo.Name
							)
						)
					);
				}
			}

			return CheckRuleResult.Success;
		}
		
		#endregion

		#region - Prototype -

		/// <summary>
		/// Maps the prototype key to this entry's Guid when one was recorded; Dictionary.Add throws
		/// on a duplicate key. With deletePrototypeData set, the key is cleared, so a later call
		/// adds nothing.
		/// </summary>
		internal void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
		{
			if (_prototypeData != Guid.Empty)
			{
				map.Add(_prototypeData, Guid);
			}

			if (deletePrototypeData)
			{
				_prototypeData = Guid.Empty;
			}
		}

		#endregion
	}
}
