/*
 * Loads the assembly named by the init arguments' module path, takes the first exported concrete
 * class that implements IFileConversionModule, creates it through its parameterless constructor
 * and initializes it. Modules that also implement ITFlexCadConversionModule get the richer
 * Initialize overloads with an integration rule. Any lookup or creation failure throws
 * InvalidOperationException, which Worker reports to the host.
 */
using System;
using System.Reflection;

using SelroLia.DOCs.FileConversionModule;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;
using SelroLia.DOCs.FileConversionShared.WorkerModels;

namespace SelroLia.DOCs.FileConversionWorker
{
	/// <summary>
	/// Фабрика конвертеров.
	/// </summary>
	internal static class ConversionModuleFactory
	{
		/// <summary>
		/// Создать модуль конвертации файла.
		/// </summary>
		public static IFileConversionModule Create(InitArgs parameters)
		{
			Type? conversionModuleType = null;
			Assembly assembly = Assembly.LoadFrom(parameters.ModulePath);
			Type[] exportedTypes = assembly.GetExportedTypes();
			Type conversionModule = typeof(IFileConversionModule);

			foreach (Type type in exportedTypes)
			{
				// Interfaces and abstract classes are skipped because they cannot be instantiated;
				// if several classes match, the order returned by GetExportedTypes decides which
				// one wins.
				if (type.IsClass && !type.IsAbstract && conversionModule.IsAssignableFrom(type))
				{
					conversionModuleType = type;
					break;
				}
			}

			// CreateInstance below looks the type up by FullName, so a type without one is treated
			// like no match.
			if (conversionModuleType is null || string.IsNullOrEmpty(conversionModuleType.FullName))
			{
				throw new InvalidOperationException("Class assignable from IFileConversionModule not found");
			}

			object? obj = assembly.CreateInstance(conversionModuleType.FullName);

			if (obj is null)
			{
				throw new InvalidOperationException("Instance creation error");
			}

			IFileConversionModule fileConversionModule = (IFileConversionModule)obj;

			if (fileConversionModule is not ITFlexCadConversionModule flexConverter)
			{
				fileConversionModule.Initialize(parameters.DocsClientRegistryKeyName);

				return fileConversionModule;
			}

			// A missing or unparseable rule falls back to Guid.Empty rather than failing creation.
			var integrationRule = Guid.TryParse(parameters.IntegrationRule, out var guid) ? guid : Guid.Empty;

			// If either version bound is given, the version-range overload is used; only when both
			// are empty does the obsolete PathInRegistry overload run.
			if (!string.IsNullOrEmpty(parameters.CADVersionFrom) || !string.IsNullOrEmpty(parameters.CADVersionTo))
			{
				flexConverter.Initialize(parameters.DocsClientRegistryKeyName,
					parameters.CADVersionFrom,
					parameters.CADVersionTo,
					integrationRule);
			}
			else
			{
				#pragma warning disable CS0612 // Тип или член устарел
				flexConverter.Initialize(parameters.DocsClientRegistryKeyName,
					parameters.PathInRegistry,
					integrationRule);
				#pragma warning restore CS0612 // Тип или член устарел
			}

			return fileConversionModule;
		}
	}
}
