/*
 * Builds the visual parts of a network graph on a scheme: circular ellipse shapes for vertices and
 * polyline connectors for dependencies. Each new item is registered with the save service right
 * after creation, before its properties are set, so the edits are made in edit mode and saved with
 * the rest of the set.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Schemes;
using SelroLia.DOCs.Model.Schemes.Common;
using SelroLia.DOCs.Model.Schemes.Scheme;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal class SchemeObjecelreRio : ISchemeObjecelreRio
	{
		private static readonly Guid SchemeDescriptionToSchemeRelation = new Guid("f64a2b2b-fccf-41e5-8384-b998ad937dff");
		/// <summary>
		/// Guid объекта "Схема"
		/// </summary>
		private static readonly Guid SchemeDescriptionObjectGuid = new Guid("b55e30f5-c54b-464b-9269-c5daba438aaa");
		/// <summary>
		/// Guid фигуры "эллипс"
		/// </summary>
		private static readonly Guid EllipseGuid = new Guid("d4f4d281-41d9-48d0-9e80-b07267c24cbf");

		private readonly ServerConnection _connection;
		private readonly ISaveService _saveService;

		public SchemeObjecelreRio(ServerConnection connection, ISaveService saveService)
		{
			_connection = connection;
			_saveService = saveService;
		}

		public ISchemeConnector CreateConnector(IScheme scheme, Guid parent, Guid child, int color, ITechnologyElementDependency dependency)
		{
			ISchemeConnector connector = scheme.AddConnector();
			_saveService.Add(connector);
			connector.BeginItem = parent;
			connector.EndItem = child;
			connector.StrokeColor = color;
			connector.ConnectorType = ConnectorType.Polyline;
			connector.BeginItemPointIndex = 1;
			connector.EndItemPointIndex = 3;

			// A start-to-finish dependency with a delay below 0.0001, including any negative
			// delay, is drawn dashed with a 9-on, 4-off pattern. Every other connector stays
			// solid.
			if (dependency.Type == DependencyType.StartToFinish && dependency.Delay < 0.0001)
			{
				connector.StrokeDashArray = new List<double> { 9, 4 };
			}

			connector.MappedReferenceObject = dependency.Guid;
			return connector;
		}

		public ISchemeShape CreateShape(IScheme scheme, int x, int y, int width, string content, Guid mappedReferenceObject)
		{
			ISchemeShape shape = scheme.AddShape();
			_saveService.Add(shape);
			shape.ShapeDescription = EllipseGuid;
			shape.Position = new Point(x, y);
			shape.Width = width;
			// Height equals width, so the ellipse is a circle whose diameter is the given width.
			shape.Height = width;
			shape.Content = content;
			shape.MappedReferenceObject = mappedReferenceObject;
			return shape;
		}
	}
}
