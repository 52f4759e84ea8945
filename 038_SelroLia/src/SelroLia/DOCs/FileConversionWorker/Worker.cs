/*
 * Runs as a child process that talks to its host over standard input and output, one line per
 * message, and writes every reply as a serialized WorkerResponse. Main announces startup, reads
 * one line of init arguments, validates the module path, optionally prepares the PDM library and
 * builds the module through ConversionModuleFactory. It then treats each further input line as
 * either the exit command or a serialized ConversionParameters request handled by RunConvert. Each
 * startup error reply ends the process. When input ends or exit arrives, the module is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SelroLia.DOCs.FileConversionModule;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;
using SelroLia.DOCs.FileConversionShared.Serializers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using SelroLia.DOCs.FileConversionWorker.Properties;

namespace SelroLia.DOCs.FileConversionWorker
{
	/// <summary>
	/// Рабочий процесс.
	/// </summary>
	internal static class Worker
	{
		/// <summary>
		/// Точка входа в приложение.
		/// </summary>
		[STAThread]
		internal static void Main(string[] args)
		{
			// The startup reply is written before any read, so the host can wait for it before
			// sending the init line.
			WriteResponse(true, Resource.Worker_StartupMessage, new List<string>());

			string? initArgs = Console.ReadLine();

			if (string.IsNullOrEmpty(initArgs))
			{
				WriteResponse(false, Resource.Worker_EmptyInitArgsError, new List<string>());
				return;
			}

			InitArgs? parameters = ConversionSerializationService.Deserialize<InitArgs>(initArgs);

			if (parameters is null)
			{
				WriteResponse(false, Resource.Worker_InitArgsDeserializeError, new List<string>());
				return;
			}

			if (string.IsNullOrEmpty(parameters.ModulePath))
			{
				WriteResponse(false, Resource.Worker_MissingModulePathError, new List<string>());
				return;
			}

			if (!File.Exists(parameters.ModulePath))
			{
				WriteResponse(false, string.Format(Resource.Worker_ModuleNotFoundError, parameters.ModulePath), new List<string>());
				return;
			}

			IFileConversionModule converter;

			try
			{
				// The PDM library is prepared only when both the registry key name and the server
				// connection are set; its returned flag is not checked, so module creation goes
				// ahead either way.
				if (!string.IsNullOrEmpty(parameters.DocsClientRegistryKeyName)
					&& !string.IsNullOrEmpty(parameters.ServerConnection))
				{
					var pdmFrameworkLibInitializer = new PdmFrameworkLibInitializer();

					pdmFrameworkLibInitializer.Initialize(parameters.DocsClientRegistryKeyName, parameters.ServerConnection);
				}

				// Exceptions from assembly loading, instantiation or the module's Initialize are
				// caught here and reported with their message, ending the worker.
				converter = ConversionModuleFactory.Create(parameters);
			}
			catch (Exception exception)
			{
				WriteResponse(false, string.Format(Resource.Worker_CreateModuleError, exception.Message), new List<string>());
				return;
			}

			WriteResponse(true, Resource.Worker_InitializationComplete, new List<string>());

			string? request;

			// ReadLine returns null once the host closes input, which ends the loop just like the
			// exit command.
			while ((request = Console.ReadLine()) is not null)
			{
				// The exit command matches after trimming and ignoring case, so " EXIT " also
				// stops the worker.
				if (string.Equals(request.Trim(), WorkerCommands.Exit, StringComparison.OrdinalIgnoreCase))
				{
					break;
				}

				// A failing request is answered with a failure reply and the loop keeps serving
				// later requests.
				try
				{
					RunConvert(request, converter);
				}
				catch (Exception exception)
				{
					WriteResponse(false, exception.Message, new List<string>());
				}
			}

			converter.Dispose();
			// The exit code is 0 regardless of how many requests failed; outcomes are reported
			// only through the replies.
			Environment.Exit(0);
		}

		/// <summary>
		/// Answers one request with one reply: a failure reply when parameters don't deserialize or
		/// the format is unsupported, otherwise a success reply listing the produced files.
		/// Exceptions propagate to Main's loop.
		/// </summary>
		private static void RunConvert(string request, IFileConversionModule fileConversionModule)
		{
			ConversionParameters? parameters = ConversionSerializationService.Deserialize<ConversionParameters>(request);

			if (parameters is null)
			{
				WriteResponse(false, Resource.Worker_DeserializeParamsError, new List<string>());
				return;
			}

			ICollection<string> resultFiles;

			// The prototype-aware overloads are used only when the module supports them and a
			// prototype file is given; otherwise the plain interface methods run.
			if (fileConversionModule is ITFlexCadConversionModule flexConverter
				&& !string.IsNullOrEmpty(parameters.PrototypeFile))
			{
				if (!(flexConverter.CanConvert(parameters.ConvertibleFile,
					parameters.ConversionFormat,
					parameters.PrototypeFile)))
				{
					WriteResponse(false, string.Format(Resource.Worker_UnsupportedFormatError, parameters.ConversionFormat), new List<string>());
					return;
				}

				// Options are converted only after CanConvert passes, so an invalid option throws
				// out to Main's catch.
				resultFiles = flexConverter.Convert(parameters.ConvertibleFile,
					parameters.ConversionFormat,
					parameters.SaveFolder,
					parameters.FileName,
					parameters.ConversionOptions.Select(ConvertConversionOptions).ToList(),
					parameters.PrototypeFile);
			}
			else
			{
				if (!fileConversionModule.CanConvert(parameters.ConvertibleFile, parameters.ConversionFormat))
				{
					WriteResponse(false,
						string.Format(Resource.Worker_UnsupportedFormatError, parameters.ConversionFormat),
						new List<string>());
					return;
				}
				
				List<ConversionParameter> conversionParameters = parameters.ConversionOptions.Select(ConvertConversionOptions).ToList();
				
				resultFiles = fileConversionModule.Convert(parameters.ConvertibleFile,
					parameters.ConversionFormat,
					parameters.SaveFolder,
					parameters.FileName,
					conversionParameters);
			}

			// A null result from the module is sent as an empty list.
			resultFiles ??= new List<string>();
			WriteResponse(true, string.Empty, resultFiles);
		}

		private static void WriteResponse(bool isSuccess, string errorMessage, ICollection<string> resultFiles)
		{
			string response = CreateResponse(isSuccess, errorMessage, resultFiles);
			Console.WriteLine(response);
		}

		/// <summary>
		/// Resolves ValueType with Type.GetType, so a name that is not assembly-qualified must be
		/// in this assembly or the core library, then parses Value with that type's TypeConverter;
		/// for example ValueType "System.Int32" with Value "42" yields a boxed int 42.
		/// </summary>
		private static ConversionParameter ConvertConversionOptions(ConversionOptions conversionOptions)
		{
			if (string.IsNullOrEmpty(conversionOptions.ValueType))
			{
				throw new InvalidOperationException("ValueType is null or empty");
			}

			Type type = Type.GetType(conversionOptions.ValueType, throwOnError: true)
				?? throw new InvalidOperationException($"Type '{conversionOptions.ValueType}' not found");

			var converter = System.ComponentModel.TypeDescriptor.GetConverter(type)
				?? throw new InvalidOperationException($"No TypeConverter found for type '{type.Name}'");

			if (!converter.CanConvertFrom(typeof(string)))
			{
				throw new InvalidOperationException($"TypeConverter for '{type.Name}' does not support conversion from string");
			}

			try
			{
				object obj = converter.ConvertFrom(conversionOptions.Value)
					?? throw new InvalidOperationException($"Failed to convert '{conversionOptions.Value}' to '{type.Name}': result is null");

				return new ConversionParameter(conversionOptions.Name, conversionOptions.FieldName, obj);
			}
			catch (Exception exception) when (
				exception is FormatException
					or InvalidCastException
					or ArgumentException)
			{
				// Only format, cast and argument errors are wrapped with the value and type name;
				// other exceptions pass through unchanged.
				throw new InvalidOperationException($"Failed to convert '{conversionOptions.Value}' to '{type.Name}'", exception);
			}
		}

		/// <summary>
		/// Wraps the outcome in a WorkerResponse and serializes it to the single string that
		/// WriteResponse puts on one output line.
		/// </summary>
		private static string CreateResponse(bool isSuccess, string errorMessage, ICollection<string> resultFiles)
		{
			WorkerResponse response = new WorkerResponse()
			{
				IsSuccess = isSuccess,
				Message = errorMessage,
				Result = resultFiles
			};

			string result = ConversionSerializationService.Serialize(response);
			return result;
		}
	}
}
