/*
 * Links scheme stencils to two default shape sets as a paged update. The base class calls
 * Initialize, then loads pages using CreateDataLoadSettings and TargetReferenceGateway, filters
 * them with IsUpdateRequired and passes the matches to Update. Initialize resolves the stencil
 * group, the stencil classes, the link group and both shape set records. Update then adds a link
 * row from each stencil to each set unless that row already exists, so running the action again
 * adds no duplicate rows.
 */
using System;

using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
    /// <summary>
    /// Links every non-deleted stencil in normal state to the basic shapes set and the
    /// basic containers set.
    /// </summary>
    public class AttachDefaultShapeSetsToStencilsAction : SetDefaultShapeObjectsBaseAction
    {
        /// <summary>
        /// These fixed identifiers name the groups, the class and the records this action uses. The
        /// shapes group and basic set GUIDs have the same values as in
        /// SetShapeGuidToSchemeShapeAction.
        /// </summary>
        private readonly Guid _schemeStencilsParameterGroupGuid = new Guid("a7221f33-3a11-4a89-b788-e8c7b7877842");
        private readonly Guid _shapesParameterGroupGuid = new Guid("7d49104d-5ce9-45a6-8571-7da72af40de1");
        private readonly Guid _stencilClassGuid = new Guid("50ebe14c-cab1-4a58-a54e-23be9dabd3f3");
        private readonly Guid _stencilShapesLinkParameterGroupGuid = new Guid("19f1c18e-832b-465b-932e-a4a6d5991695");
        private readonly Guid _basicShapesSetGuid = new Guid("c074775a-9a4c-47be-93f3-abe65e242f44");
        private readonly Guid _basicContainersSetGuid = new Guid("0ac8b3f7-f038-48d8-8d90-d210a23d0515");

        /// <summary>
        /// These fields are filled by Initialize and read by the later overrides, so Initialize
        /// must run before TargetReferenceGateway, IsUpdateRequired or Update is used.
        /// </summary>
        private ParameterGroup _stencilsParameterGroup;
        private ReferenceGateway _stencilsReferenceGateway;
        private ParameterGroup _stencilShapesLinkParameterGroup;
        private ReferenceDataObject _baseShapesSet;
        private ReferenceDataObject _basicContainersSet;
        private ReferenceClassesInfo _stencilsReferenceClassesInfo;

        protected override void Initialize()
        {
            _stencilsParameterGroup = ParameterGroupsGateway.GetParameterGroup(_schemeStencilsParameterGroupGuid, true);
            _stencilsReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, _stencilsParameterGroup);
            _stencilsReferenceClassesInfo = ClassesGateway.GetReferenceClasses(_stencilsParameterGroup.Key.Id, false, false);
            ParameterGroup shapesParameterGroup = ParameterGroupsGateway.GetParameterGroup(_shapesParameterGroupGuid, true);
            ReferenceGateway shapesReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, shapesParameterGroup);
            DataLoadSettings shapesLoadSettings = new DataLoadSettings(shapesParameterGroup);
            // Both set records are read from the shapes reference with the same load settings;
            // Update uses only their Key.Id.
            _baseShapesSet = shapesReferenceGateway.GetRecord(_basicShapesSetGuid, shapesLoadSettings, false);
            _basicContainersSet = shapesReferenceGateway.GetRecord(_basicContainersSetGuid, shapesLoadSettings, false);
            // This link group supplies the table that AttachShapesSet queries and inserts into,
            // with MasterID holding the stencil id and SlaveID holding the set id.
            _stencilShapesLinkParameterGroup = ParameterGroupsGateway.GetParameterGroup(_stencilShapesLinkParameterGroupGuid, true, true, true, true);
        }

        /// <summary>
        /// For each stencil, the basic shapes set is linked first and the basic containers set
        /// second.
        /// </summary>
        protected override void Update(IEnumerable<ReferenceDataObject> objects)
        {
            foreach (ReferenceDataObject @object in objects)
            {
                AttachBaseShapesSet(@object);
                AttachBasicContainersSet(@object);
            }
        }

        private void AttachBasicContainersSet(ReferenceDataObject @object)
        {
            AttachShapesSet(@object, _basicContainersSet.Key.Id);
        }

        private void AttachShapesSet(ReferenceDataObject @object, int setId)
        {
            // Counts the link rows for this stencil and set pair; any count above zero means the
            // pair is already linked, so nothing is inserted.
            if (SelectQueryBuilder.Create(_stencilShapesLinkParameterGroup, Database)
                                  .WithTerm(LinkSystemFields.MasterID, "=", @object.Key.Id, LogicalOperatorType.And)
                                  .WithTerm(LinkSystemFields.SlaveID, "=", setId, LogicalOperatorType.And)
                                  .ExecuteInt(false) > 0)
            {
                return;
            }

            // Inserts one link row in which only MasterID and SlaveID are set.
            InsertQueryBuilder.Create(_stencilShapesLinkParameterGroup, Database)
                       .SetFieldValue(LinkSystemFields.MasterID, @object.Key.Id)
                       .SetFieldValue(LinkSystemFields.SlaveID, setId)
                       .ExecuteNonQuery();
        }

        private void AttachBaseShapesSet(ReferenceDataObject @object)
        {
            AttachShapesSet(@object, _baseShapesSet.Key.Id);
        }

        /// <summary>
        /// Only stencils of the stencil class qualify. GetClassId yields 0 when that class is
        /// absent from the stencil classes.
        /// </summary>
        protected override bool IsUpdateRequired(ReferenceDataObject obj)
        {
            return obj.ClassId == GetClassId(_stencilsReferenceClassesInfo, _stencilClassGuid);
        }

        protected override DataLoadSettings CreateDataLoadSettings()
        {
            // Loads only non-deleted records in Normal state, 500 per page; the base class moves
            // Offset forward between pages.
            return new DataLoadSettings(ParameterGroupsGateway.GetParameterGroups(new List<Guid> { _schemeStencilsParameterGroupGuid }, false, false, true, true, false))
            {
                Deleted = DeletedLoadSettings.NotLoad,
                States = new List<ReferenceDataObject.States> { ReferenceDataObject.States.Normal },
                PageSize = 500
            };
        }

        /// <summary>
        /// The base class reads this on every loop pass to fetch the next page of stencils.
        /// </summary>
        protected override ReferenceGateway TargetReferenceGateway
        {
            get { return _stencilsReferenceGateway; }
        }
    }
}
