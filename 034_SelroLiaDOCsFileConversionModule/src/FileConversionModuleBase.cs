using System;
using System.Collections.Generic;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCadBase
{
	/// <summary>
	/// Derived modules implement CanConvertCore and ConvertCore. The base adds the default format,
	/// the integration rule and the API lifetime. An instance is expected to be initialized before
	/// conversion and disposed once afterwards.
	/// </summary>
	public abstract class FileConversionModuleBase : ITFlexCadConversionModule, IDisposable
	{
		protected const string DefaultConversionFormat = "grb";

		private Guid _integrationRule = Guid.Empty;

		private bool _disposed;

		public abstract bool EnablePdmFramework { get; }

		protected abstract bool CanConvertCore(string convertibleFile, string conversionFormat, string prototypeFile);

		protected abstract ICollection<string> ConvertCore(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameter, string prototypeFile);

		/// <summary>
		/// Конвертирует файл.
		/// </summary>
		/// <param name="convertibleFile">Путь к конвертируемому файлу.</param>
		/// <param name="saveFolder">Путь к папке, в которую нужно сохранить результирующие файлы.</param>
		/// <param name="fileName">Новое имя конвертируемого файла (без расширения).</param>
		/// <param name="conversionParameters">Параметры конвертирования.</param>
		/// <returns>Имена результирующих файлов.</returns>
		public ICollection<string> Convert(string convertibleFile, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters)
		{
			// The rule is written to the global application settings before every conversion
			// rather than once at initialization. Guid.Empty means no rule, and then whatever
			// profile is already set stays in force.
			if (_integrationRule != Guid.Empty)
				Application.Settings.DOCs.RelationsProfile = _integrationRule.ToString();

			// The caller gives no format here, so "grb" is used, with no prototype.
			return ConvertCore(convertibleFile, DefaultConversionFormat, saveFolder, fileName, conversionParameters, null);
		}

		/// <summary>
		/// Конвертирует файл.
		/// </summary>
		/// <param name="convertibleFile">Путь к конвертируемому файлу.</param>
		/// <param name="conversionFormat">Формат конвертирования. Например "grb".</param>
		/// <param name="saveFolder">Путь к папке, в которую нужно сохранить результирующие файлы.</param>
		/// <param name="fileName">Новое имя конвертируемого файла (без расширения).</param>
		/// <param name="conversionParameters">Параметры конвертирования.</param>
		/// <returns>Имена результирующих файлов.</returns>
		public ICollection<string> Convert(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters)
		{
			if (_integrationRule != Guid.Empty)
				Application.Settings.DOCs.RelationsProfile = _integrationRule.ToString();

			return ConvertCore(convertibleFile, conversionFormat, saveFolder, fileName, conversionParameters, null);
		}

		/// <summary>
		/// Конвертирует файл, сохраняя указанные параметры из прототипа.
		/// </summary>
		/// <param name="convertibleFile">Путь к конвертируемому файлу.</param>
		/// <param name="conversionFormat">Формат конвертирования. Например "grb".</param>
		/// <param name="saveFolder">Путь к папке, в которую нужно сохранить результирующие файлы.</param>
		/// <param name="fileName">Новое имя конвертируемого файла (без расширения).</param>
		/// <param name="conversionParameters">Параметры конвертирования.</param>
		/// <param name="prototypeFile">Путь к прототипу, из которого будут браться параметры из <paramref name="conversionParameters"/>.</param>
		/// <returns>Имена результирующих файлов.</returns>
		public ICollection<string> Convert(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters, string prototypeFile)
		{
			if (_integrationRule != Guid.Empty)
				Application.Settings.DOCs.RelationsProfile = _integrationRule.ToString();

			return ConvertCore(convertibleFile, conversionFormat, saveFolder, fileName, conversionParameters, prototypeFile);
		}

		/// <summary>
		/// Проверяет, можно ли выполнить конвертирование файла.
		/// </summary>
		/// <param name="convertibleFile">Путь к конвертируемому файлу.</param>
		/// <param name="conversionFormat">Формат конвертирования. Например "grb".</param>
		public bool CanConvert(string convertibleFile, string conversionFormat)
		{
			// A null prototype means the check runs without one.
			return CanConvertCore(convertibleFile, conversionFormat, null);
		}

		/// <summary>
		/// Проверяет, можно ли выполнить конвертирование файла.
		/// </summary>
		/// <param name="convertibleFile">Путь к конвертируемому файлу.</param>
		/// <param name="conversionFormat">Формат конвертирования. Например "grb".</param>
		/// <param name="prototypeFile">Путь к прототипу.</param>
		public bool CanConvert(string convertibleFile, string conversionFormat, string prototypeFile)
		{
			return CanConvertCore(convertibleFile, conversionFormat, prototypeFile);
		}

		/// <summary>
		/// Проводит инициализацию модуля конвертирования (подготовка API, настройка на конкретное приложение и версию).
		/// </summary>
		/// <param name="docsClientRegistryKeyName">Ключ реестра установленного ТФЛЕКС ПЛМ Клиент. Необходим только при включенном режиме PDM.</param>
		public void Initialize(string docsClientRegistryKeyName)
		{
			// Without PDM mode the client key is replaced by an empty string, so a key passed by
			// the caller is ignored.
			docsClientRegistryKeyName = EnablePdmFramework ? docsClientRegistryKeyName : String.Empty;

			// This overload never touches _integrationRule, so a rule stored by an earlier call to
			// another overload still applies.
			ApiLoader.Initialize(docsClientRegistryKeyName, String.Empty, null);
		}

		/// <summary>
		/// Проводит инициализацию модуля конвертирования (подготовка API, настройка на конкретное приложение и версию).
		/// </summary>
		/// <param name="docsClientRegistryKeyName">Ключ реестра установленного ТФЛЕКС ПЛМ Клиент. Необходим только при включенном режиме PDM.</param>
		/// <param name="pathToRegistry">Путь к реестру ТФЛЕКС CAD.</param>
		/// <param name="integrationRule">GUID правила интеграции.</param>
		public void Initialize(string docsClientRegistryKeyName, string pathToRegistry, Guid integrationRule)
		{
			// The rule is stored before the API loads, so it stays set even if
			// ApiLoader.Initialize throws.
			_integrationRule = integrationRule;
			docsClientRegistryKeyName = EnablePdmFramework ? docsClientRegistryKeyName : String.Empty;

			ApiLoader.Initialize(docsClientRegistryKeyName, pathToRegistry, null);
		}

		/// <summary>
		/// Проводит инициализацию модуля конвертирования (подготовка API, настройка на конкретное приложение и версию).
		/// </summary>
		/// <param name="docsClientRegistryKeyName">Ключ реестра установленного ТФЛЕКС ПЛМ Клиент. Необходим только при включенном режиме PDM.</param>
		/// <param name="versionFrom">Минимальная поддерживаемая версия.</param>
		/// <param name="versionTo">Максимальная поддерживаемая версия.</param>
		/// <param name="integrationRule">GUID правила интеграции.</param>
		public void Initialize(string docsClientRegistryKeyName, string versionFrom, string versionTo, Guid integrationRule)
		{
			_integrationRule = integrationRule;
			docsClientRegistryKeyName = EnablePdmFramework ? docsClientRegistryKeyName : String.Empty;

			// The bounds are passed to CadVersionRange exactly as the caller supplied them, and
			// the registry path is left empty.
			ApiLoader.Initialize(docsClientRegistryKeyName, String.Empty, new CadVersionRange(versionFrom, versionTo));
		}

		/// <summary>
		/// Освобождает занятые ресурсы.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalize this object, including through a finalizer a
			// derived class may declare.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Освобождает неуправляемые ресурсы и при необходимости освобождает управляемые ресурсы.
		/// </summary>
		/// <param name="disposing">Освобождать только неуправляемые ресурсы или нет.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			// The API is released whatever the value of disposing. The _disposed flag makes sure
			// Terminate runs at most once per instance.
			ApiLoader.Terminate();

			_disposed = true;
		}
	}
}
