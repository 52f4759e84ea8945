/*
 * Exception carrying the storage name that was not found; the name is null when built without
 * arguments.
 */
using System;

namespace SelroLia.DOCs.FileServer.Contract
{
	public class StorageNotFoundException : Exception
	{
		public string StorageName { get; }

		public StorageNotFoundException()
		{
		}

		public StorageNotFoundException(string storageName)
		{
			StorageName = storageName;
		}
	}
}
