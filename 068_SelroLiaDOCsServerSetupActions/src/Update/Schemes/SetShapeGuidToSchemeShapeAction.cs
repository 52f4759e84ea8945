/*
 * Fills a newer shape parameter on scheme shape records from an older composite string parameter.
 * Initialize loads the schemes reference, its classes and the basic shapes set. The base class
 * pages through non-deleted Normal records and keeps those of the shape class. Update parses each
 * kept record's old value into a set identifier and a shape identifier. When the set is the basic
 * set and that set contains the shape, the shape's Guid is written to the new parameter's column
 * by a direct update keyed on the record id.
 */
using System;
using System.Linq;

using System.Collections.Generic;

using SelroLia.DOCs.Database;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Queries;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using SelroLia.DOCs.DatabaseObjects.Gateways;

using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
    public class SetShapeGuidToSchemeShapeAction : SetDefaultShapeObjectsBaseAction
    {
        private readonly Guid _schemesParameterGroupGuid = new Guid("5c06ccbf-92be-4aeb-a8b2-24727270a697");
        private readonly Guid _shapesParameterGroupGuid = new Guid("7d49104d-5ce9-45a6-8571-7da72af40de1");
        private readonly Guid _basicShapesSetGuid = new Guid("c074775a-9a4c-47be-93f3-abe65e242f44");
        private readonly Guid _shapeParameterGroupGuid = new Guid("6bef4b64-5b6d-41a3-a685-989b6edfab67");
        private readonly Guid _shapeClassGuid = new Guid("9e64b7a7-b482-4b2f-a702-4e1c7afa13d9");
        private readonly Guid _oldShapeParameterGuid = new Guid("b1c83ec6-2dc1-4019-b280-b2d99f3c1472");
        private readonly Guid _newShapeParameterGuid = new Guid("a67e0530-1c36-4a4c-9422-71db59036fa2");

        private ParameterGroup _schemesParameterGroup;
        private ReferenceGateway _schemesReferenceGateway;
        private ReferenceClassesInfo _schemesReferenceClassesInfo;

        private ShapesSet _basicShapesSet;

        protected override void Initialize()
        {
            _schemesParameterGroup = ParameterGroupsGateway.GetParameterGroup(_schemesParameterGroupGuid, true);
            _schemesReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, _schemesParameterGroup);
            _schemesReferenceClassesInfo = ClassesGateway.GetReferenceClasses(_schemesParameterGroup.Key.Id, false, false);

            ParameterGroup shapesParameterGroup = ParameterGroupsGateway.GetParameterGroup(_shapesParameterGroupGuid, true, true, true, true);
            ReferenceGateway shapesReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, shapesParameterGroup);

            // The loaded set supplies the Identifier and Shapes that the parsed parts of each old
            // value are matched against.
            _basicShapesSet = ShapesSet.Load(_basicShapesSetGuid, shapesParameterGroup, shapesReferenceGateway);

        }

        /// <summary>
        /// Both the schemes group and the shape group are loaded, so each record carries the shape
        /// parameters that Update reads.
        /// </summary>
        protected override DataLoadSettings CreateDataLoadSettings()
        {
            List<Guid> parameterGroups = new List<Guid>()
            {
                _schemesParameterGroupGuid,
                _shapeParameterGroupGuid
            };

            return new DataLoadSettings(ParameterGroupsGateway.GetParameterGroups(parameterGroups, true, false, true, true, false))
            {
                Deleted = DeletedLoadSettings.NotLoad,
                States = new List<ReferenceDataObject.States> { ReferenceDataObject.States.Normal },
                PageSize = 500
            };
        }

        protected override ReferenceGateway TargetReferenceGateway
        {
            get { return _schemesReferenceGateway; }
        }

        protected override void Update(IEnumerable<ReferenceDataObject> objects)
        {
            // The shape group is fetched again for every page; it is also the table the update
            // query writes to.
            var shapesGroup = ParameterGroupsGateway.GetParameterGroup(_shapeParameterGroupGuid, true);
            var oldShapeParameterInfo = shapesGroup.Parameters.FirstOrDefault(t => t.Key.Guid == _oldShapeParameterGuid);

            // If the old parameter is missing there is nothing to convert, so the page is skipped
            // silently. A missing new parameter, by contrast, throws.
            if (oldShapeParameterInfo == null)
            {
                return;
            }

            var newShapeParameterInfo = shapesGroup.Parameters.FirstOrDefault(t => t.Key.Guid == _newShapeParameterGuid);
            if (newShapeParameterInfo == null)
            {
                throw new InvalidOperationException(string.Format("Parameter '{0}' not found", _newShapeParameterGuid));
            }

            foreach (var item in objects)
            {
                // A record with no entry for the old parameter, or with a value that is not a
                // string, is left untouched.
                var parameter = item.Parameters.FirstOrDefault(t => t.ParameterId == oldShapeParameterInfo.Key.Id);
                if (parameter == null)
                {
                    continue;
                }

                if (parameter.Value is string)
                {
                    string shapeId;
                    string shapesGuid;
                    // Values that do not parse as a composite id are skipped. Both identifier
                    // comparisons below are ordinal and therefore case-sensitive.
                    if (ShapeCompositeId.TryParse((string)parameter.Value, out shapesGuid, out shapeId))
                    {
                        if (string.Equals(shapesGuid, _basicShapesSet.Identifier, StringComparison.Ordinal))
                        {
                            var foundShape = _basicShapesSet.Shapes.FirstOrDefault(t => string.Equals(shapeId, t.Identifier, StringComparison.Ordinal));
                            if (foundShape != null)
                            {
                                // The update runs only when the record already has an entry for
                                // the new parameter.
                                var parameterForSet = item.Parameters.FirstOrDefault(t => t.ParameterId == newShapeParameterInfo.Key.Id);
                                if (parameterForSet != null)
                                {
                                    // Writes the escaped shape Guid into the new parameter's
                                    // column for the row whose key field equals the record id; the
                                    // in-memory record is left unchanged.
                                    UpdateQueryBuilder.Create(shapesGroup, Database)
                                               .SetFieldValue(newShapeParameterInfo, Database.Escape(foundShape.Guid))
                                               .WithTerm(Database.Naming.GetFieldName(SystemFields.Key), "=", item.Key.Id, LogicalOperatorType.And)
                                               .ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only records of the shape class are converted; if that class is absent, GetClassId
        /// yields 0.
        /// </summary>
        protected override bool IsUpdateRequired(ReferenceDataObject obj)
        {
            return obj.ClassId == GetClassId(_schemesReferenceClassesInfo, _shapeClassGuid);
        }
    }
}
