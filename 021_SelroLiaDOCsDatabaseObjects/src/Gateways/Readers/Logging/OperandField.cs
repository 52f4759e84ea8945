using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Представляет поле в выражении запроса.
	/// </summary>
	internal sealed class OperandField
	{
		public OperandField(string field, string alias, ParameterTypeId parameterType)
		{
			// Field is expected to be already qualified with the alias, for example
			// "lg.EventTime", which WithAlias then detects.
			Field = field;

			// An empty alias is left as null, so WithAlias returns false rather than matching a
			// bare "." prefix.
			if (!String.IsNullOrEmpty(alias))
			{
				Alias = alias;
			}

			ParameterType = parameterType;
		}

		/// <summary>
		/// Возвращает или задает имя поля в таблице.
		/// </summary>
		public string Field { get; set; }

		/// <summary>
		/// Возвращает или задает псевдоним таблицы.
		/// </summary>
		public string Alias { get; set; }

		/// <summary>
		/// Возвращает или задает тип параметра.
		/// </summary>
		public ParameterTypeId ParameterType { get; set; }

		/// <summary>
		/// Возвращает значение, определяющее использован ли псевдоним в выражении запроса.
		/// </summary>
		/// <returns><see langword="true"/> - псевдоним использован; в противном случае <see langword="false"/>.</returns>
		public bool WithAlias => Alias != null && (Field.StartsWith($"[{Alias}].") || Field.StartsWith($"\"{Alias}\".") || Field.StartsWith($"{Alias}."));
	}
}
