/*
 * Guards called before deleting or editing a parameter. Each method throws ArgumentNullException
 * for a null parameter, then throws when one condition on its system, index, extended or alias
 * flags holds. Nothing is changed; a method either returns or throws.
 */
using System;

using Data = SelroLia.DOCs.Data;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	internal static class ParameterInfoValidator
	{
		public static void ThrowIfTryDeleteSystemParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// System parameters cannot be deleted. The exception carries the parameter name as its
			// paramName.
			if (parameterInfo.IsSystem)
			{
				throw new ArgumentException(Messages.CannotDeleteSystemParameter, parameterInfo.Name);
			}
		}

		public static void ThrowIfTryDeleteSystemObject(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// Deletion is blocked for any system object type other than NotSystem, such as
			// Undeletable, ReadOnly or NotChange.
			if (parameterInfo.Source.SystemType != Data.SystemObjectType.NotSystem)
			{
				throw new InvalidOperationException(String.Format(Messages.CannotDeleteSystemObject, parameterInfo));
			}
		}

		public static void ThrowIfTryDeleteUniqueIndexParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// Any index at all that includes the parameter blocks deletion, not only unique ones.
			if (parameterInfo.GetIndexes().Count > 0)
			{
				throw new InvalidOperationException(String.Format(Messages.CanNotDeleteUniqueIndexParameter, parameterInfo));
			}
		}

		public static void ThrowIfCannotEditSystemObject(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// Editing is blocked only for ReadOnly. Other system object types, such as
			// Undeletable, can still be edited.
			if (parameterInfo.Source.SystemType == Data.SystemObjectType.ReadOnly)
			{
				throw new InvalidOperationException(String.Format(Messages.CannotEditSystemObject, parameterInfo));
			}
		}

		public static void ThrowIfExtendedParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// Extended parameters are rejected outright, whatever their IsVirtual value.
			if (parameterInfo.IsExtended)
			{
				throw new InvalidOperationException(Messages.ParameterIsExtendedException);
			}
		}

		public static void ThrowIfNotExtendedAndIsAliasParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// The extended check comes first. A parameter that is neither extended nor virtual
			// gets the not-extended message.
			if (!parameterInfo.IsExtended)
			{
				throw new InvalidOperationException(Messages.ParameterIsNotExtendedException);
			}

			// An extended parameter that is also virtual counts as an alias and is rejected.
			if (parameterInfo.IsVirtual)
			{
				throw new InvalidOperationException(Messages.ParameterIsAliasException);
			}
		}

		public static void ThrowIfNotExtendedParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			if (!parameterInfo.IsExtended)
			{
				throw new InvalidOperationException(Messages.ParameterIsNotExtendedException);
			}
		}

		public static void ThrowIfAliasedParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// An alias here means extended and virtual together. A virtual parameter that is not
			// extended passes.
			if (parameterInfo.IsExtended && parameterInfo.IsVirtual)
			{
				throw new InvalidOperationException(Messages.ParameterIsAliasException);
			}
		}

		public static void ThrowIfNotAliasedParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException("parameterInfo");
			}

			// This is the exact negation of ThrowIfAliasedParameter's condition, so exactly one of
			// the two throws for any non-null parameter.
			if (!parameterInfo.IsExtended || !parameterInfo.IsVirtual)
			{
				throw new InvalidOperationException(Messages.ParameterIsNotAliasException);
			}
		}
	}
}
