/*
 * Carries the parameters of one data transfer run: the context, the transfer object, optional
 * extended properties and a list-processing flag.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange
{
	public sealed class DataTransferRunSettings
	{
		internal DataTransferRunSettings(
			MacroContext context,
			ReferenceObject dataTransferObject,
			Dictionary<string, object> extendedProperties,
			bool allowProcessingList)
		{
			Context = context ?? throw new ArgumentNullException(nameof(context));
			// Both the context and the transfer object are required, which keeps ToString from
			// failing on a null object.
			DataTransferObject = dataTransferObject ?? throw new ArgumentNullException(nameof(dataTransferObject));
			// Extended properties may be null and are kept by reference.
			ExtendedProperties = extendedProperties;
			AllowProcessingList = allowProcessingList;
		}

		public MacroContext Context { get; }

		public ReferenceObject DataTransferObject { get; }

		public Dictionary<string, object> ExtendedProperties { get; }

		public bool AllowProcessingList { get; }

		public override string ToString()
		{
			return DataTransferObject.ToString();
		}
	}
}
