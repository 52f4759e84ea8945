using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Filters;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Parsers;
using SelroLia.DOCs.References.Nomenclature.OptionRecords;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators
{
	public static class OptionRecordsCreator
	{
		/// <summary> 
		/// Разделитель для конструирования строк с кодами.
		/// </summary>
		private static readonly char _splitter = char.Parse("\u001F");

		/// <summary>
		/// Создает объекты из фильтра по опциям.
		/// </summary>
		/// <param name="applicabilityObject">Объект применяемости.</param>
		/// <param name="optionsFilter">Фильтр по опциям.</param>
		/// <param name="cancellationToken">Токен для отмены работы метода.</param>
		/// <returns>Объекты типа OptionRecords, созданные из фильтра по опциям.</returns>
		public static async Task<List<ReferenceObject>> CreateOptionRecords(IntervalReferenceObject applicabilityObject, OptionsFilter optionsFilter, CancellationToken cancellationToken)
		{
			// A null filter or applicability object yields an empty list, and nothing is reloaded
			// or created.
			if (optionsFilter is null || applicabilityObject is null)
			{
				return new List<ReferenceObject>();
			}
			// The option records list is reloaded before new list objects are added to it, so the
			// new records join its current server state.
			await applicabilityObject.OptionRecordsObjectList.Objects.ReloadAsync(cancellationToken).ConfigureAwait(false);
			var optionFilterParser = new OptionFilterParser(optionsFilter);
			var optionRecords = new List<ReferenceObject>();
			// Each conjunction of the filter's normal form becomes one stored record. A filter "(A
			// or B) and C" gives two records: "A and C" and "B and C".
			foreach (var optionRecordCodes in optionFilterParser.GetOptionValueCodesCollection())
			{
				// The record is created in the applicability object's option records list and
				// takes its linked object, reference and applicability group, so it belongs to the
				// same owner.
				var newOptionRecord = applicabilityObject.CreateListObject(IntervalReferenceObject.RelationKeys.OptionRecordsList) as OptionRecordsReferenceObject;
				newOptionRecord.LinkedObjectID.Value = applicabilityObject.LinkedObjectID.Value;
				newOptionRecord.ReferenceID.Value = applicabilityObject.ReferenceID.Value;
				newOptionRecord.ApplicabilityGroup = applicabilityObject.ApplicabilityGroup;
				// OptionValueCodes gets the value codes of the conjunction; OptionCodes gets the
				// codes of the options those values belong to.
				newOptionRecord.OptionValueCodes.Value = GenerateCodeString(optionRecordCodes);
				newOptionRecord.OptionCodes.Value = GenerateOptionValueCodeString(optionRecordCodes, applicabilityObject.Reference.Connection);
				// Each record is saved before the next one is built; a cancellation partway leaves
				// the records saved so far.
				await newOptionRecord.EndChangesAsync(cancellationToken).ConfigureAwait(false);
				optionRecords.Add(newOptionRecord);
			}
			return optionRecords;
		}

		/// <summary>
		/// Генерация строки
		/// </summary>
		/// <param name="codes">Коллекция id опций</param>
		/// <returns>гененрируемая строка</returns>
		private static string GenerateCodeString(List<string> codes)
		{
			var stringBuilder = new StringBuilder();
			foreach (var code in codes)
			{
				stringBuilder.Append(code.Replace(OptionFilterParser.LogicalNotSymbol, '!') + _splitter);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Генерация строки с OptionValueCode
		/// </summary>
		/// <param name="optionValueCodes">Коллекция id опций</param>
		/// <param name="connection">соединение с сервером</param>
		/// <returns>сгененрированная строка</returns>
		private static string GenerateOptionValueCodeString(List<string> optionValueCodes, ServerConnection connection)
		{
			optionValueCodes = PrepareOptionValueCodes(optionValueCodes);
			// This scans every product option value per record. Negated codes are matched by their
			// bare code, and Distinct makes two values of one option give that option's code once.
			var optionCodes = connection.References.ProductOptionValues.Objects.AsList
				.Where(v => optionValueCodes.Contains(v.Code))
				.Select(v => v.Option.Code)
				.Distinct()
				.ToList();
			// When no value code matches a known option value, the field is set to an empty
			// string.
			if (optionCodes.IsNullOrEmpty())
			{
				return string.Empty;
			}
			return GenerateCodeString(optionCodes);
		}

		/// <summary>
		/// Удаляем из кода OptionValue символ !, чтобы получить нужный Option.
		/// </summary>
		/// <param name="optionValueCodes">Коллекция кодов OptionValue.</param>
		private static List<string> PrepareOptionValueCodes(List<string> optionValueCodes)
		{
			var modifiedOptionValueCodes = new List<string>();
			foreach (var optionValueCode in optionValueCodes)
			{
				// Every not symbol is removed, so a negated value resolves to the same option as
				// the plain value.
				modifiedOptionValueCodes.Add(optionValueCode.Replace($"{OptionFilterParser.LogicalNotSymbol}", string.Empty));
			}
			return modifiedOptionValueCodes;
		}
	}
}
