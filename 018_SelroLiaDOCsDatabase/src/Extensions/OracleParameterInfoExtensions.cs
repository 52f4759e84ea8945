using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class OracleParameterInfoExtensions
	{
		/// <summary>
		/// Проверяет, будет ли создавать для такого типа параметра CLOB-поле в Oracle
		/// </summary>
		public static bool IsClob( this ParameterInfo parameterInfo )
		{
			// Не строковый тип создает не CLOB-поле
			if ( !ParameterTypeInfo.IsString( parameterInfo.ParameterType ) )
				return false;

			// Специальный тип для текста всегда создает CLOB-поле
			if ( parameterInfo.ParameterType == ParameterTypeId.Text )
				return true;

			// Иначе проверяем длину параметра
			return ParameterTypeInfo.IsString( parameterInfo.ParameterType ) && parameterInfo.Length >= OracleExtensions.GetMaxSize( parameterInfo.ParameterType );
		}
	}
}
