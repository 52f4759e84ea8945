/*
 * Describes a named, typed variable and builds camel-case identifier names from free text or from
 * a type, falling back to "variable" when no usable name results.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	public sealed class VariableDescription
	{
		public VariableDescription()
		{
		}

		public VariableDescription(string name, Type type)
		{
			Name = name;
			Type = type;
		}

		public string Name { set; get; }
		public Type Type { set; get; }

		public static string GetCurrentVariableName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			string value = char.ToLower(name[0]) + name.Substring(1, name.Length - 1);
			var result = new StringBuilder();
			bool nextUpper = false;
			// Only the first character is lowercased. A space is dropped and marks the next kept
			// character for uppercase; other non-alphanumerics are dropped without clearing that
			// mark. So "Current object" becomes "currentObject" and "Order - total" becomes
			// "orderTotal".
			foreach (char @char in value)
			{
				if (@char == ' ')
				{
					nextUpper = true;
				}
				else if (char.IsLetterOrDigit(@char))
				{
					if (nextUpper)
					{
						nextUpper = false;
						result.Append(char.ToUpper(@char));
					}
					else
					{
						result.Append(@char);
					}
				}
			}

			// An empty result, or one that starts with a digit (for example from "2nd"), yields
			// "variable".
			if (result.Length == 0 || !char.IsLetter(result[0]))
			{
				return "variable";
			}

			return result.ToString();
		}

		public static string GetCurrentVariableName(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			return GetCurrentVariableName(GetCurrentTypeName(type));
		}

		private static string GetCurrentTypeName(Type type)
		{
			var genericTypes = type.GetGenericArguments();
			if (genericTypes.Length > 0)
			{
				// Strips the two-character arity suffix and appends the argument type names
				// recursively. So List`1 of String gives "ListString", which the public overload
				// turns into "listString".
				var builder = new StringBuilder(type.Name.Substring(0, type.Name.Length - 2));
				foreach (var genericType in genericTypes)
				{
					builder.Append(GetCurrentTypeName(genericType));
				}
				return builder.ToString();
			}
			return type.Name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
