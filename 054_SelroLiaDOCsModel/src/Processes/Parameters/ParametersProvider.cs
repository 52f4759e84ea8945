/*
 * Decides which fields and links of process-element classes can be exposed as process parameters,
 * and builds a ProcessParameterInfo descriptor for each one found. Callers pass one or more
 * ReferenceObject instances. Their classes are scanned against the GUID set in _parameters, and
 * each match becomes a descriptor whose name, type and settability come from the override tables
 * at the end of the class. A matching link may also bring a cloned pseudo-parameter from a
 * template set. Separate lookups return the value converter and the allowed value kinds for a
 * GUID. All state is static readonly tables, filled at type initialization and only read by this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Parameters.ParameterService;
using SelroLia.DOCs.Model.Processes.Parameters.Converters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
	/// <summary>
	/// The public lookups filter with the full _parameters set, while GetParameter narrows the
	/// filter to the single GUID it is given.
	/// </summary>
	public static class ParametersProvider
	{
		/// <summary>
		/// True only for GUIDs in _parameters. A GUID that appears only in _parameterTypes,
		/// _pseudoParameters or _supportedTypes still gives false.
		/// </summary>
		public static bool Contains(Guid parameterGuid)
		{
			return _parameters.Contains(parameterGuid);
		}

		/// <summary>
		/// Falls back to the class member's own name when no override exists. Only
		/// WaitActionObject.Relations.UsersAccess has an override.
		/// </summary>
		private static string GetParameterName(Guid parameterGuid, string defaultName)
		{
			string parameterName;
			if (!_parameterNames.TryGetValue(parameterGuid, out parameterName))
			{
				return defaultName;
			}
			return parameterName;
		}

		/// <summary>
		/// Appends to parameterInfos instead of returning a new list, so several classes can fill
		/// one list and the link duplicate checks see entries added for earlier classes. Matches
		/// are taken in four passes: scalar parameters, one-to-one links, one-to-many links, then
		/// any-reference links. parameterGuids is searched once per member in each pass.
		/// Enumerable.Contains uses the set lookup when given a HashSet, but a plain array makes
		/// each check linear.
		/// </summary>
		private static void GetParameters(List<ProcessParameterInfo> parameterInfos, ClassObject classObject, IEnumerable<Guid> parameterGuids)
		{
			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			// Scalar fields get no duplicate check, unlike the link passes below.
			foreach (ParameterInfo parameter in classObject.OneToOneParameters.Where(p => parameterGuids.Contains(p.Guid)))
			{
				// The type comes from _parameterTypes when the GUID is listed there, otherwise
				// from the member's LanguageType. For example, WorkObject.Fields.Duration becomes
				// DateTimeParameterOffset whatever its stored type is.
				ProcessParameterInfo info = new ProcessParameterInfo(parameter.Guid, GetParameterName(parameter.Guid, parameter.Name), classObject.Name, false, _parameterTypes.TryGetValue(parameter.Guid, out var type) ? type : parameter.Type.LanguageType, false);
				parameterInfos.Add(info);
			}

			foreach (ParameterGroup parameterGroup in classObject.OneToOneLinks.Where(p => parameterGuids.Contains(p.Guid)))
			{
				// Skips a GUID already in the list, whether an earlier pass added it or, on the
				// multi-object path, an earlier class did. When two classes share a link, the
				// first class scanned supplies its GroupName.
				if (!parameterInfos.Any(p => p.Guid == parameterGroup.Guid))
				{
					parameterInfos.Add(new ProcessParameterInfo(parameterGroup.Guid, GetParameterName(parameterGroup.Guid, parameterGroup.Name), classObject.Name, false, typeof(ReferenceObject), false));

					// A link with a template in _pseudoParameters gets a second descriptor with
					// the same Guid, added right after the link's own descriptor.
					ProcessParameterInfo pseudoParameterInfo = _pseudoParameters.FirstOrDefault(p => p.Guid == parameterGroup.Guid);
					if (pseudoParameterInfo != null)
					{
						// Cloning leaves the shared template untouched. Setting GroupName and Type
						// on the template itself would carry one class's name into every later
						// call. The clone is typed ReferenceObject[] even when the link itself is
						// one-to-one.
						pseudoParameterInfo = pseudoParameterInfo.Clone();
						pseudoParameterInfo.GroupName = classObject.Name;
						pseudoParameterInfo.Type = typeof(ReferenceObject[]);
						parameterInfos.Add(pseudoParameterInfo);
					}
				}
			}
			// Works like the one-to-one pass, except that the link descriptor is typed
			// ReferenceObject[].
			foreach (ParameterGroup parameterGroup in classObject.OneToManyLinks.Where(p => parameterGuids.Contains(p.Guid)))
			{
				if (!parameterInfos.Any(p => p.Guid == parameterGroup.Guid))
				{
					parameterInfos.Add(new ProcessParameterInfo(parameterGroup.Guid, GetParameterName(parameterGroup.Guid, parameterGroup.Name), classObject.Name, false, typeof(ReferenceObject[]), false));

					ProcessParameterInfo pseudoParameterInfo = _pseudoParameters.FirstOrDefault(p => p.Guid == parameterGroup.Guid);
					if (pseudoParameterInfo != null)
					{
						pseudoParameterInfo = pseudoParameterInfo.Clone();
						pseudoParameterInfo.GroupName = classObject.Name;
						pseudoParameterInfo.Type = typeof(ReferenceObject[]);
						parameterInfos.Add(pseudoParameterInfo);
					}
				}
			}
			// Typed ReferenceObject[] and skipped by GUID in the same way as the two link passes
			// above.
			foreach (ParameterGroup parameterGroup in classObject.AnyReferenceLinks.Where(p => parameterGuids.Contains(p.Guid)))
			{
				if (!parameterInfos.Any(p => p.Guid == parameterGroup.Guid))
				{
					parameterInfos.Add(new ProcessParameterInfo(parameterGroup.Guid, parameterGroup.Name, classObject.Name, false, typeof(ReferenceObject[]), false));

					ProcessParameterInfo pseudoParameterInfo = _pseudoParameters.FirstOrDefault(p => p.Guid == parameterGroup.Guid);
					if (pseudoParameterInfo != null)
					{
						pseudoParameterInfo = pseudoParameterInfo.Clone();
						pseudoParameterInfo.GroupName = classObject.Name;
						pseudoParameterInfo.Type = typeof(ReferenceObject[]);
						parameterInfos.Add(pseudoParameterInfo);
					}
				}
			}

			// Runs over the whole list, including entries added for earlier classes, so every
			// entry is set again from _parametersAllowSetValues. A pseudo-parameter gets the same
			// value as its link, because they share a GUID.
			foreach (ProcessParameterInfo parameterInfo in parameterInfos)
			{
				parameterInfo.AllowSetValue = _parametersAllowSetValues.Contains(parameterInfo.Guid);
			}
		}

		/// <summary>
		/// Checks the same four member collections, in the same order as GetParameters, but returns
		/// at the first match without building any descriptor.
		/// </summary>
		private static bool HasParameters(ClassObject classObject, IEnumerable<Guid> parameterGuids)
		{
			if (classObject == null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			if (classObject.OneToOneParameters.Any(p => parameterGuids.Contains(p.Guid)))
			{
				return true;
			}
			if (classObject.OneToOneLinks.Any(p => parameterGuids.Contains(p.Guid)))
			{
				return true;
			}
			if (classObject.OneToManyLinks.Any(p => parameterGuids.Contains(p.Guid)))
			{
				return true;
			}
			if (classObject.AnyReferenceLinks.Any(p => parameterGuids.Contains(p.Guid)))
			{
				return true;
			}

			return false;	
		}

		public static List<ProcessParameterInfo> GetParameters(ReferenceObject ro)
		{
			return GetParameters(ro, _parameters);
		}

		public static List<ProcessParameterInfo> GetParameters(System.Collections.Generic.IReadOnlyCollection<ReferenceObject> objects)
		{
			return GetParameters(objects, _parameters);
		}

		/// <summary>
		/// findObjects receives a predicate and its own bool result is returned unchanged; this
		/// method never enumerates objects itself.
		/// </summary>
		public static bool HasParameters(Func<Predicate<ReferenceObject>, bool> findObjects)
		{
			return HasParameters(findObjects, _parameters);
		}

		/// <summary>
		/// Unlike the public GetParameters overloads, the GUID is not checked against _parameters,
		/// so any field or link of the object's class can be described. The result is a list
		/// because a link may return together with its pseudo-parameter. For a WorkObject's
		/// Executors link it holds two entries sharing that GUID, and it is empty when the class
		/// has no such member.
		/// </summary>
		public static List<ProcessParameterInfo> GetParameter(ReferenceObject referenceObject, Guid parameterGuid)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			return GetParameters(referenceObject, new[] { parameterGuid });
		}

		/// <summary>
		/// Only ro.Class is used; the object's own values play no part in the result.
		/// </summary>
		private static List<ProcessParameterInfo> GetParameters(ReferenceObject ro, IEnumerable<Guid> parameters)
		{
			if (ro == null)
			{
				throw new ArgumentNullException(nameof(ro));
			}

			List<ProcessParameterInfo> parameterInfos = new List<ProcessParameterInfo>();
			GetParameters(parameterInfos, ro.Class, parameters);
			return parameterInfos;
		}

		private static List<ProcessParameterInfo> GetParameters(IReadOnlyCollection<ReferenceObject> objects, IEnumerable<Guid> parameters)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			// The capacity is only a starting size. The final count depends on the classes and
			// their members, not on how many objects are passed.
			List<ProcessParameterInfo> parameterInfos = new List<ProcessParameterInfo>(objects.Count);
			// Distinct merges objects of the same class, so each class is scanned once however
			// many of its objects are passed. An empty collection gives an empty list.
			foreach (ClassObject classObject in objects.Select(o => o.Class).Distinct())
			{
				GetParameters(parameterInfos, classObject, parameters);
			}
			return parameterInfos;
		}

		/// <summary>
		/// Stops as soon as findObjects reports a match, so later classes may never be scanned.
		/// </summary>
		private static bool HasParameters(Func<Predicate<ReferenceObject>, bool> findObjects, IEnumerable<Guid> parameters)
		{
			if (findObjects == null)
			{
				throw new ArgumentNullException(nameof(findObjects));
			}

			HashSet<ClassObject> classes = new HashSet<ClassObject>();
			// HashSet.Add returns false for a class already seen, and the && short-circuit then
			// skips the scan, so each class is checked at most once per call. With three objects
			// of a class that has no parameters, the first object triggers the scan and the other
			// two return false at once. The set exists only for this call.
			return findObjects(ro => classes.Add(ro.Class) && HasParameters(ro.Class, parameters));
		}

		/// <summary>
		/// Null means no conversion is registered for the GUID, and callers must handle that case.
		/// A null parameterInfo throws NullReferenceException when its Guid is read.
		/// </summary>
		internal static ParameterTypeConverter GetConverter(ProcessParameterInfo parameterInfo)
		{
			if (!_parameterConverters.TryGetValue(parameterInfo.Guid, out var converter))
			{
				return null;
			}
			return converter;
		}

		/// <summary>
		/// A GUID missing from _supportedTypes, or mapped to null, gets _defaultSupportedTypes.
		/// Both paths return the stored array itself, so a caller that writes into it changes the
		/// result of every later call.
		/// </summary>
		public static Type[] GetSupportedTypes(Guid parameterGuid)
		{
			if (!_supportedTypes.TryGetValue(parameterGuid, out var types) || types == null)
			{
				return _defaultSupportedTypes;
			}
			return types;
		}

		/// <summary>
		/// Static field initializers run in declaration order, so these four must stay above
		/// _parameterTypes, which reads them. If moved below it, they would still be null when the
		/// dictionary is built, and the map would hold null types.
		/// </summary>
		private static readonly Type _dateTimeParameterOffsetType = typeof(DateTimeParameterOffset);
		private static readonly Type _referenceInfoType = typeof(ReferenceInfo);
		private static readonly Type _classObjectType = typeof(ClassObject);
		private static readonly Type _linkPathType = typeof(LinkPath);

		/// <summary>
		/// Display-name overrides keyed by GUID and applied by GetParameterName.
		/// </summary>
		private static readonly Dictionary<Guid, string> _parameterNames = new Dictionary<Guid, string>()
		{
			{ WaitActionObject.Relations.UsersAccess, SelroLia.DOCs.Resources.Strings.Texts.UsersText }
		};

		/// <summary>
		/// GUIDs whose descriptors get AllowSetValue true. Every other descriptor is set to false.
		/// </summary>
		private static readonly HashSet<Guid> _parametersAllowSetValues = new HashSet<Guid>()
		{
			ProcedureReferenceObject.RelationKeys.Administrators,
			AgreementObject.Relations.Executors,
			ClientSideMacrosObject.Relations.Executors,
			StateMailObject.Relations.Adressees,
			ExceptionObject.Relations.Executors,
			WorkObject.Relations.Executors,
			WorkObject.Relations.Administrators,
			WaitActionObject.Relations.UsersAccess,
			ProcessInitiationObject.Relations.Executors
		};

		/// <summary>
		/// Templates for the extra descriptors added next to a matching link. GroupName is empty
		/// and Type is null here, and both are filled in on the clone. They are found by Guid with
		/// a linear FirstOrDefault, so the set's own equality rules play no part in the lookup.
		/// </summary>
		private static readonly HashSet<ProcessParameterInfo> _pseudoParameters = new HashSet<ProcessParameterInfo>
		{
			new ProcessParameterInfo(ProcedureReferenceObject.RelationKeys.Administrators, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfAdministratorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(AgreementObject.Relations.Documents, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfNormativeDocumentsTexts, string.Empty, true, null, false),
			new ProcessParameterInfo(AgreementObject.Relations.Executors, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfExecutorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(ClientSideMacrosObject.Relations.Documents, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfNormativeDocumentsTexts, string.Empty, true, null, false),
			new ProcessParameterInfo(ClientSideMacrosObject.Relations.Executors, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfExecutorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(StateMailObject.Relations.Adressees, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfRecipientsText, string.Empty, true, null, false),
			new ProcessParameterInfo(ExceptionObject.Relations.Executors, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfExecutorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(WorkObject.Relations.Documents, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfNormativeDocumentsTexts, string.Empty, true, null, false),
			new ProcessParameterInfo(WorkObject.Relations.Executors, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfExecutorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(WorkObject.Relations.Administrators, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfAdministratorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(WaitActionObject.Relations.UsersAccess, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfUsersText, string.Empty, true, null, false),
			new ProcessParameterInfo(WaitNotificationObject.Relations.UsersAccess, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfUsersText, string.Empty, true, null, false),
			new ProcessParameterInfo(ProcessInitiationObject.Relations.Executors, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.OneOfExecutorsText, string.Empty, true, null, false),
			new ProcessParameterInfo(AccessObject.Relations.Subject, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.Executors, string.Empty, true, null, true)
		};

		/// <summary>
		/// Type overrides used only in the scalar-field pass. Link descriptors always get
		/// ReferenceObject or ReferenceObject[], whatever entries appear here. A duplicate key
		/// would make this initializer throw during type initialization, leaving the whole class
		/// unusable.
		/// </summary>
		private static readonly Dictionary<Guid, Type> _parameterTypes = new Dictionary<Guid, Type>()
		{
			{ ProcedureReferenceObject.FieldKeys.Duration, _dateTimeParameterOffsetType },
			{ AgreementObject.Fields.Duration, _dateTimeParameterOffsetType },
			{ AgreementObject.Fields.GlobalDuration, _dateTimeParameterOffsetType },
			{ WorkObject.Fields.Duration, _dateTimeParameterOffsetType },
			{ WorkObject.Fields.GlobalDuration, _dateTimeParameterOffsetType },
			{ DelayOfObject.Fields.Duration, _dateTimeParameterOffsetType },
			{ StandbyObject.Fields.MaxStandbyTime, _dateTimeParameterOffsetType },
			{ SummatorObject.Fields.Duration, _dateTimeParameterOffsetType },
			{ WaitActionObject.Fields.Duration, _dateTimeParameterOffsetType },
			{ ChangingAccessListObject.Fields.ReferenceGuid, _referenceInfoType },
			{ ChangedParameterObject.Fields.Reference, _referenceInfoType },
			{ CreatingObject.Fields.ReferenceGuid, _referenceInfoType },
			{ SignReferenceObject.Fields.Reference, _referenceInfoType },
			{ ChangingStageReferenceObject.FieldKeys.Reference, _referenceInfoType },
			{ ChangingAccessListObject.Fields.ObjectType, _classObjectType },
			{ ChangedParameterObject.Fields.ObjectType, _classObjectType },
			{ CreatingObject.Fields.ClassGuid, _classObjectType },
			{ SignReferenceObject.Fields.ObjectType, _classObjectType },
			{ ChangingStageReferenceObject.FieldKeys.ObjectType, _classObjectType },
			{ CreatingObject.Fields.PrototypeGuid, typeof(ReferenceObject) },
			{ CreatingObject.Fields.ParentGuid, typeof(ReferenceObject) },
			{ ChangingStageReferenceObject.FieldKeys.Stage, typeof(Stage) },
			{ SignReferenceObject.Fields.SignType, typeof(SignatureType) },
			{ AccessObject.Fields.Access, typeof(AccessGroup) },
			{ ChangedParameterObject.Fields.Parameter, typeof(ParameterPath) },
			{ CreatingParameterObject.Fields.Parameter, typeof(ParameterPath) },
			{ ChangingAccessListObject.Fields.LinkPath, _linkPathType },
			{ SignReferenceObject.Fields.Link, _linkPathType },
			{ ChangingStageReferenceObject.FieldKeys.Link, _linkPathType },
			{ ChangedParameterObject.Fields.Value, typeof(DynamicType) },
			{ CreatingParameterObject.Fields.Value, typeof(DynamicType) },
		};

		/// <summary>
		/// The main filter for Contains and the public lookups. A GUID missing here is ignored by
		/// them even when it has entries in the other tables. Duplicate entries in this initializer
		/// are dropped without error.
		/// </summary>
		private static readonly HashSet<Guid> _parameters = new HashSet<Guid>()
		{
			ProcedureReferenceObject.RelationKeys.Administrators,
			ProcedureReferenceObject.FieldKeys.Duration,
			StateObject.Fields.Name,
			AgreementObject.Fields.Text,
			AgreementObject.Fields.TextMethod,
			AgreementObject.Fields.ThemeMethod,
			AgreementObject.Relations.Documents,
			AgreementObject.Relations.Executors,
			AgreementObject.Relations.Macro,
			AgreementObject.Fields.Duration,
			AgreementObject.Fields.GlobalDuration,
			ChangingAccessListObject.Fields.UseExistAccess,
			ChangingAccessListObject.Fields.LinkPath,
			ChangingAccessListObject.Fields.ObjectType,
			ChangingAccessListObject.Fields.ReferenceGuid,
			AccessObject.Fields.Access,
			AccessObject.Fields.AsGroup,
			AccessObject.Relations.Subject,
			ClientSideMacrosObject.Fields.Method,
			ClientSideMacrosObject.Fields.Text,
			ClientSideMacrosObject.Fields.TextMethod,
			ClientSideMacrosObject.Fields.ThemeMethod,
			ClientSideMacrosObject.Relations.Documents,
			ClientSideMacrosObject.Relations.Executors,
			ClientSideMacrosObject.Relations.Macros,
			ClientSideMacrosObject.Relations.MacroForParameters,
			ComplexConditionBranchingObject.Fields.DefaultBranch,
			ComplexConditionBranchingObject.Fields.EntryPoint,
			ComplexConditionBranchingObject.Relations.Macro,
			DelayOfObject.Fields.Duration,
			DelayToObject.Fields.DateAndTime,
			StateMailObject.Fields.Subject,
			StateMailObject.Fields.Text,
			StateMailObject.Fields.TextMethod,
			StateMailObject.Fields.ThemeMethod,
			StateMailObject.Relations.Adressees,
			StateMailObject.Relations.Macro,
			ExceptionObject.Relations.Executors,
			MacrosObject.Fields.Method,
			MacrosObject.Relations.Macros,
			CreatingObject.Fields.ReferenceGuid,
			CreatingObject.Fields.ClassGuid,
			CreatingObject.Fields.PrototypeGuid,
			CreatingObject.Fields.ParentGuid,
			ChangedParameterObject.Fields.ObjectType,
			ChangedParameterObject.Fields.Parameter,
			CreatingParameterObject.Fields.Parameter,
			ChangedParameterObject.Fields.Value,
			CreatingParameterObject.Fields.Value,
			SignObject.Fields.SaveExistSigns,
			SignReferenceObject.Fields.Link,
			SignReferenceObject.Fields.ObjectType,
			SignReferenceObject.Fields.Reference,
			SignReferenceObject.Fields.SignType,
			SignReferenceObject.Fields.Resolution,
			SignReferenceObject.Relations.User,
			ChangingStageReferenceObject.FieldKeys.IgnoreScheme,
			ChangingStageReferenceObject.FieldKeys.Link,
			ChangingStageReferenceObject.FieldKeys.ObjectType,
			ChangingStageReferenceObject.FieldKeys.ObjectTypeByLink,
			ChangingStageReferenceObject.FieldKeys.Reference,
			ChangingStageReferenceObject.FieldKeys.Stage,
			ChangingStageReferenceObject.FieldKeys.StageByLink,
			ChangingStageReferenceObject.FieldKeys.Comment,
			ChangingStageReferenceObject.RelationKeys.StateChangingUser,
			StandbyObject.Fields.MaxStandbyTime,
			StandbyObject.Relations.Macro,
			WaitActionObject.Fields.MenuName,
			WaitActionObject.Relations.UsersAccess,
			WaitActionObject.Fields.Duration,
			WorkObject.Fields.Duration,
			WorkObject.Fields.GlobalDuration,
			WorkObject.Fields.Text,
			WorkObject.Fields.TextMethod,
			WorkObject.Fields.ThemeMethod,
			WorkObject.Relations.Documents,
			WorkObject.Relations.Executors,
			WorkObject.Relations.Macro,
			WorkObject.Relations.Sender,
			WorkObject.Relations.Administrators,
			InitSolutionReferenceObject.FieldKeys.Solution,
			ProcessInitiationObject.Fields.Text,
			ProcessInitiationObject.Relations.Executors,
			SummatorObject.Fields.Duration,
			ProcedureReferenceObject.FieldKeys.ProcessName,
			BranchObject.Fields.Name,
			BranchObject.Fields.Description,
			BranchObject.Fields.Condition
		};

		/// <summary>
		/// One converter instance per GUID, shared by all callers. The two Value fields use
		/// separate instances of the same converter class.
		/// </summary>
		private static readonly Dictionary<Guid, ParameterTypeConverter> _parameterConverters = new Dictionary<Guid, ParameterTypeConverter>()
		{
			{ ChangedParameterObject.Fields.Value, new ChangedParameterObjectParameterConverter()},
			{ CreatingParameterObject.Fields.Value, new ChangedParameterObjectParameterConverter()},
			{ StateMailObject.Relations.Adressees, new DeliveryMailAddressesConverter()}
		};

		/// <summary>
		/// These three GUIDs accept expression and variable values, but not the
		/// ParameterReferencePathValue kind that the default list adds.
		/// </summary>
		private static readonly Dictionary<Guid, Type[]> _supportedTypes = new Dictionary<Guid, Type[]>
		{
			{ ProcedureReferenceObject.FieldKeys.ProcessName, new[] { typeof(ParameterExpressionValue), typeof(ParameterVariableValue) } },
			{ ProcedureReferenceObject.RelationKeys.Administrators, new[] { typeof(ParameterExpressionValue), typeof(ParameterVariableValue) } },
			{ WorkObject.Relations.Administrators, new[] { typeof(ParameterExpressionValue), typeof(ParameterVariableValue) } },
		};

		/// <summary>
		/// Returned as-is for every GUID without an entry of its own, so all such callers share
		/// this one array.
		/// </summary>
		private static readonly Type[] _defaultSupportedTypes = new []{ typeof(ParameterExpressionValue), typeof(ParameterReferencePathValue), typeof(ParameterVariableValue) } ;
    }
}
