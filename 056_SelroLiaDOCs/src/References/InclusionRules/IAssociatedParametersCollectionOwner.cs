/*
 * Contract for an owner of associated parameters. It hands out the collection, exposes the target
 * and source parameter sets, reports read-only state and convertibility support, saves a given set
 * and raises DataChanged.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
	public interface IAssociatedParametersCollectionOwner
	{
		AssociatedParametersCollection GetAssociatedParameters();

		ParameterInfoCollection TargetParameters { get; }
		ParameterInfoCollection SourceParameters { get; }

		bool IsReadOnly { get; }

		bool SupportConvertibility { get; }

		void SaveAssociatedParameters(IEnumerable<AssociatedParameterInfo> associatedParameters);

		event EventHandler DataChanged;
	}
}
