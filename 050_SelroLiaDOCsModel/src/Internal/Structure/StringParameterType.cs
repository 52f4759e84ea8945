/*
 * Defines the string parameter types. An abstract base sets the shared rules: a string default
 * value, no nullable support, full-text eligibility, the string comparison operators and creation
 * of string parameter objects. Each subclass sets a name, a maximum size, size support and
 * indexing. Some replace the conversion list, and the password type adds its own parameter class.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	abstract class StringParameterType : ParameterType
	{
		protected StringParameterType(ParameterTypeId typeId)
			: base(typeId)
		{
		}

		public override string FullName
		{
			// Example: the NVarChar type renders its name, the length label, 4000 and the short
			// character label, in that order.
			get { return string.Format("{0} ({1} {2} {3})", Name, Resources.Strings.Texts.Lenght, MaxSize, Resources.Strings.Texts.CharactersCountShort); }
		}

		public override Type LanguageType
		{
			get { return typeof(string); }
		}

		public override object DefaultValue
		{
			// An empty string is the default, and SupportsNullable is false, so string parameters
			// start empty rather than null.
			get { return string.Empty; }
		}

		public override bool IsString
		{
			get { return true; }
		}

		public override bool IsVariantSize
		{
			get { return true; }
		}

		public override bool SupportsNullable
		{
			get { return false; }
		}

		public override bool CanBeFullTextSearchEnabled
		{
			get { return true; }
		}

		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> typesList = new List<ParameterType>();
			AddStringTypes(typesList);
			// AddStringTypes fills in the string types, and this instance is then removed so a
			// type never lists itself as a conversion target.
			typesList.Remove(this);
			return typesList;
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.GreaterThan,
				ComparisonOperator.LessThan,
				ComparisonOperator.ContainsSubstring,
				ComparisonOperator.NotContainSubstring,
				ComparisonOperator.StartsWithSubstring,
				ComparisonOperator.EndsWithSubstring,
				ComparisonOperator.IsEmptyString,
				ComparisonOperator.IsNotEmptyString,
				ComparisonOperator.MatchMask,
				ComparisonOperator.NotMatchMask,
			};
		}

		/// <summary>
		/// Создает параметр, соответствующий данному типу параметра.
		/// </summary>
		/// <param name="owner">Владелец параметра.</param>
		/// <param name="info">Информация о параметре.</param>
		/// <returns>Параметр.</returns>
		internal override Parameter CreateParameter(ParameterCollection owner, ParameterInfo info)
		{
			// Extended parameter infos get ExtendedStringParameter; all others get a plain
			// StringParameter.
			if (!info.IsExtended)
				return new Model.Parameters.StringParameter(owner, info);
			return new Model.Parameters.ExtendedStringParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Model.Parameters.StringParameter);
		}
	}

	class CharParameterType : StringParameterType
	{
		public CharParameterType()
			: base(ParameterTypeId.Char)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.CharParameterTypeText; }
		}

		public override int MaxSize
		{
			// Char and VarChar allow 8000 characters, while NChar and NVarChar allow 4000.
			get { return 8000; }
		}

		public override bool IsVariantSize
		{
			// Overrides the base, so Char is fixed-size.
			get { return false; }
		}

		public override bool SupportsSize
		{
			get { return true; }
		}
	}

	class VarCharParameterType : StringParameterType
	{
		public VarCharParameterType()
			: base(ParameterTypeId.VarChar)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.VarCharParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 8000; }
		}

		public override bool SupportsSize
		{
			get { return true; }
		}

		/// <summary>
		/// Only VarChar and NVarChar also support a max size in addition to an explicit size.
		/// </summary>
		public override bool SupportsMaxSize
		{
			get { return true; }
		}
	}

	class TextParameterType : StringParameterType
	{
		public TextParameterType()
			: base(ParameterTypeId.Text)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.TextParameterTypeText; }
		}

		public override int MaxSize
		{
			// int.MaxValue, that is 2147483647, together with AlwaysMaxSize means no per-parameter
			// size is set.
			get { return int.MaxValue; }
		}

		public override bool AlwaysMaxSize
		{
			get { return true; }
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		/// <summary>
		/// Replaces the inherited list, so Text converts only to these three long types.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			return new List<ParameterType>
			{
				ParameterType.NText,
				ParameterType.Html,
				ParameterType.Rtf
			};
		}
	}

	class NCharParameterType : StringParameterType
	{
		public NCharParameterType()
			: base(ParameterTypeId.NChar)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.NCharParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 4000; }
		}

		/// <summary>
		/// Fixed-size, like Char.
		/// </summary>
		public override bool IsVariantSize
		{
			get { return false; }
		}

		public override bool SupportsSize
		{
			get { return true; }
		}
	}

	class NVarCharParameterType : StringParameterType
	{
		public NVarCharParameterType()
			: base(ParameterTypeId.NVarChar)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.NVarCharParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 4000; }
		}

		public override bool SupportsSize
		{
			get { return true; }
		}

		public override bool SupportsMaxSize
		{
			get { return true; }
		}
	}

	class PasswordParameterType : StringParameterType
	{
		public PasswordParameterType()
			: base(ParameterTypeId.Password)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.PasswordParameterTypeText; }
		}

		public override int MaxSize
		{
			// Capped at 512 characters and always stored at that size.
			get { return 512; }
		}

		public override bool AlwaysMaxSize
		{
			get { return true; }
		}

		/// <summary>
		/// Passwords are excluded from indexes, full-text search, unique indexes and value lists.
		/// </summary>
		public override bool CanBeIndexed
		{
			get { return false; }
		}

		public override bool CanBeFullTextSearchEnabled
		{
			get { return false; }
		}

		public override bool CanUseInUniqueIndex
		{
			get { return false; }
		}

		public override bool SupportsValueList
		{
			get { return false; }
		}

		public override List<ParameterType> GetConversionList()
		{
			return new List<ParameterType>
			{
				ParameterType.Text,
				ParameterType.NText
			};
		}

		/// <summary>
		/// Overrides the base factory, so password parameters use their own class whether the info
		/// is extended or not.
		/// </summary>
		internal override Parameter CreateParameter(ParameterCollection owner, ParameterInfo info)
		{
			return new Model.Parameters.PasswordParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Model.Parameters.PasswordParameter);
		}
	}

	class NTextParameterType : StringParameterType
	{
		public NTextParameterType()
			: base(ParameterTypeId.NText)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.NTextParameterTypeText; }
		}

		public override int MaxSize
		{
			// 536870911 is 2^29 - 1. NText, Html and Rtf share this limit.
			get { return 536870911; }
		}

		public override bool AlwaysMaxSize
		{
			get { return true; }
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		public override List<ParameterType> GetConversionList()
		{
			return new List<ParameterType>
			{
				ParameterType.Text,
				ParameterType.Html,
				ParameterType.Rtf
			};
		}
	}

	class HtmlParameterType : StringParameterType
    {
        public HtmlParameterType()
            : base(ParameterTypeId.Html)
        {
        }

        public override string Name
        {
            get { return Resources.Strings.Texts.StringTypeFormatHTML; }
        }

        public override int MaxSize
        {
            get { return 536870911; }
        }

        public override bool AlwaysMaxSize
        {
            get { return true; }
        }

        public override bool CanBeIndexed
        {
            get { return false; }
        }

        public override List<ParameterType> GetConversionList()
        {
            return new List<ParameterType>
            {
                ParameterType.Text,
                ParameterType.NText
            };
        }

        /// <summary>
        /// Html and Rtf are the only types here that opt out of encryption.
        /// </summary>
        public override bool CanBeEncrypted
        {
            get { return false; }
        }
    }

	class RtfParameterType : StringParameterType
	{
		public RtfParameterType()
			: base(ParameterTypeId.Rtf)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.StringTypeFormatFormatedText; }
		}

		public override int MaxSize
		{
			get { return 536870911; }
		}

		public override bool AlwaysMaxSize
		{
			get { return true; }
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		public override List<ParameterType> GetConversionList()
		{
			return new List<ParameterType>
			{
				ParameterType.Text,
				ParameterType.NText
			};
		}

		public override bool CanBeEncrypted
		{
			get { return false; }
		}
	}

	class XmlParameterType : StringParameterType
	{
		public XmlParameterType()
			: base(ParameterTypeId.Rtf)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.StringXmlParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return int.MaxValue; }
		}

		public override bool IsSupported
		{
			// Marked as unsupported, unlike every other string type shown.
			get { return false; }
		}
	}
}
