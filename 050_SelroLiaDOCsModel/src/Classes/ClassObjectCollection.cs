/*
 * Holds class objects and adds a string lookup. The lookup tries a GUID first, then an id form
 * recognized by ClassObject.TryParseXmlId, and finally a case-insensitive name match, returning
 * the first match or null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Classes
{
	public class ClassObjectCollection : GuidDomainObjectCollection<ClassObject>
	{
		public ClassObjectCollection(ServerConnection connection, IEnumerable<ClassObject> collection)
			: base(connection, collection)
		{
		}

		public ClassObjectCollection(ServerConnection connection, IDictionary<int, ClassObject> collection)
			: base(connection, collection)
		{
		}

		public ClassObject Find(string className)
		{
			if (Guid.TryParse(className, out var g))
				return Find(g);

			if (ClassObject.TryParseXmlId(className, out var id, out var isClassName))
			{
				// An XML id that the parser flags as a class name gives null rather than falling
				// through to the name search.
				return isClassName ? null : Find(id);
			}

			return this.FirstOrDefault(c => string.Compare(c.Name, className, true) == 0);
		}
	}
}
