/*
 * Loads a shape set record by Guid, along with the records retrieved under its id. It keeps the
 * set's Identifier and builds a Shape for each record. The set and its shapes both take their
 * Identifier from the parameter found in the main group by _identifierParameterGuid, so that
 * parameter must exist in the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
	internal class ShapesSet
	{
		private static readonly Guid _identifierParameterGuid = new Guid("fc12f482-fe0b-40dc-ab99-c27093c848bc");

		public static ShapesSet Load(Guid shapesSetGuid, ParameterGroup mainGroup, ReferenceGateway referenceGateway)
		{
			var identifierParameter = mainGroup.Parameters.Find(_identifierParameterGuid);
			var loadSettings = new DataLoadSettings(mainGroup);

			var shapesSet = referenceGateway.GetRecord(shapesSetGuid, loadSettings);
			var shapes = referenceGateway.GetReferenceData(loadSettings, shapesSet.Key.Id, 0);

			return new ShapesSet(shapesSet, shapes, identifierParameter.Key.Id);
		}

		private ShapesSet(ReferenceDataObject shapesSet, IEnumerable<ReferenceDataObject> shapes, int identifierParameterId)
		{
			var identifier = shapesSet.Parameters.FirstOrDefault(t => t.ParameterId == identifierParameterId);
			Identifier = identifier?.Value?.ToString();

			// A null shape list becomes an empty one, so Shapes is never null.
			if (shapes == null)
				shapes = Array.Empty<ReferenceDataObject>();

			Shapes = shapes.Select(t => new Shape(t, identifierParameterId)).ToArray();
		}

		public string Identifier { get; }
		public IReadOnlyCollection<Shape> Shapes { get; }
	}
}
