/*
 * Exposes the three ParametersWriter operations behind an interface, so callers can depend on
 * IParametersWriterWrapper instead of the static class. ParametersWriterWrapper is a single shared
 * instance that passes each call with unchanged arguments to the matching static method and adds
 * no state or checks of its own.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal interface IParametersWriterWrapper
	{
		void SaveNewParameterInfo(IParametersGateway parametersGateway, ParameterInfo parameterInfo);

		void SetQueryValues(FieldValuesQueryBuilder query, ParameterInfo parameterInfo, bool needRegenerate);

		void DeleteParameterInfo(IParametersGateway parametersGateway, ParameterGroup group, ParameterInfo parameterInfo);
	}

	/// <summary>
	/// The private constructor and static initializer make Instance the only object of this type.
	/// </summary>
	internal class ParametersWriterWrapper : IParametersWriterWrapper
	{
		#region Static fields

		private static readonly ParametersWriterWrapper _instance;

		#endregion

		#region Constructors

		static ParametersWriterWrapper()
		{
			_instance = new ParametersWriterWrapper();
		}

		private ParametersWriterWrapper()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the one instance created by the static constructor.
		/// </summary>
		public static ParametersWriterWrapper Instance
		{
			get
			{
				return _instance;
			}
		}

		#endregion

		#region Methods

		public void DeleteParameterInfo(IParametersGateway parametersGateway, ParameterGroup group, ParameterInfo parameterInfo)
		{
			ParametersWriter.DeleteParameterInfo(parametersGateway, group, parameterInfo);
		}

		public void SaveNewParameterInfo(IParametersGateway parametersGateway, ParameterInfo parameterInfo)
		{
			ParametersWriter.SaveNewParameterInfo(parametersGateway, parameterInfo);
		}

		public void SetQueryValues(FieldValuesQueryBuilder query, ParameterInfo parameterInfo, bool needRegenerate)
		{
			ParametersWriter.SetQueryValues(query, parameterInfo, needRegenerate);
		}

		#endregion
	}
}
