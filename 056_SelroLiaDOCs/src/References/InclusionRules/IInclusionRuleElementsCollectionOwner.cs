/*
 * Contract for an owner of inclusion rule elements, tied to a source parameter group, a target
 * class and a server connection. It supplies the elements, says which element types it accepts,
 * saves them and raises DataChanged.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
	public interface IInclusionRuleElementsCollectionOwner
	{
		ParameterGroup SourceReference { get; }

		ClassObject TargetClass { get; }

		bool IsReadOnly { get; }

		ServerConnection Connection { get; }

		InclusionRuleElementsCollection GetRuleElements();

		bool CanContains(Type inclusionRuleElementType);

		void SaveRuleElements();

		event EventHandler DataChanged;
	}
}
