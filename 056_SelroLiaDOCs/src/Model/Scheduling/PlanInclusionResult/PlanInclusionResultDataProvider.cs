/*
 * Gives one server connection lazy access to several references: resources used, project
 * resources, manufacture positions, inclusion rules and units. It also gives the operations a
 * plan-inclusion step needs: build a position for a source object and technology, find the active
 * positions for a source object, resolve a unit through a reference path, and pick the project
 * resource a resource rule points to. Each reference or class is created or looked up on first
 * property access and kept in a private field, so every later call on the same instance reuses it.
 * GetResource calls FindResource for rules that are not bound to a concrete resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ManufacturePositions;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.Scheduling.PlanInclusionResult
{
    public class PlanInclusionResultDataProvider
    {
        private ClassObject _productionPositionClass;
        private InclusionRulesType _inclusionRuleClass;
        /// <summary>
        /// Filled and cached by FindResource itself, not through a property, on its first call with
        /// non-null arguments.
        /// </summary>
        private ParameterInfo _resourceTypeParameter;
        private ResourcesUsedReference _resourcesUsedReference;
        private ProjectResourcesReference _projectResourcesReference;
        private ManufacturePositionsReference _productionPositionsReference;
        private InclusionRulesReference _inclusionRulesReference;
        private UnitReference _unitReference;

        /// <summary>
        /// Uses the shared gateway connection, so this instance works against the same server as
        /// ServerGateway.
        /// </summary>
        public PlanInclusionResultDataProvider() : this(ServerGateway.Connection)
        {
        }

        public PlanInclusionResultDataProvider(ServerConnection connection)
        {
            // A null connection would only fail later, inside a lazily created reference, so it is
            // rejected here.
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            Connection = connection;
        }

        public ServerConnection Connection
        {
            get;
            private set;
        }

        public ResourcesUsedReference ResourcesUsedReference
        {
            get { return _resourcesUsedReference ?? (_resourcesUsedReference = new ResourcesUsedReference(Connection)); }
        }

        public ProjectResourcesReference ProjectResourcesReference
        {
            get { return _projectResourcesReference ?? (_projectResourcesReference = new ProjectResourcesReference(Connection)); }
        }

        public ManufacturePositionsReference ProductionPositionsReference
        {
            get { return _productionPositionsReference ?? (_productionPositionsReference = new ManufacturePositionsReference(Connection)); }
        }

        public InclusionRulesReference InclusionRulesReference
        {
            get { return _inclusionRulesReference ?? (_inclusionRulesReference = new InclusionRulesReference(Connection)); }
        }

        public UnitReference UnitReference
        {
            // Takes the unit reference the connection already holds instead of building a new one
            // like the other properties do.
            get { return _unitReference ?? (_unitReference = Connection.References.Units); }
        }

        public ClassObject ProductionPositionClass
        {
            // The class is looked up by key in the positions reference. A null result is not
            // cached, so the lookup runs again on each access until it succeeds.
            get { return _productionPositionClass ?? (_productionPositionClass = ProductionPositionsReference.Classes.Find(ManufacturePositionsTypes.Keys.ManufacturePositionObject)); }
        }

        public InclusionRulesType PositionInclusionRuleClass
        {
            get { return _inclusionRuleClass ?? (_inclusionRuleClass = InclusionRulesReference.Classes.Find(InclusionRulesTypes.Keys.PositionInclusionRuleObject)); }
        }

        public ReferenceObject CreatePosition(ReferenceObject sourceObject, ReferenceObject technologyObject)
        {
            // Builds a position of the manufacture-position class. Name takes the source object's
            // text, and Product and Technology take keys from
            // PlanInclusionResultHelper.GetObjectKey.
            ManufacturePositionObject position = ProductionPositionsReference.CreateReferenceObject(ProductionPositionClass);
            position[ManufacturePositionObject.FieldKeys.Name].Value = sourceObject.ToString();
            // FindPositions matches on this same key, so a position created here is found again
            // for the same source object once it is active.
            position[ManufacturePositionObject.FieldKeys.Product].Value = PlanInclusionResultHelper.GetObjectKey(sourceObject);
            position[ManufacturePositionObject.FieldKeys.Technology].Value = PlanInclusionResultHelper.GetObjectKey(technologyObject);
            return position;
        }

        public Unit GetUnit(ReferenceObject sourceObject, ReferencePath path)
        {
            // A missing path means no unit is configured, so null is returned before any lookup.
            if (path == null)
                return null;

            // The current path item decides how the unit is stored: as a parameter holding a unit
            // Guid, or as a link to a unit object.
            if (path.CurrentItem.Type == PathItemType.Parameter)
            {
                //открыть динамическую ссылку на объектный параметр
                ParameterObjectValue val = sourceObject.GetObjectValue(path, false) as ParameterObjectValue;
                if (val != null)
                {
                    Guid unitId = val.Parameter.GetGuid();
                    // An empty Guid means the parameter is unset, so the unit reference is not
                    // searched.
                    if (unitId == Guid.Empty)
                        return null;
                    return UnitReference.Find(unitId);
                }
            }
            else
            {
                //открыть динамическую ссылку на ссылочный объект
                ReferenceObjectValue val = sourceObject.GetObjectValue(path, false) as ReferenceObjectValue;
                if (val != null)
                    return val.Object as Unit;
            }

            // Reached when the path value is not of the expected value type, or when it is null.
            return null;
        }

        public IEnumerable<ReferenceObject> FindPositions(ReferenceObject sourceObject)
        {
            List<ReferenceObject> pointerResult = null;
            string key = PlanInclusionResultHelper.GetObjectKey(sourceObject);
            // The filter is disposed once Find has returned; the result list is still returned
            // afterwards.
            using (Filter pointerFilter = new Filter(ProductionPositionsReference.ParameterGroup.ReferenceInfo))
            {
                pointerFilter.Terms.AddTerm(ProductionPositionsReference.ParameterGroup.OneToOneParameters.Find(ManufacturePositionObject.FieldKeys.Product), ComparisonOperator.Equal, key);
                // Joined to the Product term with And, so a position must both carry the source
                // object's key and be active.
                pointerFilter.Terms.AddTerm(ProductionPositionsReference.ParameterGroup.OneToOneParameters.Find(ManufacturePositionObject.FieldKeys.IsActiv), ComparisonOperator.Equal, true).LogicalOperator = LogicalOperator.And;
                pointerResult = ProductionPositionsReference.Find(pointerFilter, null);
            }

            return pointerResult;
        }

        public ProjectResourcesReferenceObject FindResource(ProjectResourcesType resourceType, ReferenceObject resourceObject)
        {
            if (resourceType == null || resourceObject == null)
                return null;

            // The class system parameter is the same for every call, so it is resolved once and
            // reused.
            if (_resourceTypeParameter == null)
                _resourceTypeParameter = ProjectResourcesReference.ParameterGroup.OneToOneParameters.Find(SystemParameterType.Class);

            // The link to follow comes from the resource type's ResourceLink attribute, which is
            // read as a boxed Guid.
            var link = ProjectResourcesReference.ParameterGroup.OneToOneLinks.Find((Guid)resourceType.Attributes.ResourceLink.Value);
            using (Filter resourceFilter = new Filter(ProjectResourcesReference.ParameterGroup))
            {
                // Restricts the search to resources of the requested class.
                resourceFilter.Terms.AddTerm(_resourceTypeParameter, ComparisonOperator.Equal, resourceType);

                // The second term follows the link from a resource to its linked object and
                // compares that object's Guid with resourceObject's. Together with the class term,
                // it selects the resource of this type that points at resourceObject.
                ReferenceObjectTerm noPointedResourceFilter = new ReferenceObjectTerm(resourceFilter.Terms);
                noPointedResourceFilter.Path.AddGroup(link);
                noPointedResourceFilter.Path.AddParameter(link.SlaveGroup.OneToOneParameters.Find(SystemParameterType.Guid));
                noPointedResourceFilter.Operator = ComparisonOperator.Equal;
                noPointedResourceFilter.Value = resourceObject.SystemFields.Guid;

                // Only the first match is used. The `as` cast gives null when there is no match or
                // the object is of another type.
                return ProjectResourcesReference.Find(resourceFilter, null).FirstOrDefault() as ProjectResourcesReferenceObject;
            }
        }

        public ProjectResourcesReferenceObject GetResource(ReferenceObjectValue sourceObject, ResourceInclusionRuleElement resourceRule)
        {
            if (sourceObject == null || resourceRule == null)
                return null;

            ProjectResourcesReferenceObject resource = null;
            // A non-concrete rule does not name a resource. The resource is instead found through
            // the source object or one of its links.
            if (!resourceRule.IsConcreteResource)
            {
                ReferenceObject resourceObject = null;
                // An empty link Guid means the source object itself is the object the resource
                // must point at.
                if (resourceRule.ResourceObjectLink == Guid.Empty)
                {
                    resourceObject = sourceObject.Object;
                }
                else
                {
                    // Picks the source object's one-to-one link whose group Guid equals the rule's
                    // link. If there is none, resourceObject stays null and FindResource returns
                    // null.
                    OneToOneLink sourceObjectLink = sourceObject.Object.Links.ToOne.FirstOrDefault(l => l.LinkGroup.Guid == resourceRule.ResourceObjectLink);
                    if (sourceObjectLink != null)
                        resourceObject = sourceObjectLink.LinkedObject;
                }

                // If the rule's Type is not a ProjectResourcesType, the `as` cast gives null and
                // FindResource returns null.
                resource = FindResource(resourceRule.Type as ProjectResourcesType, resourceObject);
            }
            else
            {
                // A concrete rule carries its resource directly, so no search is done.
                resource = resourceRule.ResourceObject;
            }

            return resource;
        }
    }
}
