/*
 * Holds one product's Guid, id, parent id and order, with lists of linked Children and Parents
 * that callers fill in to form a hierarchy.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	internal class ProductData
	{
		/// <summary>
		/// Rejects an empty Guid, an id of 0 or an order of 0. ParentId is not checked, so 0 is
		/// accepted.
		/// </summary>
		public ProductData(
			Guid guid,
			int id,
			int parentId,
			int order)
		{
			if(guid == Guid.Empty)
			{
				throw new ArgumentException("guid");
			}

			if(id == 0)
			{
				throw new ArgumentException("id");
			}
			
			if(order == 0)
			{
				throw new ArgumentException("order");
			}

			Guid = guid;
			Id = id;
			ParentId = parentId;
			Order = order;
		}

		public int Id { get; }

		public Guid Guid { get; }

		public int ParentId { get; }

		public int Order { get; }

		public List<ProductData> Children { get; } = new List<ProductData>();

		public List<ProductData> Parents { get; } = new List<ProductData>();
	}
}
