/*
 * Builds one node of a plan-inclusion tree for a source object, or position, and picks the
 * technology and linked position it will use. FillLinks collects candidate technologies, first
 * from the technology rules and then from the positions the data provider finds. Unless the node
 * was restored from XML, it then recommends a technology and position. FillChildren expands the
 * position rules into child position nodes and the resource rules into
 * PlanResourceInclusionResultObject children. Including a node and changing its amount both spread
 * through the tree: Include moves down to the children and up to the parent nodes, and
 * ProduceAmount moves down to children whose amount was not set by hand. XmlRead and XmlWrite
 * store the chosen technology and rule, and the _saved flag makes a restored node keep them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
    /// <summary>
    /// A position node whose children can be further positions or resources.
    /// </summary>
    public class PlanPositionInclusionResultObject : PlanInclusionResultObject
    {
        /// <summary>
        /// Positions returned by Owner.DataProvider.FindPositions; FillLinks replaces the whole
        /// list on each call.
        /// </summary>
        private List<ReferenceObject> _positions;
        /// <summary>
        /// Candidate technologies: those from the rules come first, with their rule group, and
        /// those found only through positions follow with group 0.
        /// </summary>
        private List<TechnologyObject> _technologies;
        /// <summary>
        /// Set by XmlRead; afterwards FillLinks keeps the restored RuleForData, TechnologyRuleNames
        /// and links instead of recomputing them.
        /// </summary>
        private bool _saved;
        private bool _include;
        private double _amount;
        /// <summary>
        /// Lazy cache behind InclusionRules; null means it is not computed yet.
        /// </summary>
        private IEnumerable<InclusionRuleElement> _inclusionRules;

        public PlanPositionInclusionResultObject(PlanInclusionResultObjectCollection owner)
            : base(owner)
        {
            _saved = false;
            _include = true;
            _positions = new List<ReferenceObject>();
            _technologies = new List<TechnologyObject>();
        }

        public PlanPositionInclusionResultObject(PlanInclusionResultObjectCollection owner, ReferenceObject sourceObject, ComplexHierarchyLink hierarchyLink,
            double amount, PlanInclusionResultObject parent, InclusionRuleElement inclusionRule)
            : base(owner, sourceObject, hierarchyLink, amount, parent, inclusionRule)
        {
            _saved = false;
            _include = true;
            _positions = new List<ReferenceObject>();
            _technologies = new List<TechnologyObject>();
        }

        #region Properties

        public override bool Include
        {
            get { return _include; }
            set
            {
                if (_include == value)
                    return;

                // Setting the value directly spreads to the children (includeChildren is true)
                // and, if the value is true, to the ancestors.
                SetInclude(value, true);
            }
        }

        public override double ProduceAmount
        {
            get { return _amount; }
            // Goes through SetAmount, which scales the children's amounts as well.
            set { SetAmount(value); }
        }

        public TechnologyObject Technology { get; set; }

        public IEnumerable<TechnologyObject> Technologies
        {
            get { return _technologies; }
        }

        public IEnumerable<ReferenceObject> LinkedObjects
        {
            get { return _positions; }
        }

        public string TechnologyRuleNames { get; private set; }

        public PositionInclusionRuleObject RuleForData { get; private set; }

        private IEnumerable<InclusionRuleElement> InclusionRules
        {
            // Computed once from RuleForData and then cached, so RuleForData has to be set before
            // the first read; UpdateData clears the cache. A null RuleForData gives an empty rule
            // set, which leaves FillLinks and FillChildren with nothing to expand.
            get { return _inclusionRules ?? (_inclusionRules = RuleForData != null ? RuleForData.GetRuleElements() : Enumerable.Empty<InclusionRuleElement>()); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the value to this node; includeChildren decides whether it also goes down the
        /// tree.
        /// </summary>
        internal void SetInclude(bool value, bool includeChildren)
        {
            _include = value;
            
            // Goes through each child's Include setter, so a position child spreads the value on
            // to its own children.
            if (_children != null && includeChildren)
                _children.ForEach(c => c.Include = value);
            // Including a node pulls in its position ancestors, but with includeChildren false, so
            // their other children stay as they are and the recursion stops at the root. Excluding
            // a node leaves the parent unchanged.
            if (value && Parent is PlanPositionInclusionResultObject)
                (Parent as PlanPositionInclusionResultObject).SetInclude(value, false);
        }

        /// <summary>
        /// Skips the update when the value is unchanged, so equal values do not cascade again.
        /// </summary>
        private void SetAmount(double value)
        {
            if (_amount == value)
                return;

            _amount = value;

            if (_children != null)
            {
                // Children whose amount was set by hand keep it. The others get parent amount ×
                // their SourceAmount; for example, 3 × 2 gives 6. For a position child this
                // assignment cascades further down.
                foreach (PlanInclusionResultObject child in _children.Where(ch => !ch.ManualAmount))
                {
                    child.ProduceAmount = ProduceAmount * child.SourceAmount;
                }
            }
        }

        /// <summary>
        /// Makes position the linked object and selects its technology. It reuses the matching
        /// candidate from _technologies, which keeps that candidate's group, or wraps the
        /// technology in a new object with group 0. A position without a technology clears
        /// Technology.
        /// </summary>
        private void SetPosition(ReferenceObject position)
        {
            LinkedObject = position;

            ReferenceObject positionTechnology = PlanInclusionResultHelper.GetTechnology(position);
            if (positionTechnology != null)
            {
                Technology =
                    _technologies.FirstOrDefault(t => t.IsObjectEqual(positionTechnology))
                    ?? new TechnologyObject(positionTechnology, 0);
            }
            else
            {
                Technology = null;
            }
        }

        private void SetTechnology(TechnologyObject technology)
        {
            Technology = technology;
            // Looks for the position that matches the chosen technology's reference object. A null
            // technology passes null to the search.
            LinkedObject = PlanInclusionResultHelper.SelectPosition(_positions, technology == null ? null : technology.ReferenceObject);
        }

        public void UpdateData()
        {
            TechnologyObject technology = Technology;
            ReferenceObject position = LinkedObject;

            // Drops the cached rule elements so the next read of InclusionRules rebuilds them from
            // RuleForData.
            _inclusionRules = null;
        }

        /// <summary>
        /// Both lists are cleared first so that repeated calls do not add duplicates.
        /// </summary>
        protected override void FillLinks()
        {
            _technologies.Clear();
            _positions.Clear();

            // A node restored from XML keeps the RuleForData it read; otherwise the rule comes
            // from the owner for this source object.
            if (!_saved)
            {
                RuleForData = Owner.GetRuleObject(SourceObject);
            }

            // A deferred query, evaluated again by the foreach, by Any and by the name join below.
            IEnumerable<TechnologyInclusionRuleElement> technologyRules = InclusionRules.OfType<TechnologyInclusionRuleElement>();
            foreach (TechnologyInclusionRuleElement technologyRule in technologyRules)
            {
                IEnumerable<ReferenceObjectValue> objects = PlanInclusionResultHelper.GetObjectsByPath(
                    new ReferenceObjectValue(SourceObject, HierarchyLink), technologyRule.ObjectsPath, technologyRule.Filter);
                if (objects.Any())
                {
                    _technologies.AddRange(objects.Select(o => new TechnologyObject(o.Object, technologyRule.Group)));
                }
            }

            // Names are joined with ", ", for example "A, B". A restored node keeps the value it
            // read from XML.
            if (!_saved && technologyRules.Any())
                TechnologyRuleNames = String.Join(", ", technologyRules.Select(r => r.Name));

            _positions = Owner.DataProvider.FindPositions(SourceObject).ToList();

            // RecomendLinks needs both _technologies and _positions to be filled, so it has to run
            // after the two steps above.
            if (!_saved)
                RecomendLinks();

            // Adds the technologies of the found positions that no rule produced, with group 0, so
            // every position's technology can be chosen.
            IEnumerable<ReferenceObject> notMatchedTechnologies = PlanInclusionResultHelper.GetTechnologies(_positions).Where(pt => !_technologies.Any(t => t.IsObjectEqual(pt)));
            if (notMatchedTechnologies.Any())
                _technologies.AddRange(notMatchedTechnologies.Select(pt => new TechnologyObject(pt, 0)));
        }

        /// <summary>
        /// Position rules add position children and resource rules add resource children. Each
        /// child's source amount comes from its rule's Count and the object and link it was found
        /// through.
        /// </summary>
        protected override void FillChildren()
        {
            IEnumerable<PositionInclusionRuleElement> positionRules = InclusionRules.OfType<PositionInclusionRuleElement>();
            foreach (PositionInclusionRuleElement positionRule in positionRules)
            {
                IEnumerable<ReferenceObjectValue> objects = PlanInclusionResultHelper.GetObjectsByPath(
                    new ReferenceObjectValue(SourceObject, HierarchyLink), positionRule.ObjectsPath, positionRule.Filter);
                if (objects.Any())
                {
                    AddChildren(objects.Select(o =>
                        {
                            double amount = PlanInclusionResultHelper.GetSourceAmount(positionRule.Count, o.Object, o.Link);
                            return new PlanPositionInclusionResultObject(Owner, o.Object, o.Link, amount, this, positionRule);
                        }));
                }
            }

            IEnumerable<ResourceInclusionRuleElement> resourceRules = InclusionRules.OfType<ResourceInclusionRuleElement>();
            foreach (ResourceInclusionRuleElement resourceRule in resourceRules)
            {
                IEnumerable<ReferenceObjectValue> objects = PlanInclusionResultHelper.GetObjectsByPath(
                    new ReferenceObjectValue(SourceObject, HierarchyLink), resourceRule.ObjectsPath, resourceRule.Filter);
                if (objects.Any())
                {
                    // This check applies only to a non-concrete resource rule that names a link
                    // group. The first object's reference must define that one-to-one link group;
                    // if it does not, continue drops this whole rule.
                    if (!resourceRule.IsConcreteResource && resourceRule.ResourceObjectLink != Guid.Empty)
                    {
                        ParameterGroupManager parameterGroups = objects.First().Object.Reference.ParameterGroup;
                        if (!parameterGroups.OneToOneLinks.Contains(resourceRule.ResourceObjectLink))
                            continue;

                        // Keeps only the objects whose to-one link in that group has a linked
                        // object; when no link is found, ?. gives null and the object is dropped.
                        // ToArray runs the filter once before the children are created.
                        objects = objects.Where(
                            o => o.Object.Links.ToOne.FirstOrDefault(l => l.LinkGroup.Guid == resourceRule.ResourceObjectLink)?.LinkedObject != null)
                            .ToArray();
                    }

                    AddChildren(objects.Select(o =>
                        {
                            double amount = PlanInclusionResultHelper.GetSourceAmount(resourceRule.Count, o.Object, o.Link);
                            return new PlanResourceInclusionResultObject(Owner, o.Object, o.Link, amount, this, resourceRule);
                        }));
                }
            }
        }

        /// <summary>
        /// Marks the node as restored, so FillLinks will not replace the values read here.
        /// </summary>
        protected override void XmlRead(XmlReader reader)
        {
            _saved = true;

            var technologyObject = ReadObject(reader.GetAttribute("TechnologyObject"));
            if (technologyObject != null)
            {
                // -1 is used when the TechnologyGroup attribute is missing or is not an integer;
                // ToString shows this group as "[-]".
                int group = -1;
                string groupStr = reader.GetAttribute("TechnologyGroup");
                if (!string.IsNullOrEmpty(groupStr) && int.TryParse(groupStr, out var groupInt))
                {
                    group = groupInt;
                }

                Technology = new TechnologyObject(technologyObject, group);
            }
            TechnologyRuleNames = ReadString(reader.GetAttribute("TechnologyRuleNames"));

            RuleForData = ReadObject(reader.GetAttribute("RuleForData")) as PositionInclusionRuleObject;
        }

        protected override void XmlWrite(XmlWriter writer)
        {
            // The technology attributes are written only when a technology is set; XmlRead then
            // skips them and Technology keeps its current value.
            if (Technology != null)
            {
                writer.WriteAttributeString("TechnologyObject", WriteObject(Technology.ReferenceObject));
                writer.WriteAttributeString("TechnologyGroup", Technology.Group.ToString());
            }
            writer.WriteAttributeString("TechnologyRuleNames", TechnologyRuleNames);

            writer.WriteAttributeString("RuleForData", WriteObject(RuleForData));
        }

        /// <summary>
        /// Picks a default technology and position.
        /// </summary>
        private void RecomendLinks()
        {
            // With zero or several candidates, the technology is not chosen here and Technology
            // keeps its current value.
            if (_technologies.Count == 1)
            {
                Technology = _technologies.First();
            }

            ReferenceObject technology = Technology == null ? null : Technology.ReferenceObject;
            // Takes the first position whose technology is the chosen one. When no technology is
            // chosen, it takes the first position for which GetTechnology returns null; if there
            // is none, LinkedObject becomes null.
            LinkedObject = _positions.FirstOrDefault(p => PlanInclusionResultHelper.GetTechnology(p) == technology);
        }

        #endregion

    }

    /// <summary>
    /// A technology reference object together with a group number; the group changes only how the
    /// technology is displayed and compared.
    /// </summary>
    public class TechnologyObject
    {
        public ReferenceObject ReferenceObject { get; private set; }
        public int Group { get; set; }

        public TechnologyObject(ReferenceObject referenceObject, int group)
        {
            if (referenceObject == null)
                throw new ArgumentNullException("referenceObject");

            ReferenceObject = referenceObject;
            Group = group;
        }

        public bool IsObjectEqual(TechnologyObject technologyObject)
        {
            if (technologyObject == null)
                return false;

            return ReferenceObject.Equals(technologyObject.ReferenceObject);
        }

        public bool IsObjectEqual(ReferenceObject technology)
        {
            if (technology == null)
                return false;

            return ReferenceObject.Equals(technology);
        }

        /// <summary>
        /// Two objects are equal only if they have the same reference object and the same group. A
        /// null or non-TechnologyObject argument gives false before Group is read.
        /// </summary>
        public override bool Equals(object obj)
        {
            TechnologyObject other = obj as TechnologyObject;
            return IsObjectEqual(other) && Group == other.Group;
        }

        /// <summary>
        /// Matches Equals, because both the reference object and the group go into the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ReferenceObject.GetHashCode() ^ Group;
        }

        /// <summary>
        /// Group 0 shows the bare name. -1 shows "[-] name", and any other group n shows "[n]
        /// name", for example "[2] name".
        /// </summary>
        public override string ToString()
        {
            switch (Group)
            {
                case -1:
                    return "[-] " + ReferenceObject.ToString();
                case 0:
                    return ReferenceObject.ToString();
                default:
                    return String.Format("[{0}] {1}", Group, ReferenceObject.ToString());
            }
        }
    }
}
