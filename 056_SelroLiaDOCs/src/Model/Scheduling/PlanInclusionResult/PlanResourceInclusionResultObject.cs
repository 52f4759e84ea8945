/*
 * Holds a resource leaf of the plan-inclusion tree. FillLinks resolves the resource and its unit
 * through the owner's data provider, using the resource rule the node was created with. The node
 * is included only when a resource was found. Including it also includes the parent position node.
 * The unit is stored in the XML attribute ResourceUnit and read back from it.
 */
using System.Xml;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
    public class PlanResourceInclusionResultObject : PlanInclusionResultObject
    {
        private bool _include;
        private ResourceInclusionRuleElement _resourceRule;

        public PlanResourceInclusionResultObject(PlanInclusionResultObjectCollection owner)
            : base(owner)
        {
            _include = true;
        }

        public PlanResourceInclusionResultObject(PlanInclusionResultObjectCollection owner, ReferenceObject sourceObject,
            ComplexHierarchyLink hierarchyLink, double amount, PlanInclusionResultObject parent, InclusionRuleElement inclusionRule)
            : base(owner, sourceObject, hierarchyLink, amount, parent, inclusionRule)
        {
            _include = true;

            // Null when the rule is not a resource rule; in that case FillLinks resolves nothing
            // and the node ends up excluded.
            _resourceRule = inclusionRule as ResourceInclusionRuleElement;
        }

        #region Methods

        protected override void FillLinks()
        {
            if (_resourceRule != null)
            {
                LinkedObject = Owner.DataProvider.GetResource(new ReferenceObjectValue(SourceObject, HierarchyLink), _resourceRule);
                // When the provider finds no unit for the resource and the rule's unit, the node
                // uses the rule's DefaultUnit.
                Unit = Owner.DataProvider.GetUnit(LinkedObject, _resourceRule.Unit) ?? _resourceRule.DefaultUnit;
            }
            // This goes through the Include setter, so finding a resource includes the parent
            // position as well.
            Include = LinkedObject != null;
        }

        protected override void FillChildren()
        {
        }

        protected override void XmlRead(XmlReader reader)
        {
            Unit = ReadObject(reader.GetAttribute("ResourceUnit")) as Unit;
        }

        protected override void XmlWrite(XmlWriter writer)
        {
            writer.WriteAttributeString("ResourceUnit", WriteObject(Unit));
        }

        #endregion

        #region Properties

        public Unit Unit { get; set; }

        public override bool Include
        {
            get { return _include; }
            set
            {
                if (_include == value)
                    return;

                SetInclude(value);
            }
        }

        #endregion

        /// <summary>
        /// Exclusion is always applied. Inclusion is applied only when a resource is linked;
        /// otherwise the request is ignored and the node stays excluded.
        /// </summary>
        private void SetInclude(bool value)
        {
            if (!value)
            {
                _include = false;
                return;
            }
            if (LinkedObject != null)
            {
                _include = true;

                // Includes the parent position with includeChildren false, so the parent's other
                // children stay as they are.
                if (Parent is PlanPositionInclusionResultObject)
                    (Parent as PlanPositionInclusionResultObject).SetInclude(value, false);
            }
        }
    }
}
