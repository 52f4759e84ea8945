/*
 * Describes a variable that a flowchart macro can reference, and reads its value at run time. A
 * name without a dot is an ordinary workflow variable, whose type is supplied by the caller or
 * looked up in the activity's environment. A dotted name is embedded: "Context." names resolve to
 * a shared ContextVariableInfo, and "Path." names are parsed into a StructurePath. Initialization
 * runs BeginInitialize, then the kind-specific setup, then EndInitialize, which fills group,
 * reference, classes and default types from the accessor registered for the type. The static
 * Create methods wrap this and return null on failure, and the GetValue/GetAccessorValue pairs
 * dispatch on IsContext, then IsPath, then plain variable.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.XamlIntegration;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Macros.Path;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	public class VariableInfo
	{
		public const string ContextKey = "Context.";
		public const string PathKey = "Path.";

		protected VariableInfo()
		{
		}

		protected void Initialize(string name, Type type)
		{
			BeginInitialize(name);
			bool isNeedSetDefaultType = false;
			// Any dot marks an embedded name. Three cases throw: an embedded name that is neither
			// a context nor a path name, a context name with no registered variable, and a path
			// that fails to parse or is not correct.
			if (IsEmbedVariable(name))
			{
				IsEmbed = true;
				if (IsContextVariable(name))
				{
					IsContext = true;
					var variable = EmbedVariableManager.Instance.GetVariable(Value);
					if (variable == null)
						throw new NotSupportedException(name);

					ContextVariableInfo = variable;
					DisplayName = variable.DisplayName;
					DefaultType = variable.DefaultType;
					Type = variable.Type;
				}
				else if (IsPathVariable(name))
				{
					var structurePath = StructurePath.Parse(Value);
					if (structurePath == null)
						throw new NotSupportedException(name);

					if (!structurePath.IsCorrect)
						throw new InvalidOperationException(name);

					SetProperties(structurePath);
				}
				else
					throw new NotSupportedException(name);
			}
			else
			{
				// Only plain variables let EndInitialize take DefaultType from the accessor;
				// embedded ones keep the default type from their context variable or path.
				SetProperties(name, type);
				isNeedSetDefaultType = true;
			}

			EndInitialize(isNeedSetDefaultType);
		}

		private void Initialize(StructurePath structurePath)
		{
			if (structurePath == null)
				throw new ArgumentNullException(nameof(structurePath));

			if (!structurePath.IsCorrect)
				throw new InvalidOperationException(nameof(structurePath));

			// The path is turned into its variable string so BeginInitialize can derive
			// VariableName and Value from it.
			var name = structurePath.ToVariableString();
			BeginInitialize(name);
			IsEmbed = true;
			SetProperties(structurePath);
			EndInitialize();
		}

		private void Initialize(Variable variable)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));

			var name = variable.Name;
			BeginInitialize(name);
			SetProperties(name, variable.Type);
			EndInitialize(true);
		}

		private void SetProperties(string name, Type type)
		{
			DisplayName = name;
			Type = type;
		}

		private void SetProperties(StructurePath structurePath)
		{
			IsPath = true;
			Path = structurePath;
			DisplayName = structurePath.ToString();
			DefaultType = structurePath.ResultDefaultType;
			Type = structurePath.ResultType;
		}

		protected void BeginInitialize(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException(nameof(name));

			VariableName = name;
			// Value is everything after the first dot: "Path.A.B" gives "A.B", and a plain "total"
			// stays "total".
			Value = name.Contains('.') ? name.Substring(name.IndexOf('.') + 1) : name;
		}

		protected void EndInitialize(bool needSetDefaultType = false)
		{
			// Every initialization path must have set Type by now. For a plain name created
			// without a type this throws, and Create turns that into null.
			if (Type == null)
				throw new ArgumentNullException(nameof(Type));

			if (GroupName == null)
				GroupName = Type.GetFormattedName();

			// Accessor data only fills gaps: DefaultType when asked to, Reference while still
			// empty, and Classes while still null.
			var availableAccessor = AccessorManager.GetAvailableAccessorType(Type);
			if (availableAccessor != null)
			{
				if (needSetDefaultType)
				{
					DefaultType = availableAccessor.DefaultType;
				}

				if (Reference == Guid.Empty)
				{
					Reference = availableAccessor.Reference;
				}

				if (Classes == null)
				{
					Classes = availableAccessor.Classes;
				}
			}

			var genericArgumentType = Type.GetGenericArgumentType();
			// An unset (zero) DefaultType falls back to the supported type of the generic
			// argument. A non-null generic argument type also marks the variable as multiple.
			VariableDefaultType = (int)DefaultType > 0 ? DefaultType : AccessorManager.GetDefaultSupportedType(genericArgumentType);
			IsMultiple = genericArgumentType != null;
		}

		public static VariableInfo Create(string variableName, Type variableType)
		{
			// Any failure inside initialization is swallowed and reported as null. That covers a
			// bad name, an unknown context variable, a bad path and a missing type.
			try
			{
				var variable = new VariableInfo();
				variable.Initialize(variableName, variableType);
				return variable;
			}
			catch
			{
				return null;
			}
		}

		public static VariableInfo Create(string variableName)
		{
			// With no type given, only embedded names can succeed.
			return Create(variableName, null);
		}

		public static VariableInfo Create(StructurePath structurePath)
		{
			try
			{
				var variable = new VariableInfo();
				variable.Initialize(structurePath);
				return variable;
			}
			catch
			{
				return null;
			}
		}

		public static VariableInfo Create(Variable variable)
		{
			try
			{
				var variableInfo = new VariableInfo();
				variableInfo.Initialize(variable);
				return variableInfo;
			}
			catch
			{
				return null;
			}
		}

		public static VariableInfo Create(InArgument<string> variable, ActivityMetadata metadata)
		{
			// The three metadata overloads differ only in where the environment comes from. It is
			// read lazily, and only for non-embedded names.
			return CreateByMetadata(variable, () => metadata.Environment);
		}

		public static VariableInfo Create(InArgument<string> variable, CodeActivityMetadata metadata)
		{
			return CreateByMetadata(variable, () => metadata.Environment);
		}

		public static VariableInfo Create(InArgument<string> variable, NativeActivityMetadata metadata)
		{
			return CreateByMetadata(variable, () => metadata.Environment);
		}

		public static VariableInfo Create(InArgument<string> variable, ActivityContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// At run time the type is the PropertyType of whatever GetProperty returns for the
			// name; if it returns null, the result is null.
			return CreateInternal(variable, (variableName) =>
			{
				return context.GetProperty(variableName, false)?.PropertyType;
			});
		}

		public string DisplayName { get; protected set; }
		public string VariableName { get; protected set; }
		public Type Type { get; protected set; }
		public string Value { get; protected set; }
		public DefaultSupportedType DefaultType { get; protected set; }
		public string Description { get; protected set; }
		public bool IsEmbed { get; protected set; }
		public bool IsContext { get; protected set; }
		public ContextVariableInfo ContextVariableInfo { get; protected set; }
		public bool IsPath { get; protected set; }
		public StructurePath Path { get; protected set; }
		public object Image { get; set; }
		public string ImageResource { get; set; }
		public bool IsImageLoad { get; set; }

		public string GroupName { get; protected set; }
		public Guid Reference { get; set; }
		public Guid[] Classes { get; set; }

		public bool IsReferenceObject { get; protected set; }
		public bool IsHierarchyLink { get; protected set; }
		public bool IsMultiple { get; protected set; }

		public DefaultSupportedType VariableDefaultType { get; protected set; }

		public static bool IsEmbedVariable(string variableName)
		{
			if (variableName == null)
			{
				throw new ArgumentNullException(nameof(variableName));
			}

			return variableName.Contains('.');
		}

		public static bool IsContextVariable(string variableName)
		{
			if (variableName == null)
			{
				throw new ArgumentNullException(nameof(variableName));
			}

			return variableName.StartsWith(ContextKey);
		}

		public static bool IsPathVariable(string variableName)
		{
			if (variableName == null)
			{
				throw new ArgumentNullException(nameof(variableName));
			}

			return variableName.StartsWith(PathKey);
		}

		/// <summary>
		/// Identity is keyed on VariableName. Equals compares VariableName hash codes, so a context
		/// variable and a VariableInfo built from the same "Context." name compare equal.
		/// </summary>
		public override int GetHashCode()
		{
			return VariableName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var variable = obj as VariableInfo;
			return variable != null && variable.GetHashCode() == GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName;
		}

		public virtual object GetValue(ActivityContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (IsContext)
			{
				return ContextVariableInfo.GetValue(context);
			}

			if (IsPath)
			{
				return Path.GetValue(context);
			}

			// A plain variable is read from the workflow by its full name and unwrapped by
			// GetRealValue. GetAccessorValue below returns the stored value as it is.
			return AccessorManager.GetRealValue(context.GetVariableValue(VariableName));
		}

		public virtual object GetAccessorValue(ActivityContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (IsContext)
			{
				return ContextVariableInfo.GetAccessorValue(context);
			}

			if (IsPath)
			{
				return Path.GetAccessorValue(context);
			}

			return context.GetVariableValue(VariableName);
		}

		public virtual object GetValue(MacroContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (IsContext)
			{
				return ContextVariableInfo.GetValue(context);
			}

			if (IsPath)
			{
				return Path.GetValue(context);
			}

			// Without an ActivityContext only context and path variables can be resolved; plain
			// variables give null.
			return null;
		}

		public virtual object GetAccessorValue(MacroContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (IsContext)
			{
				return ContextVariableInfo.GetAccessorValue(context);
			}

			if (IsPath)
			{
				return Path.GetAccessorValue(context);
			}

			return null;
		}

		private static VariableInfo CreateInternal(InArgument<string> variable, Func<string, Type> getTypeFunc)
		{
			if (variable == null)
			{
				return null;
			}

			// Only a literal string argument names a variable statically. Non-literal expressions
			// and blank names give null rather than an error.
			var literal = variable.Expression as Literal<string>;
			if (literal == null)
			{
				return null;
			}

			var variableName = literal.Value;
			if (string.IsNullOrWhiteSpace(variableName))
			{
				return null;
			}

			// Embedded names carry their own type, so the type lookup is skipped for them.
			if (IsEmbedVariable(variableName))
			{
				return Create(variableName);
			}

			var type = getTypeFunc(variableName);
			if (type == null)
			{
				return null;
			}

			return Create(variableName, type);
		}

		private static VariableInfo CreateByMetadata(InArgument<string> variable, Func<LocationReferenceEnvironment> getEnvironmentFunc)
		{
			return CreateInternal(variable, (variableName) =>
			{
				// The environment chain is listed innermost first, so when several scopes declare
				// the same name the nearest declaration's type wins.
				return getEnvironmentFunc().GetAvailableLocationReferences().FirstOrDefault(v => v.Name == variableName)?.Type;
			});
		}
	}
}
