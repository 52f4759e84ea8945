/*
 * Compiles a macro's stored code into a DynamicMacro and runs it, either as a complete C# class or
 * as a method body wrapped in a fixed template. Each run and each entry-point or provider-type
 * lookup on a C# macro first calls CompileCore, which compiles only while IsCompiled is false,
 * under a per-Guid lock from CompileSync. During a run, an AssemblyResolve handler lets the
 * runtime find assemblies among the macro's additional dll files. Each such file is copied into
 * its own subfolder of a local plugins folder and loaded from there. The context keys and the
 * handler are set before the run and removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Internal.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Files;

using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Macros
{
	public class CodeMacro : Macro
	{
		private const string _macroPluginsFolderName = @"DOCsMacroPlugins";

		private DynamicMacro _macro;
		private IEnumerable<IEntryPoint> _entryPoints;
		/// <summary>
		/// Pairs of assembly full name and HResult for loads that failed. The set is created lazily
		/// on the first failure and stays null until then.
		/// </summary>
		private ConcurrentHashSet<KeyValuePair<string, int>> _unloadAssembliesWithExceptions;

		internal CodeMacro(MacroReference reference) : base(reference)
		{
		}

		protected override object RunImplement(MacroContext context, string entryPoint, object[] parameters)
		{
			// Compilation happens before the try, so a compile failure surfaces as
			// MacroCompileException and is not wrapped in MacroInvocationException.
			CompileCore();

			AppDomain domain = null;
			try
			{
				var filesObjects = GetAdditionalFiles();
				domain = GetDomain(filesObjects);
				PrepareRun(context, domain, filesObjects);

				return _macro.Run(context, entryPoint, parameters);
			}
			catch (MacroException exception)
			{
				exception.MacroName = Name;
				// A bare throw keeps the original stack trace; only the macro name is added.
				throw;
			}
			catch (Exception exception)
			{
				throw new MacroInvocationException(Name, exception);
			}
			finally
			{
				// This runs even when GetAdditionalFiles threw, in which case domain is still null
				// and only the context keys are cleared.
				CompleteRun(context, domain);
			}
		}

		protected override async Task<object> RunImplementAsync(MacroContext context, string entryPoint, object[] parameters, CancellationToken token)
		{
			CompileCore();

			AppDomain domain = null;
			try
			{
				var filesObjects = await GetAdditionalFilesAsync(token).ConfigureAwait(false);
				domain = GetDomain(filesObjects);
				PrepareRun(context, domain, filesObjects);

				return await _macro.RunAsync(context, entryPoint, parameters, token).ConfigureAwait(false);
			}
			catch (MacroException exception)
			{
				exception.MacroName = Name;
				throw;
			}
			catch (Exception exception)
			{
				throw new MacroInvocationException(Name, exception);
			}
			finally
			{
				CompleteRun(context, domain);
			}
		}

		private void CompileCore()
		{
			// Compile takes this same lock again. For the same Guid, CompileSync returns the same
			// sync object and Monitor locks are reentrant, so the nested call does not deadlock;
			// the reference count simply rises to two.
			using (CompileSync.Lock(_baseObject.Guid, out var sync))
			{
				lock (sync)
				{
					// This check sits inside the lock, so concurrent callers wait for the first
					// compile and then return without compiling again.
					if (IsCompiled)
						return;

					try
					{
						var result = Compile();

						if (result.HasErrors)
							throw new MacroCompileException(Name, result);
					}
					catch (MacroCompileException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new MacroCompileException(Name, e);
					}
				}
			}
		}

    private AppDomain GetDomain(List<FileObject> filesObjects)
    {
      // A resolve handler is only needed when some additional file is a dll. Otherwise null tells
      // PrepareRun and CompleteRun not to hook any domain.
      if (filesObjects.Any(file => file.Class.Extension.Equals("dll", StringComparison.OrdinalIgnoreCase)))
      {
        return Class.IsCSharpMacro ? AppDomain.CurrentDomain : MacroLoader.Manager.Domain;
      }

      return null;
    }

		private void PrepareRun(MacroContext context, AppDomain domain, List<FileObject> filesObjects)
    {
			// These keys are reset to null in CompleteRun, so the context does not keep this macro
			// or its files after the run.
			context["MacroSource"] = this;
			context["MacroAdditionalFiles"] = filesObjects;
			if (domain != null)
				domain.AssemblyResolve += OnAssemblyResolve;
		}

		private void CompleteRun(MacroContext context, AppDomain domain)
		{
			context["MacroSource"] = null;
			context["MacroAdditionalFiles"] = null;
			if (domain != null)
				domain.AssemblyResolve -= OnAssemblyResolve;
		}

		public override MacroValidationResults Validate()
		{
			if (IsCompiled)
				return MacroValidationResults.Empty;

			try
			{
				// Compile errors are returned as results, and any exception becomes a result
				// instead of escaping to the caller.
				return new MacroValidationResults(Compile());
			}
			catch (Exception e)
			{
        return new MacroValidationResults(e, MacroRunnerType.Text);
      }
		}

		public override IEnumerable<IEntryPoint> GetEntryPoints()
		{
			if (!Class.IsCSharpMacro)
				return Array.Empty<IEntryPoint>();

			CompileCore();

			// The cached list is cleared by Compile and ClearMacroCache, so it always matches the
			// last compilation.
			return _entryPoints ?? (_entryPoints = _macro.GetEntryPoints());
		}

		public override Type GetMacroProviderType()
		{
			if (!Class.IsCSharpMacro)
				return typeof(MacroProvider);

			CompileCore();

			try
			{
        // The handler stays attached only for this call, so types from additional dlls can be
        // resolved while the provider type is being loaded.
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
				return _macro.GetMacroProviderType();
			}
			finally
			{
        AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
      }
		}

		public override Boolean IsMethod { get { return !Class.IsCSharpMacro; } }

		private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				// For example, a request for "Foo, Version=..., Culture=neutral" becomes
				// "Foo.dll". That name is then matched case-insensitively against the names of the
				// additional files.
				var resolveAsmName = new AssemblyName(args.Name).Name + ".dll";

				foreach (FileObject file in GetAdditionalFiles().Where(f => string.Equals(f.Class.Extension, "dll", StringComparison.OrdinalIgnoreCase) &&
					string.Equals(f.Name.Value, resolveAsmName, StringComparison.OrdinalIgnoreCase)))
				{
					return LoadAssemblyFromFile(file);
				}
			}
			catch (Exception ex)
			{
				// Exceptions must not escape an AssemblyResolve handler; returning null lets the
				// load fail in the normal way.
				LogWriterLight.Instance.WriteToLogFile(ex.ToStringCustom());
			}

			return null;
		}

		private Assembly LoadAssemblyFromFile(FileObject fileObject)
		{
			// The lock is keyed by the file's Guid, which serializes copying and loading the same
			// file across threads.
			using (CompileSync.Lock(fileObject.Guid, out var sync))
			{
				lock (sync)
				{
					// This stays empty if GetAssemblyName throws, so such failures are recorded
					// under the empty name.
					var assemblyFullName = string.Empty;

					try
					{
						var assemblyName = AssemblyName.GetAssemblyName(GetMacroPluginAssemblyPath(fileObject));
						assemblyFullName = assemblyName.FullName;
						var loadedAssembly = AppDomain.CurrentDomain.Load(assemblyName);

						if (!_unloadAssembliesWithExceptions.IsNullOrEmpty())
						{
							var unloadAssemblies = _unloadAssembliesWithExceptions.Where(ua => ua.Key == assemblyFullName);
							// A successful load discards earlier failure records for this full
							// name, so a later failure is logged again.
							_unloadAssembliesWithExceptions.Remove(unloadAssemblies);
						}

						return loadedAssembly;
					}
					catch (Exception ex)
					{
						_unloadAssembliesWithExceptions ??= new ConcurrentHashSet<KeyValuePair<string, int>>();
						// Add returns false for a pair that is already present, so a repeated
						// failure with the same name and HResult is logged only once.
						if (_unloadAssembliesWithExceptions.Add(new KeyValuePair<string, int>(assemblyFullName, ex.HResult)))
							LogWriterLight.Instance.WriteToLogFile(ex.ToStringCustom(), nameof(OnAssemblyResolve));
					}
				}
			}

			return null;
		}

		internal static string GetMacroPluginsFolderPath(ServerConnection connection)
		{
			return connection.GetLocalStorageFolderPath(_macroPluginsFolderName);
		}

		private static string GetMacroPluginAssemblyPath(FileObject fileObject)
		{
			var macroPluginsFolderPath = GetMacroPluginsFolderPath(fileObject.Reference.Connection);
			// The file name is lowercased and also serves as the subfolder name. For example,
			// "Foo.dll" is copied to "<plugins>/foo.dll/foo.dll".
			var assemblyName = fileObject.Name.Value.ToLower();

			var assemblyNameWithoutExtension = Path.GetFileNameWithoutExtension(assemblyName);

			var directory = new DirectoryInfo(macroPluginsFolderPath);
			var directoryAppendix = 1;

			var directoryNames = directory.GetDirectories().Select(f => f.Name.ToLower()).ToArray();
			Assembly[] loadedAssemblies = null;
			var directoryName = assemblyName;
			// The directory listing is taken once, before the loop. Any candidate name that is not
			// in it ends the loop.
			while (directoryNames.Contains(directoryName))
			{
				if (loadedAssemblies == null)
					loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

				// This compares loaded assemblies by file name, not by folder. After one match,
				// every existing candidate folder is skipped: "foo.dll" is followed by
				// "foo(1).dll", then "foo(2).dll", and so on.
				var currentAssembly = loadedAssemblies.Where(a => !a.IsDynamic).FirstOrDefault(a =>
				string.Equals(Path.GetFileName(a.Location), assemblyName, StringComparison.OrdinalIgnoreCase));

				if (currentAssembly != null)
				{
					directoryName = $"{assemblyNameWithoutExtension}({directoryAppendix}).dll";
					directoryAppendix++;
					continue;
				}
				try
				{
					var directoryPath = Path.Combine(macroPluginsFolderPath, directoryName);
					var filePath = Path.Combine(macroPluginsFolderPath, directoryName, assemblyName);

					// The old copy is removed before its folder. Directory.Delete without
					// recursion fails on a non-empty folder, and that failure also moves on to the
					// next numbered name.
					DeleteFile(filePath);

					if (Directory.Exists(directoryPath))
						Directory.Delete(directoryPath);
				}
				catch
				{
					directoryName = $"{assemblyNameWithoutExtension}({directoryAppendix}).dll";
					directoryAppendix++;
					continue;
				}
				break;
			}

			var path = Path.Combine(macroPluginsFolderPath, directoryName);
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			var assemblyCopyPath = Path.Combine(macroPluginsFolderPath, directoryName, assemblyName);
			// Overwrite is true, so a copy left in a newly created or reused folder is replaced.
			File.Copy(fileObject.LocalPath, assemblyCopyPath, true);

			return assemblyCopyPath;
		}

		private static void DeleteFile(string path)
		{
			if (!File.Exists(path))
				return;

			var attributes = File.GetAttributes(path);
			// File.Delete throws on read-only files, so that attribute is cleared first.
			if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				var attributes2 = attributes & ~FileAttributes.ReadOnly;
				File.SetAttributes(path, attributes2);
			}

			File.Delete(path);
		}

		public virtual IEnumerable<string> GetReferences()
    {
      IEnumerable<string> references = References.Value
        .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
        .Select(x => x.Trim())
        .Where(x => x.Length > 0);
      List<string> finalReferences = new List<string>();
      Boolean framework = false;
      Boolean notFramework = false;
      foreach (String reference in references)
      {
        // Lines inside an "#if NETFRAMEWORK" branch are kept and lines inside "#if !NETFRAMEWORK"
        // are dropped. For example, "#if NETFRAMEWORK, A, #else, B, #endif, C" yields A and C.
        // "#else" flips the branch only while exactly one flag is set.
        if (reference == "#if NETFRAMEWORK")
        {
          framework = true;
          notFramework = false;
        }
        else if (reference == "#if !NETFRAMEWORK")
        {
          framework = false;
          notFramework = true;
        }
        else if (reference == "#else")
        {
          if (framework != notFramework)
          {
            framework = !framework;
            notFramework = !notFramework;
          }
        }
        else if (reference == "#endif")
        {
          framework = false;
          notFramework = false;
        }
        else
        {
          if (framework)
            finalReferences.Add(reference);
          if (!framework && !notFramework)
            finalReferences.Add(reference);
        }
      }

      return finalReferences;
    }

		public CompilationResult Compile()
		{
			// Any cached entry points belong to the previous compilation and must be rebuilt from
			// the new one.
			_entryPoints = null;
      using (CompileSync.Lock(_baseObject.Guid, out var sync))
      {
        lock (sync)
        {
          if (_macro == null)
            _macro = new DynamicMacro(Guid, Class.IsCSharpMacro);
          else
          {
            // The existing DynamicMacro is reused, so its lists are emptied first; otherwise code,
            // references and files from the last compile would add up.
            _macro.SourceCodes.Clear();
            _macro.References.Clear();
            _macro.AdditionalFiles.Clear();
          }
          _macro.Name = Name;
          _macro.SourceCodes.Add(new SourceCode(CompileCode));
          _macro.References.AddRange(GetReferences());
          _macro.DebugMode = DebugMode;
          _macro.AdditionalFiles.AddRange(GetAdditionalFiles());

          // The version is marked as compiled before compiling and is reset on an exception or on
          // errors, so a failed compile never counts as compiled.
          UpdateCompiledVersion();

          CompilationResult result;
          try
          {
            result = _macro.Compile();
          }
          catch
          {
            ResetCompiledVersion();
            throw;
          }

          if (result.HasErrors)
            ResetCompiledVersion();

          return result;
        }
      }
    }

		public static void DeleteAssembliesFromMacroFolder(ServerConnection connection, Boolean throwOnError = false)
		{
			if (connection == null)
				return;

			var path = GetMacroPluginsFolderPath(connection);
			var dirInfo = new DirectoryInfo(path);

			// All dll files in all subfolders are deleted first, because the non-recursive
			// dir.Delete below only removes empty folders.
			foreach (var file in dirInfo.EnumerateFiles("*.dll", SearchOption.AllDirectories))
			{
				try
				{
					DeleteFile(file.FullName);
				}
				catch
				{
					if (throwOnError)
						throw;
				}
			}

			foreach (var dir in dirInfo.EnumerateDirectories())
			{
				try
				{
					dir.Delete();
				}
				catch
				{
					if (throwOnError)
						throw;
				}
			}
		}

		/// <summary>
		/// This needs a live DynamicMacro that has compiled, together with the base check, so
		/// ClearMacroCache alone is enough to force a recompile.
		/// </summary>
		public override Boolean IsCompiled { get { return _macro != null && _macro.IsCompiled && base.IsCompiled; } }

		public CompilationResult CompilationResult
		{
			get { return _macro?.CompilationResult; }
		}

		public virtual Int32 GetUserCodeOffset()
		{
			// 15 is the number of template lines before the "{0}" line: eight using lines, a
			// blank, the class line, its brace, the constructor, a blank, Run and its brace.
			return Class.IsMacro ? 15 : 0;
		}

		protected override void OnBeginChanges(Boolean isAdded)
		{
			base.OnBeginChanges(isAdded);

			// A newly added C# macro starts with the full template and an empty, indented Run
			// body.
			if (IsAdded && Class.IsCSharpMacro)
				Code.Value = GetCodeTemplate("    ");
		}

		internal virtual String CompileCode
		{
			get
			{
				// Macros of this class store only the body of Run; the template wraps it into a
				// compilable class.
				return Class.IsMacro ? GetCodeTemplate((String)Code) : (String)Code;
			}
		}

		internal override void ClearMacroCache()
		{
			_entryPoints = null;
			// Dropping _macro makes IsCompiled false, so the next use compiles from scratch.
			_macro?.Dispose();
			_macro = null;
		}

		// Шаблон меняется здесь, а также в GetUserCodeOffset()
		private static string GetCodeTemplate(string code)
		{
			// Doubled braces are escapes that format as literal braces; only {0} is replaced, by
			// the code.
			return string.Format
			(
				@"" +
				"using System;\r\n" +
				"using System.Collections;\r\n" +
				"using System.Collections.Generic;\r\n" +
				"using System.IO;\r\n" +
				"using System.Linq;\r\n" +
				"using SelroLia.DOCs.Model.Macros;\r\n" +
				"using SelroLia.DOCs.Model.Macros.ObjectModel;\r\n" +
				"using SelroLia.DOCs.Model.References;\r\n" +
				"\r\n" +
				"public class Macro : MacroProvider\r\n" +
				"{{\r\n" +
				"    public Macro(MacroContext context) : base(context) {{ }}\r\n" +
				"\r\n" +
				"    public override void Run()\r\n" +
				"    {{\r\n" +
				"{0}\r\n" +
				"    }}\r\n" +
				"}}",
				code
			);
		}
	}
}
