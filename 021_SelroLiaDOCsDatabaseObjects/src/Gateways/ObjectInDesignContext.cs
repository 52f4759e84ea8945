namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// An object together with the design context it belongs to.
	/// </summary>
	/// <typeparam name="TObject">Type of the object identifier.</typeparam>
	/// <typeparam name="TDesignContext">Type of the design context identifier.</typeparam>
	internal readonly struct ObjectInDesignContext<TObject, TDesignContext>
	{
		public ObjectInDesignContext(TObject objectId, TDesignContext designContext)
		{
			ObjectId = objectId;
			DesignContext = designContext;
		}

		public TObject ObjectId { get; }

		public TDesignContext DesignContext { get; }

		public override string ToString() => $"{ObjectId} ({DesignContext})";
	}
}
