/*
 * Collects design-time validation problems for workflow activities by adding ValidationError
 * entries to the metadata given to an activity's metadata callback. Private factories build each
 * kind of entry: warnings carry the isWarning flag and errors do not, while the message text comes
 * from the resource classes. Public helpers test an argument, a child activity or a variable
 * reference, and add an entry only when that test fails. They can be called in any order, and each
 * failure adds its own entry. The same set is written out for ActivityMetadata,
 * NativeActivityMetadata and CodeActivityMetadata, because these are separate types, and the
 * variable checks share two private type predicates.
 */
using System;
using System.Activities;
using System.Activities.Validation;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
	/// <summary>
	/// Класс расширений для <see cref="ActivityMetadata"/>.
	/// </summary>
	public static class ActivityMetadataExtensions
	{
		#region Methods

		/// <summary>
		/// Passing true as the second constructor argument marks the entry as a warning rather than
		/// an error.
		/// </summary>
		private static ValidationError CreateValidationWarning(string message) => new ValidationError(message, true);

		/// <summary>
		/// The warning and error variants build the same text from the argument name through
		/// NotSpecifiedArgumentMessage; only the isWarning flag differs.
		/// </summary>
		private static ValidationError CreateValidationArgumentWarning(string argument) => new ValidationError(argument.NotSpecifiedArgumentMessage(), true);

		private static ValidationError CreateValidationArgumentError(string argument) => new ValidationError(argument.NotSpecifiedArgumentMessage());

		/// <summary>
		/// Inserts the argument name into the ValidateArgumentError resource template, and the
		/// result is always an error.
		/// </summary>
		private static ValidationError CreateValidationMetadataArgumentError(string argument) => new ValidationError(string.Format(Messages.ValidateArgumentError, argument));

		private static ValidationError CreateValidationFunctionError() => new ValidationError(Messages.NotSpecifiedFunctionText);

		public static void AddValidationWarning(this ActivityMetadata metadata, string message)
		{
			metadata.AddValidationError(CreateValidationWarning(message));
		}

		public static void AddValidationArgumentWarning(this ActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentWarning(argument));
		}

		public static void AddValidationArgumentError(this ActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentError(argument));
		}

		/// <summary>
		/// Chooses between the warning and error forms so that VerifyArgument and VerifyActivity
		/// can share one isWarning switch; with their default of false, the entry is an error.
		/// </summary>
		private static void AddValidationArgument(this ActivityMetadata metadata, string argument, bool isWarning)
		{
			if (isWarning)
			{
				metadata.AddValidationError(CreateValidationArgumentWarning(argument));
			}
			else
			{
				metadata.AddValidationError(CreateValidationArgumentError(argument));
			}
		}

		/// <summary>
		/// Adds an entry only when AssertExpression returns false for the argument; name is only
		/// the text placed in the message.
		/// </summary>
		public static void VerifyArgument<T>(this ActivityMetadata metadata, InArgument<T> argument, string name, bool isWarning = false)
		{
			if (!argument.AssertExpression())
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		/// <summary>
		/// A null child activity counts as not specified; any non-null activity passes without
		/// further checks.
		/// </summary>
		public static void VerifyActivity(this ActivityMetadata metadata, Activity activity, string name, bool isWarning = false)
		{
			if (activity == null)
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		public static void AddValidationMetadataArgumentError(this ActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationMetadataArgumentError(argument));
		}

		public static void AddValidationFunctionError(this ActivityMetadata metadata)
		{
			metadata.AddValidationError(CreateValidationFunctionError());
		}

		/// <summary>
		/// Like VerifyActivity, but the null case always yields the function error, with no name
		/// and no warning option.
		/// </summary>
		public static void VerifyFunction(this ActivityMetadata metadata, Activity activity)
		{
			if (activity == null)
			{
				metadata.AddValidationError(CreateValidationFunctionError());
			}
		}

		/// <summary>
		/// Resolves the variable named by the argument and checks its type. Returns null when it
		/// cannot be resolved, otherwise the VariableInfo, even when its type was just reported as
		/// unsupported, so a non-null result does not mean the variable is valid.
		/// </summary>
		public static VariableInfo VerifyVariable(this ActivityMetadata metadata, InArgument<string> argument, string variableCaption = null, Func<Type, bool> verifyTypeFunc = null, bool supportMultiple = false)
		{
			var variableInfo = VariableInfo.Create(argument, metadata);

			if (variableInfo == null)
			{
				// Without a caption, the generic Texts.Variable label names the missing argument;
				// returning here keeps the type check from running on a null VariableInfo.
				metadata.AddValidationArgumentError(variableCaption ?? Texts.Variable);
				return null;
			}

			// CheckVariableFunc returns true when the type is rejected; with no predicate it
			// returns false, so passing null skips the type check.
			if (CheckVariableFunc(variableInfo, verifyTypeFunc, supportMultiple))
			{
				// This string overload of AddValidationError records an error, not a warning,
				// naming the type by its simple Name.
				metadata.AddValidationError(string.Format(Messages.TypeNotSupportedException, variableInfo.Type.Name));
			}

			return variableInfo;
		}

		/// <summary>
		/// Specialises VerifyVariable for accessor types: the caption falls back to the display
		/// name of defaultType, and the predicate accepts a type when AccessorManager maps it to
		/// defaultType.
		/// </summary>
		public static VariableInfo VerifyAccessorVariable(this ActivityMetadata metadata, InArgument<string> argument, Macros.ObjectModel.Types.DefaultSupportedType defaultType = Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, string variableCaption = null, bool supportMultiple = false)
		{
			// supportMultiple goes both into the predicate and into VerifyVariable, so a
			// collection variable can be accepted by either path unwrapping its element type.
			return metadata.VerifyVariable(argument, variableCaption ?? Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultTypeName(defaultType), variableType => CheckVariableTypeFunc(variableType, defaultType, supportMultiple), supportMultiple);
		}

		/// <summary>
		/// Shorthand that fixes defaultType to ReferenceObject and takes an explicit caption; a
		/// string second argument binds to this overload rather than the enum one.
		/// </summary>
		public static VariableInfo VerifyAccessorVariable(this ActivityMetadata metadata, InArgument<string> argument, string variableCaption, bool supportMultiple = false)
		{
			return metadata.VerifyAccessorVariable(argument, Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, variableCaption, supportMultiple);
		}

		/// <summary>
		/// The NativeActivityMetadata helpers below repeat the ActivityMetadata logic line for
		/// line, so a change to one set has to be copied to the other two.
		/// </summary>
		public static void AddValidationWarning(this NativeActivityMetadata metadata, string message)
		{
			metadata.AddValidationError(CreateValidationWarning(message));
		}

		public static void AddValidationArgumentWarning(this NativeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentWarning(argument));
		}

		public static void AddValidationArgumentError(this NativeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentError(argument));
		}

		private static void AddValidationArgument(this NativeActivityMetadata metadata, string argument, bool isWarning)
		{
			if (isWarning)
			{
				metadata.AddValidationError(CreateValidationArgumentWarning(argument));
			}
			else
			{
				metadata.AddValidationError(CreateValidationArgumentError(argument));
			}
		}

		public static void VerifyArgument<T>(this NativeActivityMetadata metadata, InArgument<T> argument, string name, bool isWarning = false)
		{
			if (!argument.AssertExpression())
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		public static void VerifyActivity(this NativeActivityMetadata metadata, Activity activity, string name, bool isWarning = false)
		{
			if (activity == null)
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		public static void AddValidationMetadataArgumentError(this NativeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationMetadataArgumentError(argument));
		}

		public static void AddValidationFunctionError(this NativeActivityMetadata metadata)
		{
			metadata.AddValidationError(CreateValidationFunctionError());
		}

		public static void VerifyFunction(this NativeActivityMetadata metadata, Activity activity)
		{
			if (activity == null)
			{
				metadata.AddValidationError(CreateValidationFunctionError());
			}
		}

		public static VariableInfo VerifyVariable(this NativeActivityMetadata metadata, InArgument<string> argument, string variableCaption = null, Func<Type, bool> verifyTypeFunc = null, bool supportMultiple = false)
		{
			var variableInfo = VariableInfo.Create(argument, metadata);

			if (variableInfo == null)
			{
				metadata.AddValidationArgumentError(variableCaption ?? Texts.Variable);
				return null;
			}

			if (CheckVariableFunc(variableInfo, verifyTypeFunc, supportMultiple))
			{
				metadata.AddValidationError(string.Format(Messages.TypeNotSupportedException, variableInfo.Type.Name));
			}

			return variableInfo;
		}

		public static VariableInfo VerifyAccessorVariable(this NativeActivityMetadata metadata, InArgument<string> argument, Macros.ObjectModel.Types.DefaultSupportedType defaultType = Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, string variableCaption = null, bool supportMultiple = false)
		{
			return metadata.VerifyVariable(argument, variableCaption ?? Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultTypeName(defaultType), variableType => CheckVariableTypeFunc(variableType, defaultType, supportMultiple), supportMultiple);
		}

		public static VariableInfo VerifyAccessorVariable(this NativeActivityMetadata metadata, InArgument<string> argument, string variableCaption, bool supportMultiple = false)
		{
			return metadata.VerifyAccessorVariable(argument, Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, variableCaption, supportMultiple);
		}

		/// <summary>
		/// Third copy of the same helpers, for CodeActivityMetadata.
		/// </summary>
		public static void AddValidationWarning(this CodeActivityMetadata metadata, string message)
		{
			metadata.AddValidationError(CreateValidationWarning(message));
		}

		public static void AddValidationArgumentWarning(this CodeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentWarning(argument));
		}

		public static void AddValidationArgumentError(this CodeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationArgumentError(argument));
		}

		private static void AddValidationArgument(this CodeActivityMetadata metadata, string argument, bool isWarning)
		{
			if (isWarning)
			{
				metadata.AddValidationError(CreateValidationArgumentWarning(argument));
			}
			else
			{
				metadata.AddValidationError(CreateValidationArgumentError(argument));
			}
		}

		public static void VerifyArgument<T>(this CodeActivityMetadata metadata, InArgument<T> argument, string name, bool isWarning = false)
		{
			if (!argument.AssertExpression())
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		public static void VerifyActivity(this CodeActivityMetadata metadata, Activity activity, string name, bool isWarning = false)
		{
			if (activity == null)
			{
				AddValidationArgument(metadata, name, isWarning);
			}
		}

		public static void AddValidationMetadataArgumentError(this CodeActivityMetadata metadata, string argument)
		{
			metadata.AddValidationError(CreateValidationMetadataArgumentError(argument));
		}

		public static void AddValidationFunctionError(this CodeActivityMetadata metadata)
		{
			metadata.AddValidationError(CreateValidationFunctionError());
		}

		public static void VerifyFunction(this CodeActivityMetadata metadata, Activity activity)
		{
			if (activity == null)
			{
				metadata.AddValidationError(CreateValidationFunctionError());
			}
		}

		public static VariableInfo VerifyVariable(this CodeActivityMetadata metadata, InArgument<string> argument, string variableCaption = null, Func<Type, bool> verifyTypeFunc = null, bool supportMultiple = false)
		{
			var variableInfo = VariableInfo.Create(argument, metadata);

			if (variableInfo == null)
			{
				metadata.AddValidationArgumentError(variableCaption ?? Texts.Variable);
				return null;
			}

			if (CheckVariableFunc(variableInfo, verifyTypeFunc, supportMultiple))
			{
				metadata.AddValidationError(string.Format(Messages.TypeNotSupportedException, variableInfo.Type.Name));
			}

			return variableInfo;
		}

		public static VariableInfo VerifyAccessorVariable(this CodeActivityMetadata metadata, InArgument<string> argument, Macros.ObjectModel.Types.DefaultSupportedType defaultType = Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, string variableCaption = null, bool supportMultiple = false)
		{
			return metadata.VerifyVariable(argument, variableCaption ?? Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultTypeName(defaultType), variableType => CheckVariableTypeFunc(variableType, defaultType, supportMultiple), supportMultiple);
		}

		public static VariableInfo VerifyAccessorVariable(this CodeActivityMetadata metadata, InArgument<string> argument, string variableCaption, bool supportMultiple = false)
		{
			return metadata.VerifyAccessorVariable(argument, Macros.ObjectModel.Types.DefaultSupportedType.ReferenceObject, variableCaption, supportMultiple);
		}

		/// <summary>
		/// Lets a native activity register typed Activity&lt;object&gt; children through
		/// SetChildrenCollection, which takes a Collection of Activity.
		/// </summary>
		public static void SetReturnChildrenCollection(this NativeActivityMetadata metadata, System.Collections.ObjectModel.Collection<Activity<object>> children)
		{
			// The children are copied into a new list, so later changes to the source collection
			// are not seen by the metadata. OfType also drops null elements and throws when
			// children itself is null.
			metadata.SetChildrenCollection(new System.Collections.ObjectModel.Collection<Activity>(children.OfType<Activity>().ToList()));
		}

		/// <summary>
		/// Returns true when the variable type is rejected. For example, with supportMultiple true
		/// and a type the predicate rejects, an element type from GetEnumerableAccessorType that
		/// the predicate accepts turns the result to false. If no element type is found, the first
		/// rejection stands.
		/// </summary>
		private static bool CheckVariableFunc(VariableInfo variableInfo, Func<Type, bool> verifyTypeFunc, bool supportMultiple)
		{
			if (verifyTypeFunc == null)
			{
				return false;
			}

			// isManaged is true when the predicate rejects the type directly.
			var isManaged = !verifyTypeFunc(variableInfo.Type);

			if (supportMultiple && isManaged)
			{
				// Reached only after the type itself was rejected and multiple values are allowed.
				var variableType = Macros.ObjectModel.Types.Helpers.AccessorManager.GetEnumerableAccessorType(variableInfo.Type);

				if (variableType != null)
				{
					isManaged = !verifyTypeFunc(variableType.TypeClass);
				}
			}
			return isManaged;
		}

		/// <summary>
		/// Predicate built by VerifyAccessorVariable, where true means accepted. A direct match of
		/// the mapped default type is tried first. Otherwise, when supportMultiple is true, the
		/// enumerable accessor's element class is mapped and compared.
		/// </summary>
		private static bool CheckVariableTypeFunc(Type variableType, Macros.ObjectModel.Types.DefaultSupportedType defaultType, bool supportMultiple)
		{
			if (Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultSupportedType(variableType) == defaultType)
			{
				return true;
			}

			if (supportMultiple)
			{
				var type = Macros.ObjectModel.Types.Helpers.AccessorManager.GetEnumerableAccessorType(variableType);

				if (type != null && Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultSupportedType(type.TypeClass) == defaultType)
				{
					return true;
				}
			}

			// Also reached when supportMultiple is false or when no enumerable accessor type is
			// found.
			return false;
		}
		#endregion
	}
}
