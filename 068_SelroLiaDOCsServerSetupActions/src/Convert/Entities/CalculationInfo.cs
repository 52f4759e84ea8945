/*
 * Holds the calculation settings read from one column's embedded XML. ParserBaseWithParameters
 * fills every property from same-named source attributes and writes them out as CalculationInfo
 * attributes, some of them renamed.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class CalculationInfo
	{
		public string MacrosGuid
		{
			get;
			set;
		}

		public string MacrosMethod
		{
			get;
			set;
		}

		public string Formula
		{
			get;
			set;
		}

		public string PathStr
		{
			get;
			set;
		}

		public string SplitStr
		{
			get;
			set;
		}

		public string LinkGuid
		{
			get;
			set;
		}

		public string LinkFilterStr
		{
			get;
			set;
		}

		public string LinkParameterStr
		{
			get;
			set;
		}

		public string CalculationType
		{
			get;
			set;
		}

		public string ParameterSet
		{
			get;
			set;
		}
	}
}
