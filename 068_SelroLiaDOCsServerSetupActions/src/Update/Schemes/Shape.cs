/*
 * Holds one shape record's Guid and its Identifier, which is the text of the parameter with the
 * given id, or null if that parameter is absent.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
	internal class Shape
	{
		public Shape(ReferenceDataObject shape, int identifierParameterId)
		{
			Guid = shape.Key.Guid;

			var identifier = shape.Parameters.FirstOrDefault(t => t.ParameterId == identifierParameterId);
			Identifier = identifier?.Value?.ToString();
		}

		public Guid Guid { get; }
		public string Identifier { get; }
	}
}
