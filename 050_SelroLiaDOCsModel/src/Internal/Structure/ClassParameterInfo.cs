/*
 * Models the system parameter holding an object's class as a string-typed parameter whose values
 * resolve to ClassObject entries in the group's class list. Values may come in as ClassObject, int
 * id, Guid or text. FindClassObject maps each of these to a class, and the serialize, convert,
 * server-value and validation paths all depend on it. ReferencePath values skip this resolution
 * and go to the base implementation.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ClassParameterInfo : SystemParameterInfo
	{
		public ClassParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("21D0BC93-0AA4-4172-AB1D-24768483C150"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.NVarChar; }
		}

		public override int Length
		{
			get { return -1; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.Class; }
		}

		public override string Comment
		{
			get { return Resources.Strings.Texts.ObjectType; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.Class; }
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Beyond equality and set membership, only this parameter offers the inheritance
			// operators, which compare against a class hierarchy.
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.IsInheritFrom,
				ComparisonOperator.IsNotInheritFrom
			};
		}

		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			// A value that cannot be resolved to a class serializes as null instead of throwing
			// here.
			ClassObject classObject = ConvertTermValueCore<ClassObject>(value, true, FindClassObject);
			if (classObject == null)
				return null;
			return classObject.ToString(mode);
		}

		public override object GetFormat(Type formatType)
		{
			// Requests for ICustomFormatter get a class-specific formatter; any other format type
			// falls back to the base.
			if (formatType == typeof(ICustomFormatter))
				return new ClassParameterFormatter();
			return base.GetFormat(formatType);
		}

        public override object ParseValue(string value)
        {
            // Null or empty text parses to null; any other text is looked up in the group's
            // classes by string.
            if ( !String.IsNullOrEmpty(value) )
                return Group.Classes.Find(value);

            return null;
        }

        internal override object ConvertTermValue(object value)
		{
			// Null returns early, which also keeps null from reaching FindClassObject, where
			// value.ToString() would fail.
			if (value == null)
				return null;

			// The success flag is ignored: whatever TryConvertTermValue leaves in value is
			// returned.
			TryConvertTermValue(ref value, false, FindClassObject);
			return value;
		}

		internal override object GetServerTermValue(object value)
		{
			// An int is passed through to the server as the id without a lookup. Other values are
			// resolved to a class and sent as its search id, or null if no class matches.
			if (value is ReferencePath reference)
				return base.GetServerTermValue(value);
			else if (value is int id)
				return id;
			return ConvertTermValueCore<ClassObject>(value, FindClassObject)?.GetSearchId();
		}

		internal override bool IsValidTermValue(object value, Term term, bool throwOnError)
		{
			if (value is ReferencePath reference)
				return base.IsValidTermValue(value, term, throwOnError);

			if (!TryConvertTermValue(ref value, throwOnError, FindClassObject))
				return false;

			// Validation runs against the converted ClassObject, not the raw input.
			return IsValidTermValue(value, term, typeof(ClassObject), false, throwOnError);
		}

		private ClassObject FindClassObject(object value)
		{
			// The type checks run in order. An int or Guid uses its typed lookup, and everything
			// else is matched by its text, so the string "5" is searched as text, not as id 5.
			if (value is int intValue)
				return Group.Classes.Find(intValue);
			if (value is Guid guidValue)
				return Group.Classes.Find(guidValue);
			return Group.Classes.Find(value.ToString());
		}
	}
}
