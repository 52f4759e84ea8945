/*
 * Extends formula macros with typed parameters and automatic reference discovery. The generated
 * Calculate method takes the declared parameters and always returns a value. AddType walks a
 * type's base type and generic arguments, and optionally the types of its public instance members.
 * It adds their namespaces as usings and their non-system assemblies as compiler references. The
 * _addedTypes dictionary stops the walk from revisiting a type unless more is asked of it than
 * before. Calculate<T> checks the argument count and types against the parameters before running
 * the flowchart or the compiled code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Macros
{
	public abstract class FormulaMacroEx : FormulaMacro
	{
		#region static

		/// <summary>
		/// Path of the model assembly, compared both as a full path and by file name when deciding
		/// references.
		/// </summary>
		private static readonly string _modelAssemblyLocation = typeof(MacroProvider).Assembly.Location;
		private static readonly string[] _defaultReferences = new[]
		{
			"WindowsBase.dll",
			"PresentationCore.dll",
		};
		/// <summary>
		/// Assemblies never added as walked references, matched by full location or by file name.
		/// The default references are in this set but are added through AddDefaultReferences.
		/// </summary>
		private static readonly HashSet<string> _systemAssemblies = new string[]
		{
			"mscorlib.dll",
			"System.dll",
			"System.Core.dll",
			"System.Windows.Forms.dll",
			"System.Xml.dll",
			"Microsoft.CSharp.dll",
			"System.Drawing.dll",
			_modelAssemblyLocation,
		}.Concat(_defaultReferences).ToHashSet();

		#endregion

		#region fields

		/// <summary>
		/// Records, per type, which deeper walks have already run, so repeated AddType calls rework
		/// a type only when a flag turns on.
		/// </summary>
		private readonly Dictionary<Type, (bool WithPublicMembersTypes, bool WithModelTypes)> _addedTypes = new Dictionary<Type, (bool WithPublicMembersTypes, bool WithModelTypes)>();

		private readonly List<FormulaParameter> _parameters = new List<FormulaParameter>();

		#endregion

		public sealed class FormulaParameter
		{
			public FormulaParameter(Type parameterType, string name)
			{
				ParameterType = parameterType;
				Name = name;
			}

			public Type ParameterType { get; }

			public string Name { get; }
		}

		/// <summary>
		/// The base types are registered without walking their members, which mainly brings in
		/// their namespaces as usings.
		/// </summary>
		public FormulaMacroEx(string formula) : base(formula)
		{
			UseCurrentDomain = true;

			AddDefaultReferences();
			AddType(typeof(MacroProvider), false, false);
			AddType(typeof(MacroContext), false, false);
			AddType(typeof(object), false, false);
			AddType(typeof(System.Linq.Enumerable), false, false);
		}

		public override int CodeOffset => GetNamespacesOffset() + 8;

		#region Calculate

		public IReadOnlyCollection<FormulaParameter> Parameters => _parameters;

		/// <summary>
		/// The setter is ignored: these macros always return a value, so GetInnerCode prepends
		/// return where none is present.
		/// </summary>
		public sealed override bool IsReturnValue { get => true; set { } }

		public override Type ReturnType
		{
			get => base.ReturnType;
			set
			{
				// Besides the base registration, the type's public member types are walked so
				// their namespaces and assemblies are available too.
				base.ReturnType = value;
				AddType(value);
			}
		}

		/// <summary>
		/// Arguments are checked against the declared parameters, then passed to the flowchart or
		/// to the compiled Calculate method. A result that is not a T comes back as null.
		/// </summary>
		public T Calculate<T>(MacroContext context, params object[] args) where T : class
		{
			ValidateCalculationArgs<T>(args);

			return IsFlowchart
				? FlowchartMacro.Calculate(context, args) as T
				: Run(context, "Calculate", args) as T;
		}

		public async Task<T> CalculateAsync<T>(MacroContext context, CancellationToken token, params object[] args) where T : class
		{
			ValidateCalculationArgs<T>(args);

			// The flowchart path runs synchronously on the caller's thread. Only compiled text
			// goes through RunAsync with the token.
			return IsFlowchart
				? FlowchartMacro.Calculate(context, args) as T
				: await RunAsync(context, "Calculate", args, token).ConfigureAwait(false) as T;
		}

		/// <summary>
		/// Throws when the counts differ or when an argument's runtime type fails the IsInherit
		/// check against its parameter type. A null argument throws from GetType.
		/// </summary>
		private void ValidateCalculationArgs<T>(object[] args) where T : class
		{
			if (_parameters.Count != args.Length)
				throw new ArgumentException();

			for (int i = 0; i < _parameters.Count; i++)
			{
				FormulaParameter formulaParameter = _parameters[i];
				if (args[i].GetType().IsInherit(formulaParameter.ParameterType) == false)
					throw new ArgumentException();
			}
		}

		#endregion

		/// <summary>
		/// Default references are added again after every clear, which UpdateFormulaCode performs
		/// on each formula change.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			AddDefaultReferences();
		}

		protected virtual void AddDefaultReferences()
		{
			_defaultReferences.ForEach(x => AddReference(x));
		}

		/// <summary>
		/// The order of calls sets both the parameter order in the generated signature and the
		/// expected argument order.
		/// </summary>
		protected void AddParameter<T>(string name)
		{
			_parameters.Add(new FormulaParameter(typeof(T), name));
			AddType(typeof(T));
		}

		protected int GetNamespacesOffset()
		{
			return GetNamespaces().Split('\n').Length;
		}

		protected void AddType(Type type, bool withPublicMembersTypes = true, bool withModelTypes = false)
		{
			AddType(type, isRoot: true, withPublicMembersTypes, withModelTypes);
		}

		/// <summary>
		/// Records the type, adds its namespace and, for a qualifying assembly, its location as a
		/// reference, then recurses into the used types. A nested type walks its own members only
		/// when CheckTypeLocation accepts its assembly, and it never passes model types on. Only
		/// the root call sorts namespaces longest first and regenerates the code.
		/// </summary>
		private void AddType(Type type, bool isRoot, bool withPublicMembersTypes, bool withModelTypes)
		{
			if (TryAddTypeToDict(type, ref withPublicMembersTypes, ref withModelTypes) == false)
				return;

			var ns = type.Namespace;
			if (Namespaces.Contains(ns) == false)
				Namespaces.Add(ns);

			var location = type.Assembly.Location;
			// References are added by full location. CheckTypeLocation with model types off
			// rejects the system, default and model assemblies.
			if (!InnerReferences.Contains(location) && CheckTypeLocation(type, withModelTypes: false))
				InnerReferences.Add(location);

			var usedTypes = GetUsedTypes(type, withPublicMembersTypes);
			usedTypes.ForEach(x => AddType(x, isRoot: false, CheckTypeLocation(x, withModelTypes), false));

			if (isRoot)
			{
				Namespaces.Sort((x, y) => y.Length.CompareTo(x.Length));
				UpdateFormulaCode();
			}
		}

		/// <summary>
		/// Returns false, skipping the walk, when the stored flags already cover the request.
		/// Otherwise the flags are merged: stored (false, true) plus requested (true, false) gives
		/// (true, true), and the caller walks again with them.
		/// </summary>
		private bool TryAddTypeToDict(Type type, ref bool withPublicMembersTypes, ref bool withModelTypes)
		{
			if (_addedTypes.TryGetValue(type, out var value))
			{
				bool needUpdateWithPublicMembersTypes = value.WithPublicMembersTypes == false && withPublicMembersTypes;
				bool needUpdateWithModelTypes = value.WithModelTypes == false && withModelTypes;
				if (needUpdateWithPublicMembersTypes == false && needUpdateWithModelTypes == false)
					return false;

				withPublicMembersTypes |= value.WithPublicMembersTypes;
				withModelTypes |= value.WithModelTypes;
			}

			_addedTypes[type] = (withPublicMembersTypes, withModelTypes);
			return true;
		}

		/// <summary>
		/// Collects the base type, generic arguments and generic definition. When asked, it also
		/// adds public instance method return and parameter types, property types, event handler
		/// types and field types. Nulls and the type itself are dropped, and duplicates are
		/// removed.
		/// </summary>
		private static List<Type> GetUsedTypes(Type type, bool withPublicMembersTypes)
		{
			var usedTypes = new List<Type>() { type.BaseType };

			if (type.IsConstructedGenericType)
			{
				usedTypes.AddRange(type.GetGenericArguments());
				usedTypes.Add(type.GetGenericTypeDefinition());
			}

			if (withPublicMembersTypes)
			{
				var methodTypes = type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
				usedTypes.AddRange(methodTypes.Select(x => x.ReturnType));
				usedTypes.AddRange(methodTypes.SelectMany(x => x.GetParameters()).Select(x => x.ParameterType));

				var propertyTypes = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
				usedTypes.AddRange(propertyTypes.Select(x => x.PropertyType));

				var eventTypes = type.GetEvents(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
				usedTypes.AddRange(eventTypes.Select(x => x.EventHandlerType));

				var fieldTypes = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
				usedTypes.AddRange(fieldTypes.Select(x => x.FieldType));
			}
			return usedTypes.SkipNulls().Except(type).Distinct().ToList();
		}

		/// <summary>
		/// With withModelTypes set, a model assembly matched by path or file name is accepted.
		/// Otherwise any assembly in the system set is rejected and all others are accepted.
		/// </summary>
		private static bool CheckTypeLocation(Type type, bool withModelTypes)
		{
			if (withModelTypes)
			{
				if (type.Assembly.Location == _modelAssemblyLocation ||
					System.IO.Path.GetFileName(type.Assembly.Location) == System.IO.Path.GetFileName(_modelAssemblyLocation))
					return true;
			}

			if (_systemAssemblies.Contains(type.Assembly.Location))
				return false;

			if (_systemAssemblies.Contains(System.IO.Path.GetFileName(type.Assembly.Location)))
				return false;

			return true;
		}

		/// <summary>
		/// Unlike the base template, this one has no fixed usings, uses void when no return type is
		/// set, and puts the parameter list in the signature.
		/// </summary>
		protected override void BuildCompileCode(StringBuilder builder)
		{
			builder.
				Append(GetNamespaces()).
				Append(
@"

public class Macro : MacroProvider
{
    public Macro(MacroContext context) : base(context) { }

    public ").
    Append(ReturnType?.GetDisplayName() ?? "void").
    Append(" Calculate(").
    Append(GetParametersString()).
    Append(@")
    {
").
    Append(FormatMethodCore(GetInnerCode())).
    Append(
@"
    }
}");
		}

		/// <summary>
		/// Each parameter becomes its type's display name and its name, and the pairs are joined
		/// with ", " in declaration order. With no parameters the result is empty.
		/// </summary>
		private string GetParametersString()
		{
			var result = new List<string>();
			foreach (var parameter in Parameters)
			{
				var paramString = parameter.ParameterType.GetDisplayName() + " " + parameter.Name;
				result.Add(paramString);
			}
			return result.Join(", ");
		}
	}
}
