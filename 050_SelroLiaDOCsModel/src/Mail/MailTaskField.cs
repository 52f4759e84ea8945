/*
 * A mail field that does not apply to messages and can parse enum values by name. The three
 * shorter constructors pass null for whichever of the string-value delegate or enum type they
 * omit.
 */
using System;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTaskField : MailField
	{
		#region ОПИСАНИЕ ПОЛЕЙ

		private Type _enumType;

		#endregion

		#region КОНСТРУКТОРЫ

		public MailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate)
			: this(name, title, type, nullable, getValueDelegate, null, null)
		{
		}

		public MailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate, Type enumType)
			: this(name, title, type, nullable, getValueDelegate, null, enumType)
		{
		}

		public MailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate, GetMailFieldStringValueDelegate getStringValueDelegate)
			: this(name, title, type, nullable, getValueDelegate, getStringValueDelegate, null)
		{
		}

		public MailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate, GetMailFieldStringValueDelegate getStringValueDelegate, Type enumType)
			: base(name, title, type, nullable, getValueDelegate, getStringValueDelegate)
		{
			_enumType = enumType;
		}

		#endregion

		#region СВОЙСТВА

		public override bool SupportsMessages
		{
			get { return false; }
		}

		#endregion

		#region МЕТОДЫ

		/// <summary>
		/// With no enum type, parsing goes to the base class and uses the provider and operator.
		/// Otherwise Enum.Parse matches names case-sensitively, also accepts numeric strings, and
		/// throws ArgumentException on an unknown name. In that case the provider and operator are
		/// ignored.
		/// </summary>
		public override object Parse(ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null)
		{
			if (_enumType == null) return base.Parse(connection, str, provider, @operator);
			return Enum.Parse(_enumType, str);
		}

		#endregion
	}
}
