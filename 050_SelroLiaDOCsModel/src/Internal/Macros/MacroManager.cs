using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Macros
{
	/// <summary>
	/// Loads compiled macro assemblies and runs their entry points. Assemblies of macros that may
	/// not run in the main domain are loaded into the separate "DOCsMacros" domain (through
	/// <see cref="MacroLoader"/>) and reached there by Guid; the others are run from the loaded
	/// assembly itself. Lives in the main domain; the macro domain reaches it by reference.
	/// </summary>
	internal sealed class MacroManager : MarshalByRefObject
	{
		private const string _domainName = "DOCsMacros";
		private const string _codeSourceKey = "MacroCodeSource";
		private const string _codeLineKey = "MacroCodeLine";
		private const string _defaultEntryPoint = nameof(MacroProvider.Run);

		private readonly ConcurrentDictionary<Guid, MacroRefObj> _macros = new ConcurrentDictionary<Guid, MacroRefObj>();
		private readonly object _syncRoot = new object();

		private AppDomain _domain;
		private MacroLoader _loader;

		/// <summary>
		/// The domain macros are loaded into, created on first use.
		/// </summary>
		public AppDomain Domain
		{
			get
			{
				EnsureDomain();
				return _domain;
			}
		}

		public bool IsLoaded(Guid guid)
		{
			return _macros.ContainsKey(guid);
		}

		public void LoadAssembly(Guid guid, byte[] rawAssembly, byte[] rawSymbols)
		{
			_macros[guid] = EnsureDomain().Load(guid, rawAssembly, rawSymbols);
		}

		/// <summary>
		/// Forgets the macro; its assembly stays in the macro domain until that domain ends.
		/// </summary>
		public void Unload(Guid guid)
		{
			_macros.TryRemove(guid, out _);
		}

		public Type GetMacroProviderType(Guid guid)
		{
			return GetMacro(guid).GetMacroProviderType();
		}

		public IEntryPoint[] GetEntryPoints(Guid guid)
		{
			return GetMacro(guid).GetEntryPoints();
		}

		/// <summary>
		/// Runs the entry point (Run when none is given) of the macro: from <paramref name="assembly"/>
		/// when it is given, otherwise from the macro loaded under <paramref name="guid"/>. An error of
		/// the macro's code is thrown as an <see cref="InnerMacroException"/> carrying the code around
		/// the failing line (from <paramref name="getCodeLine"/>); a <see cref="MacroException"/> is
		/// thrown as it is.
		/// </summary>
		public object RunMacro(Guid guid, Assembly assembly, MacroContext context, string entryPoint, object[] args,
			bool useConvertResult, Func<string, int, string> getCodeLine)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			object result;

			context.OnMacroRunning();
			try
			{
				var isCompleted = assembly != null
					? RunMacroCore(guid, context, entryPoint, args, assembly.GetExportedTypes(), out result)
					: GetMacro(guid).Run(context, entryPoint, args, out result);

				result = GetResult(isCompleted, result, useConvertResult, getCodeLine);
			}
			catch
			{
				context.OnMacroComplete(true);
				throw;
			}

			context.OnMacroComplete(false);
			return result;
		}

		public async Task<object> RunMacroAsync(Guid guid, Assembly assembly, MacroContext context, string entryPoint, object[] args,
			bool useConvertResult, Func<string, int, string> getCodeLine, CancellationToken token)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			token.ThrowIfCancellationRequested();

			object result;

			context.OnMacroRunning();
			try
			{
				var (isCompleted, value) = assembly != null
					? await RunMacroCoreAsync(guid, context, entryPoint, args, assembly.GetExportedTypes()).ConfigureAwait(false)
					: await GetMacro(guid).RunAsync(context, entryPoint, args).ConfigureAwait(false);

				result = GetResult(isCompleted, value, useConvertResult, getCodeLine);
			}
			catch
			{
				context.OnMacroComplete(true);
				throw;
			}

			context.OnMacroComplete(false);
			return result;
		}

		/// <summary>
		/// The remoting lease of the manager never expires while the macro domain holds it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		private MacroRefObj GetMacro(Guid guid)
		{
			if (!_macros.TryGetValue(guid, out var macro))
				throw new InvalidOperationException(Messages.MacroNotFound);

			return macro;
		}

		private MacroLoader EnsureDomain()
		{
			lock (_syncRoot)
			{
				if (_loader == null)
				{
					var domain = AppDomain.CreateDomain(_domainName, AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.SetupInformation);
					var loader = (MacroLoader)domain.CreateInstanceAndUnwrap(typeof(MacroLoader).Assembly.FullName, typeof(MacroLoader).FullName);
					loader.SetManager(this);

					_domain = domain;
					_loader = loader;
				}

				return _loader;
			}
		}

		private static object GetResult(bool isCompleted, object result, bool useConvertResult, Func<string, int, string> getCodeLine)
		{
			if (!isCompleted)
				ThrowRunException((Exception)result, getCodeLine);

			return useConvertResult ? ConvertProxyValue(result) : result;
		}

		private static void ThrowRunException(Exception exception, Func<string, int, string> getCodeLine)
		{
			if (exception is MacroException || exception is InnerMacroException)
				ExceptionDispatchInfo.Capture(exception).Throw();

			var innerMacroException = new InnerMacroException(exception);

			if (getCodeLine != null && exception.Data[_codeLineKey] is int line)
			{
				var codeLine = getCodeLine(exception.Data[_codeSourceKey] as string, line);
				if (codeLine != null)
					innerMacroException.Data[ExceptionHelper.CodeFragmentKey] = codeLine;
			}

			throw innerMacroException;
		}

		#region Static

		/// <summary>
		/// Converts a result of a macro to the value behind it: accessors (and lists of them) give the
		/// objects they stand for.
		/// </summary>
		public static object ConvertProxyValue(object value)
		{
			return AccessorManager.GetRealValue(value);
		}

		public static Type GetMacroProviderType(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			return GetMacroProviderType(assembly.GetExportedTypes());
		}

		public static IEntryPoint[] GetEntryPoints(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			return GetEntryPoints(assembly.GetExportedTypes());
		}

		/// <summary>
		/// Entry points are the public instance methods the macro's own classes declare on its
		/// provider class (the inherited members of <see cref="MacroProvider"/> are not).
		/// </summary>
		public static IEntryPoint[] GetEntryPoints(Type[] types)
		{
			var providerType = GetMacroProviderType(types);
			if (providerType == null)
				return Array.Empty<IEntryPoint>();

			return providerType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(method => method.DeclaringType.Assembly == providerType.Assembly && !method.IsSpecialName && !method.IsGenericMethodDefinition)
				.Select(method => (IEntryPoint)new EntryPoint(method))
				.ToArray();
		}

		/// <summary>
		/// Runs the entry point on a new provider of the macro. Returns false, with the exception in
		/// <paramref name="result"/>, when the macro's code fails; the place in the macro's code it
		/// failed at is kept in the exception's data.
		/// </summary>
		internal static bool RunMacroCore(Guid guid, MacroContext context, string entryPoint, object[] args, Type[] types, out object result)
		{
			var (provider, method, parameters) = PrepareRun(context, entryPoint, args, types);

			try
			{
				result = NonGenericTaskExecutor.Run(method.Invoke(provider, parameters));
				return true;
			}
			catch (Exception exception)
			{
				result = GetMacroException(exception, method.DeclaringType.Assembly);
				return false;
			}
		}

		internal static async Task<(bool, object)> RunMacroCoreAsync(Guid guid, MacroContext context, string entryPoint, object[] args, Type[] types)
		{
			var (provider, method, parameters) = PrepareRun(context, entryPoint, args, types);

			try
			{
				var result = await NonGenericTaskExecutor.RunAsync(method.Invoke(provider, parameters)).ConfigureAwait(false);
				return (true, result);
			}
			catch (Exception exception)
			{
				return (false, GetMacroException(exception, method.DeclaringType.Assembly));
			}
		}

		private static Type GetMacroProviderType(Type[] types)
		{
			return types?.FirstOrDefault(type => type.IsClass && !type.IsAbstract && typeof(MacroProvider).IsAssignableFrom(type));
		}

		private static (object Provider, MethodInfo Method, object[] Parameters) PrepareRun(MacroContext context, string entryPoint, object[] args, Type[] types)
		{
			var providerType = GetMacroProviderType(types)
				?? throw new InvalidOperationException(Messages.MacroProviderTypeNotFoundError);

			var methodName = string.IsNullOrEmpty(entryPoint) ? _defaultEntryPoint : entryPoint;
			args = args ?? Array.Empty<object>();

			// An entry point takes the given arguments in order; parameters beyond them must be
			// optional and take their default values.
			var method = providerType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == methodName && !m.IsGenericMethodDefinition)
				.FirstOrDefault(m =>
				{
					var methodParameters = m.GetParameters();
					return methodParameters.Length >= args.Length && methodParameters.Skip(args.Length).All(p => p.IsOptional);
				})
				?? throw new MissingMethodException(providerType.FullName, methodName);

			var parameters = new object[method.GetParameters().Length];
			for (var i = 0; i < parameters.Length; i++)
				parameters[i] = i < args.Length ? args[i] : Type.Missing;

			var provider = Activator.CreateInstance(providerType, context);

			return (provider, method, parameters);
		}

		/// <summary>
		/// Unwraps the reflection wrapper and keeps, in the exception's data, the source and line of
		/// the first frame of the macro's own code.
		/// </summary>
		private static Exception GetMacroException(Exception exception, Assembly macroAssembly)
		{
			if (exception is TargetInvocationException && exception.InnerException != null)
				exception = exception.InnerException;

			if (!exception.Data.Contains(_codeLineKey))
			{
				var frame = new StackTrace(exception, true).GetFrames()?
					.FirstOrDefault(f => f.GetMethod()?.DeclaringType?.Assembly == macroAssembly && f.GetFileLineNumber() > 0);

				if (frame != null)
				{
					exception.Data[_codeSourceKey] = frame.GetFileName();
					exception.Data[_codeLineKey] = frame.GetFileLineNumber();
				}
			}

			return exception;
		}

		#endregion
	}
}
