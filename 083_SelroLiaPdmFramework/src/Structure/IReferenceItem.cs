/*
 * An item of a reference, identified by a Guid and a logical object Guid. Its parameters can be
 * selected, found by Guid or by info, read by description and changed in bulk. It also carries
 * revision operations: listing revision levels, naming and creating the next revision, and
 * linking, replacing or undoing a revision.
 */
using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.TechnicalRequirements;

namespace SelroLia.PdmFramework.Structure
{
	public interface IReferenceItem : ITechnicalRequirementSupport
	{
		IParameterObject SelectParameter();
		IParameterObject SelectParameter(IntPtr owner);
		IParameterObject FindParameter(Guid guid);
        IParameterObject FindParameter(IParameterInfo info);

        IParameterDescription SelectParameterDescription();
		IParameterDescription SelectParameterDescription(IntPtr owner);
		IParameterDescription SelectParameterDescription(String description);
		IParameterDescription SelectParameterDescription(IntPtr owner, String description);

		IParameterDescription GetParameterDescription(String description);

        IParameterObject GetParameter(IParameterDescription description);
        IEnumerable<IParameterObject> GetParameters(IEnumerable<IParameterDescription> descriptions);
		/// <summary>
		/// The two overloads take the same name-value pairs, keyed either by parameter Guid or by
		/// parameter name string; values are untyped objects.
		/// </summary>
		void ChangeParameters(IEnumerable<KeyValuePair<Guid, Object>> parameters);
		void ChangeParameters(IEnumerable<KeyValuePair<String, Object>> parameters);
		void ResetParametersCache();

		Boolean ShowProperty(IntPtr owner);

        Guid Guid { get; }

        Guid LogicalObjectGuid { get; }

		ICollection<IRevisionLevelItem> RevisionLevelItems { get; }

		String RevisionName { get; }
		Boolean CanDelete { get; }

		IReferenceItem CreateRevision(IRevisionLevelItem revisionLevelItem);
		void LinkWithRevision(IReferenceItem anotherRevision);
		void UndoRevisionCreation();
		String NextRevisionName(IRevisionLevelItem revisionLevelItem);
		void ReplaceRevision(IReferenceItem oldRevision, IReferenceItem parent);

		void Reload();
	}
}
