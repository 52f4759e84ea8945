/*
 * Migrates shape templates from a text reference of the form "setId.shapeId" to the Guid of the
 * matching shape. Initialize loads the stencils group, its gateway and classes, and the basic
 * shapes set. These fields stay null until it runs, and TargetReferenceGateway, IsUpdateRequired
 * and Update all depend on them. Update then looks up the old and new template parameters and
 * issues one database update for each template whose old value names a shape in the basic set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
	public class SetShapeGuidToShapeTemplateAction : SetDefaultShapeObjectsBaseAction
	{
		private readonly Guid _schemeStencilsParameterGroupGuid = new Guid("a7221f33-3a11-4a89-b788-e8c7b7877842");
		private readonly Guid _shapesParameterGroupGuid = new Guid("7d49104d-5ce9-45a6-8571-7da72af40de1");
		private readonly Guid _basicShapesSetGuid = new Guid("c074775a-9a4c-47be-93f3-abe65e242f44");

		private readonly Guid _shapeTemplateParameterGroupGuid = new Guid("82c4634c-f81a-4aeb-94e6-317971b60baf");
		private readonly Guid _shapeTemplateClassGuid = new Guid("21d96a69-b149-4f79-9498-daabad023207");
		private readonly Guid _oldShapeTemplateParameterGuid = new Guid("a7206bb8-4990-43a3-893b-2775153c1bbe");
		private readonly Guid _newShapeTemplateParameterGuid = new Guid("ab22777d-eccb-446e-9e6c-c01d20774276");

		private ParameterGroup _stencilsParameterGroup;
		private ReferenceGateway _stencilsReferenceGateway;
		private ReferenceClassesInfo _stencilsReferenceClassesInfo;

		private ShapesSet _basicShapesSet;

		protected override void Initialize()
		{
			_stencilsParameterGroup = ParameterGroupsGateway.GetParameterGroup(_schemeStencilsParameterGroupGuid, true);
			_stencilsReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, _stencilsParameterGroup);
			_stencilsReferenceClassesInfo = ClassesGateway.GetReferenceClasses(_stencilsParameterGroup.Key.Id);

			var shapesParameterGroup = ParameterGroupsGateway.GetParameterGroup(_shapesParameterGroupGuid, true, true, true);
			var shapesReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, shapesParameterGroup);
			_basicShapesSet = ShapesSet.Load(_basicShapesSetGuid, shapesParameterGroup, shapesReferenceGateway);
		}

		protected override DataLoadSettings CreateDataLoadSettings()
		{
			// Both the stencils group and the shape template group are loaded, so each object
			// carries the template parameters that Update reads.
			var ids = new List<Guid>
			{
				_schemeStencilsParameterGroupGuid,
				_shapeTemplateParameterGroupGuid
			};
			
			// Deleted objects are excluded and only Normal and Prototype states are loaded, in pages
			// of 500.
			return new DataLoadSettings(ParameterGroupsGateway.GetParameterGroups(ids, true, false))
			{
				Deleted = DeletedLoadSettings.NotLoad,
				States = new List<ReferenceDataObject.States>
				{
					ReferenceDataObject.States.Normal,
					ReferenceDataObject.States.Prototype
				},
				PageSize = 500
			};
		}

		protected override ReferenceGateway TargetReferenceGateway => _stencilsReferenceGateway;

		protected override void Update(IEnumerable<ReferenceDataObject> objects)
		{
			var shapeTemplateGroup = ParameterGroupsGateway.GetParameterGroup(_shapeTemplateParameterGroupGuid, true);

			var oldShapeParameterInfo = shapeTemplateGroup.Parameters.FirstOrDefault(t => t.Key.Guid == _oldShapeTemplateParameterGuid);
			// Without the old parameter there is nothing to convert, so Update returns and changes
			// nothing. The new parameter, by contrast, is required, and if it is missing an
			// exception is thrown.
			if (oldShapeParameterInfo == null)
				return;

			var newShapeParameterInfo = shapeTemplateGroup.Parameters.FirstOrDefault(t => t.Key.Guid == _newShapeTemplateParameterGuid);
			if (newShapeParameterInfo == null)
				throw new InvalidOperationException($"Parameter '{_newShapeTemplateParameterGuid}' not found");

			foreach (var shapeTemplate in objects)
			{
				// The old value is used only if it is a string; any other type gives null and the
				// object is skipped.
				string oldShapeId = shapeTemplate.Parameters.FirstOrDefault(t => t.ParameterId == oldShapeParameterInfo.Key.Id)?.Value as string;
				// Set identifiers are compared with ordinal, case-sensitive string.Equals. For
				// example, "basic.rect" with a set Identifier of "basic" and a shape Identifier of
				// "rect" sets the new parameter to that shape's Guid.
				if (oldShapeId != null && ShapeCompositeId.TryParse(oldShapeId, out var shapeSetId, out var shapeId) && string.Equals(shapeSetId, _basicShapesSet.Identifier))
				{
					var shape = _basicShapesSet.Shapes.FirstOrDefault(t => string.Equals(shapeId, t.Identifier));
					if (shape != null)
					{
						var newShape = shapeTemplate.Parameters.FirstOrDefault(t => t.ParameterId == newShapeParameterInfo.Key.Id);
						// Objects with no value entry for the new parameter are skipped rather
						// than given one.
						if (newShape == null)
							continue;

						// Writes straight to the table of the shape template group, keyed by the
						// object's Id, with one statement per matched object. The loaded object
						// itself is left unchanged.
						UpdateQueryBuilder.Create(shapeTemplateGroup, Database)
							.SetFieldValue(newShapeParameterInfo, Database.Escape(shape.Guid))
							.WithTerm(Database.Naming.GetFieldName(SystemFields.Id), "=", shapeTemplate.Key.Id)
							.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Selects objects whose class id matches the shape template class, as resolved among the
		/// stencils reference classes.
		/// </summary>
		protected override bool IsUpdateRequired(ReferenceDataObject obj) => obj.ClassId == GetClassId(_stencilsReferenceClassesInfo, _shapeTemplateClassGuid);
	}
}
