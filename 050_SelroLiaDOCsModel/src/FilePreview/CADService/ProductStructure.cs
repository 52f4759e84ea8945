/*
 * An immutable pair of object id and name; only code in this assembly can create one.
 */
using System;


namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	public class ProductStructure
	{
		internal ProductStructure(String objectId, String name)
		{
			ObjectId = objectId;
			Name = name;
		}

		public String ObjectId { get; }
		public String Name { get; }
	}
}
