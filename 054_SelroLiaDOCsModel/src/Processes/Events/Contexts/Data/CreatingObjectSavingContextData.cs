/*
 * Event data for saving an object that is being created; it copies the state data and requires the
 * object.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class CreatingObjectSavingContextData : StateContextData
	{
		public CreatingObjectSavingContextData()
		{
		}

		public CreatingObjectSavingContextData(StateContextData data, ReferenceObject creatingObject)
			: base(data)
		{
			CreatingObject = creatingObject ?? throw new ArgumentNullException(nameof(creatingObject));
		}

		[XmlIgnore]
		public ReferenceObject CreatingObject { get; }
	}
}
