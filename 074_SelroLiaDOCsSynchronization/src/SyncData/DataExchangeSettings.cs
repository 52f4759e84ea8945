using System.Collections.Generic;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Synchronization.SyncData
{
	/// <summary>
	/// Settings of one run of a data-exchange rule (MasterDataBindingExtensions.Run): the objects the
	/// run takes as its source, the objects the created ones are attached to (their parent), and named
	/// values such as "ConfigurationSettings", the configuration the target reference is opened in.
	/// </summary>
	public sealed class DataExchangeSettings
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly List<ReferenceObject> _objects = new List<ReferenceObject>();
		private readonly List<ReferenceObject> _attachToObjects = new List<ReferenceObject>();

		public ExchangeDataMode ExchangeDataMode { get; set; }

		/// <summary>
		/// Whether the run may take the given list of objects instead of reading its source itself.
		/// </summary>
		public bool AllowReferenceObjectProcessingList { get; set; }

		/// <summary>
		/// A named value of the run; null when it was not set.
		/// </summary>
		public object this[string name]
		{
			get => _values.TryGetValue(name, out var value) ? value : null;
			set => _values[name] = value;
		}

		/// <summary>
		/// Source objects, in the order they were added.
		/// </summary>
		public IReadOnlyList<ReferenceObject> Objects => _objects;

		/// <summary>
		/// Objects the created objects become children of.
		/// </summary>
		public IReadOnlyList<ReferenceObject> AttachToObjects => _attachToObjects;

		public void AddObject(ReferenceObject referenceObject)
		{
			_objects.Add(referenceObject);
		}

		public void AddAttachToObjects(ReferenceObject referenceObject)
		{
			_attachToObjects.Add(referenceObject);
		}
	}
}
