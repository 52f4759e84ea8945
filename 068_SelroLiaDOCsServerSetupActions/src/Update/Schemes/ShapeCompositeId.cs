/*
 * Splits an id at dots and succeeds only when there are exactly two parts. For example, "a.b"
 * gives "a" and "b", and "a." gives "a" and "". Input such as "a.b.c", or empty input, returns
 * false with null outputs.
 */
using System;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.Schemes
{
	internal static class ShapeCompositeId
	{
		public static bool TryParse(string id, out string shapeSetId, out string shapeId)
		{
			try
			{
				if (!String.IsNullOrEmpty(id))
				{
					string[] idParts = id.Split('.');

					if (idParts.Length == 2)
					{
						shapeSetId = idParts[0];
						shapeId = idParts[1];
						return true;
					}
				}
			}
			catch (Exception)
			{
			}

			shapeSetId = null;
			shapeId = null;

			return false;
		}
	}
}
