/*
 * Resolves five parameters of a parameter group, each named by a fixed GUID, to their integer key
 * ids and exposes each id as a read-only property. The constructor looks up every GUID in the
 * group's parameter list and stores the key id in the inherited _parametersDictionary. It then
 * calls ValidateParameters, so the properties only read values fixed at construction.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
	internal class OptionRecordsDataContext : DataContextBase
	{
		public OptionRecordsDataContext(ParameterGroup optionRecordsGroup)
		{
			// A parameter missing from the group gives the default id 0 rather than an exception,
			// through the null-conditional and null-coalescing operators.
			_parametersDictionary = new System.Collections.Generic.Dictionary<System.Guid, int>
			{
				{ Parameters.LinkedObjectID, optionRecordsGroup.Parameters.Find(Parameters.LinkedObjectID)?.Key.Id ?? default },
				{ Parameters.ReferenceID, optionRecordsGroup.Parameters.Find(Parameters.ReferenceID)?.Key.Id ?? default },
				{ Parameters.ApplicabilityGroup, optionRecordsGroup.Parameters.Find(Parameters.ApplicabilityGroup)?.Key.Id ?? default },
				{ Parameters.OptionCodes, optionRecordsGroup.Parameters.Find(Parameters.OptionCodes)?.Key.Id ?? default },
				{ Parameters.OptionValueCodes, optionRecordsGroup.Parameters.Find(Parameters.OptionValueCodes)?.Key.Id ?? default }
			};
			ValidateParameters();
		}

		/// <summary>
		/// Each property indexes the dictionary with a key the constructor always adds, so the
		/// lookup cannot miss.
		/// </summary>
		public int LinkedObjectIDParameterId => _parametersDictionary[Parameters.LinkedObjectID];

		public int ReferenceIDParameterId => _parametersDictionary[Parameters.ReferenceID];

		public int ApplicabilityGroupParameterId => _parametersDictionary[Parameters.ApplicabilityGroup];

		public int OptionCodesParameterId => _parametersDictionary[Parameters.OptionCodes];

		public int OptionValueCodesParameterId => _parametersDictionary[Parameters.OptionValueCodes];

		private static class Parameters
		{
			public static readonly System.Guid LinkedObjectID = new("485a3d53-d4eb-468e-8a06-4a5a03e1471a");

			public static readonly System.Guid ReferenceID = new("0cd50647-c414-4cd1-9cc7-6a33574217d4");

			public static readonly System.Guid ApplicabilityGroup = new("39edce41-e796-4a37-8e1c-2b4ff81ae40b");

			public static readonly System.Guid OptionValueCodes = new("8e88290f-4417-4cfa-8b16-c89555fdf204");

			public static readonly System.Guid OptionCodes = new("9547b10c-673c-4e58-8276-0bc2499536a5");
		}
	}
}
