using System;
using System.Globalization;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Объект чертежа, найденный в документе CAD: its description (<see cref="CADObjectInfo"/>)
	/// and the data provider of the document it was found in, through which its property values
	/// are read back from the same document.
	/// </summary>
	[Serializable]
	public class CADObject : SelroLia.DOCs.Model.FilePreview.CADInteraction.CADObject
	{
		/// <summary>
		/// The provider is a live connection to the document and is not serialized; a deserialized
		/// object keeps the property values its description holds.
		/// </summary>
		[NonSerialized]
		private readonly ICadDocumentDataProvider _dataProvider;

		public CADObject(CADObjectInfo info, ICadDocumentDataProvider dataProvider)
		{
			CADObjectInfo = info ?? throw new ArgumentNullException(nameof(info));
			_dataProvider = dataProvider;

			ID = (uint)info.ObjectId;
			Name = info.ObjectName;
			DisplayName = info.DisplayName;
			CADType = info.SubType;
		}

		/// <summary> Описание объекта: документ, строка поиска, тип и свойства. </summary>
		public CADObjectInfo CADObjectInfo { get; }

		/// <summary>
		/// The property as the document holds it now; without a provider, as the object's
		/// description holds it.
		/// </summary>
		public CADObjectPropertyInfo GetPropertyInfo(CADObjectPropertyInfo propertyInfo)
		{
			if (propertyInfo == null)
				throw new ArgumentNullException(nameof(propertyInfo));

			return _dataProvider != null ? _dataProvider.GetCadObjectProperty(CADObjectInfo, propertyInfo) : propertyInfo;
		}

		public int GetIntPropertyValue(CADObjectPropertyInfo propertyInfo)
		{
			return Convert.ToInt32(GetPropertyInfo(propertyInfo).Value, CultureInfo.InvariantCulture);
		}

		public double GetDoublePropertyValue(CADObjectPropertyInfo propertyInfo)
		{
			return Convert.ToDouble(GetPropertyInfo(propertyInfo).Value, CultureInfo.InvariantCulture);
		}

		public string GetStringPropertyValue(CADObjectPropertyInfo propertyInfo)
		{
			return Convert.ToString(GetPropertyInfo(propertyInfo).Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The property's value as the client reads it (<see cref="PluginLibrary.ClientContext"/>);
		/// false, with no value, for a property the object does not have.
		/// </summary>
		public bool GetPropertyValue(CADObjectPropertyInfo propertyInfo, out object result)
		{
			if (propertyInfo == null)
			{
				result = null;
				return false;
			}

			result = PluginLibrary.ClientContext.Value.GetPropertyValue(this, propertyInfo);
			return true;
		}
	}
}
