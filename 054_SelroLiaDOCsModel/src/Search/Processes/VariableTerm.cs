/*
 * Matches a process variable's value against an operand under a comparison operator, and stores
 * that setup as XML. The operand sits in one private field and can be a single value, a list,
 * another variable or a formula macro. Matching first turns the operand into the variable's own
 * type through the variable's conversion methods. For array variables, equality and null tests
 * work on whole sequences, and every other case goes to the operator's Compare. ReadXml and
 * WriteXml keep the same layout: attributes describe the variable, and at most one child element
 * (Formula, Variable, Values or Value) carries the operand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Processes
{
	public class VariableTerm : Term
	{
		public enum Attributes
		{
			Name = 0,
			Comment = 1,
			Type = 2,
			IsArray = 3
		}

		/// <summary>
		/// The operand. Null means there is no operand; otherwise it holds a FormulaMacro, a
		/// Variable, a list of values or a single value.
		/// </summary>
		private object _value;

		public override string ParameterName => Variable?.Name;

		public ProcessVariable Variable { get; set; }

		public VariableTerm()
		{
		}

		public VariableTerm(ProcessVariable variable, ComparisonOperator @operator, object value = null)
		{
			Variable = variable;
			Operator = @operator;
			_value = value;
		}

		public VariableTerm(LogicalOperator logicalOperator)
			: base(logicalOperator)
		{
		}

		public VariableTerm(TermGroup owner)
			: base(owner)
		{
		}

		public VariableTerm(TermGroup owner, LogicalOperator logicalOperator)
			: base(owner, logicalOperator)
		{
		}

		/// <summary>
		/// The variable is cloned and then cast with "as", so Variable ends up null if Clone
		/// returns something other than a ProcessVariable.
		/// </summary>
		public VariableTerm(VariableTerm source, TermGroup owner)
			: base(source, owner)
		{
			Variable = source.Variable?.Clone() as ProcessVariable;
			_value = source.Value;
		}

		public override TermGroupItem Clone(TermGroup owner)
		{
			return new VariableTerm(this, owner);
		}

		protected override object GetValue()
		{
			return _value;
		}

		protected override void SetValue(object value)
		{
			_value = value;
		}

		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			// A term without a variable never matches.
			if (Variable == null)
			{
				return false;
			}
			object operand = _value;
			if (Operator.SupportsSecondOperand)
			{
				// A Variable operand is replaced by its current value, so the comparison uses that
				// value rather than the variable object.
				Variable variable = operand as Variable;
				if (variable != null)
				{
					operand = variable.Value;
				}
				// In list mode, null items and items the variable cannot convert are dropped. For
				// array variables, each converted item is itself enumerable and is flattened into
				// the list; a null conversion adds one null entry instead.
				if (Operator.RequireValueList || Variable.IsArray)
				{
					if (operand is IEnumerable enumerable)
					{
						List<object> list = new List<object>();
						foreach (object item in enumerable)
						{
							if (item != null && Variable.CanConvertFrom(item.GetType()))
							{
								object converted = Variable.ConvertFrom(item);
								if (Variable.IsArray)
								{
									if (converted != null)
									{
										list.AddRange(((IEnumerable)converted).OfType<object>());
									}
									else
									{
										list.Add(null);
									}
								}
								else
								{
									list.Add(converted);
								}
							}
						}
						operand = list;
					}
					else
					{
						// A list is needed here, so an operand that cannot be enumerated becomes
						// null.
						operand = null;
					}
				}
				else if (operand != null && Variable.CanConvertFrom(operand.GetType()))
				{
					operand = Variable.ConvertFrom(operand);
				}
			}
			// For arrays, a null variable value or operand counts as an empty sequence. Equal
			// compares elements in order, so [1,2] against [2,1] is false. Operator types other
			// than the four handled here fall through to Operator.Compare.
			if (Variable.IsArray)
			{
				IEnumerable<object> arg = ((Variable.Value as IEnumerable) ?? Array.Empty<object>()).OfType<object>();
				switch (Operator.Type)
				{
				case ComparisonOperatorType.Equal:
					return arg.SequenceEqual(((operand as IEnumerable) ?? Array.Empty<object>()).OfType<object>());
				case ComparisonOperatorType.NotEqual:
					return !arg.SequenceEqual(((operand as IEnumerable) ?? Array.Empty<object>()).OfType<object>());
				case ComparisonOperatorType.IsNotNull:
					return arg.Any((object v) => v != null);
				case ComparisonOperatorType.IsNull:
					// True for an empty array or one whose elements are all null, such as [null,
					// null].
					return !arg.Any((object v) => v != null);
				}
			}
			return Operator.Compare(Variable.Value, operand);
		}

		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			// Adds the rule that a term must have a variable to the base class's validity checks.
			return base.IsValid(formulaContext, throwOnError) && Variable != null;
		}

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			_value = null;
			// All attributes, and IsEmptyElement, are read before ReadStartElement because that
			// call moves the reader past the start tag.
			string name = reader.GetAttribute("Name");
			string comment = reader.GetAttribute("Comment");
			string typeName = reader.GetAttribute("Type");
			string isArrayText = reader.GetAttribute("IsArray");
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			Type type = Type.GetType(typeName, throwOnError: false, ignoreCase: true);
			// If the type cannot be resolved or IsArray does not parse as a bool, the method
			// returns with Variable left as it was and no operand.
			if ((object)type == null || !bool.TryParse(isArrayText, out var isArray))
			{
				return;
			}
			// Creating a variable needs the connection attached to the reader; without one this
			// throws ArgumentNullException.
			ServerConnection connection = reader.GetConnection() ?? throw new ArgumentNullException("connection");
			Variable = ProcessVariable.Create(connection, type, isArray);
			Variable.Name = name;
			Variable.Comment = comment;
			if (isEmptyElement)
			{
				return;
			}
			if (reader.IsStartElement("Formula"))
			{
				FormulaMacro formulaMacro = null;
				string formulaTypeName = reader.GetAttribute("Type");
				if (!string.IsNullOrEmpty(formulaTypeName))
				{
					// Uses the FormulaMacro subclass named in the Type attribute when it resolves
					// and derives from FormulaMacro; otherwise it falls back to the base
					// FormulaMacro.
					Type formulaType = Type.GetType(formulaTypeName, throwOnError: false);
					if ((object)formulaType != null && typeof(FormulaMacro).IsAssignableFrom(formulaType))
					{
						formulaMacro = (FormulaMacro)Activator.CreateInstance(formulaType);
					}
				}
				if (formulaMacro == null)
				{
					formulaMacro = new FormulaMacro();
				}
				formulaMacro.ReadXml(reader);
				_value = formulaMacro;
			}
			else if (reader.IsStartElement("Variable"))
			{
				string valueName = reader.GetAttribute("Name");
				string valueComment = reader.GetAttribute("Comment");
				string valueTypeName = reader.GetAttribute("Type");
				string valueIsArrayText = reader.GetAttribute("IsArray");
				reader.ReadStartElement();
				_value = null;
				Type valueVariableType = Type.GetType(valueTypeName, throwOnError: false, ignoreCase: true);
				if ((object)valueVariableType != null && bool.TryParse(valueIsArrayText, out var valueIsArray))
				{
					// A variable used as an operand is rebuilt from its descriptor only. If its
					// type cannot be resolved, the operand stays null.
					ProcessVariable processVariable = ProcessVariable.Create(connection, valueVariableType, valueIsArray);
					processVariable.Name = valueName;
					processVariable.Comment = valueComment;
					_value = processVariable;
				}
			}
			else if (reader.IsStartElement("Values"))
			{
				isEmptyElement = reader.IsEmptyElement;
				reader.ReadStartElement("Values");
				// An empty Values element leaves the operand null, not an empty list.
				if (!isEmptyElement)
				{
					List<object> list = new List<object>();
					while (reader.IsStartElement("Value"))
					{
						// Each Value element's text is turned back into a value by the term's own
						// variable.
						list.Add(Variable.DeserializeValue(reader.ReadElementContentAsString()));
					}
					reader.ReadEndElement();
					_value = list;
				}
			}
			else
			{
				// No known child element, so the element's text is taken as a single serialized
				// value.
				_value = Variable.DeserializeValue(reader.ReadElementContentAsString());
			}
			// Closes the term's own element.
			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			// Without a variable only the base attributes are written, and ReadXml will then find
			// no type and leave the operand unset.
			if (Variable == null)
			{
				return;
			}
			writer.WriteAttributeString("Name", Variable.Name);
			if (!string.IsNullOrWhiteSpace(Variable.Comment))
			{
				writer.WriteAttributeString("Comment", Variable.Comment);
			}
			writer.WriteAttributeString("Type", StringsHelper.GetTypeName(Variable.Type));
			writer.WriteAttributeString("IsArray", Variable.IsArray.ToString());
			// Nothing after the attributes is written when the operator takes no second operand or
			// there is no operand.
			if (Operator == null || !Operator.SupportsSecondOperand || _value == null)
			{
				return;
			}
			if (_value is FormulaMacro formulaMacro)
			{
				writer.WriteStartElement("Formula");
				Type type = _value.GetType();
				// The Type attribute is only written for subclasses, which matches ReadXml falling
				// back to the base FormulaMacro when the attribute is absent.
				if (type != typeof(FormulaMacro))
				{
					writer.WriteAttributeString("Type", StringsHelper.GetTypeName(type));
				}
				((IXmlSerializable)formulaMacro).WriteXml(writer);
				writer.WriteEndElement();
			}
			else if (_value is Variable variable)
			{
				writer.WriteStartElement("Variable");
				writer.WriteAttributeString("Name", variable.Name);
				if (!string.IsNullOrWhiteSpace(variable.Comment))
				{
					writer.WriteAttributeString("Comment", variable.Comment);
				}
				writer.WriteAttributeString("Type", StringsHelper.GetTypeName(variable.Type));
				writer.WriteAttributeString("IsArray", variable.IsArray.ToString());
				writer.WriteEndElement();
			}
			else if (Operator.RequireValueList || Variable.IsArray)
			{
				// In list mode, a value that cannot be enumerated writes no child element at all.
				if (_value is IEnumerable enumerable)
				{
					writer.WriteStartElement("Values");
					foreach (object item in enumerable)
					{
						writer.WriteElementString("Value", Variable.SerializeValue(item));
					}
					writer.WriteEndElement();
				}
			}
			else
			{
				writer.WriteElementString("Value", Variable.SerializeValue(_value));
			}
		}

		/// <summary>
		/// Builds text such as [label "X"] op 'value'. A null operator shows as "?", and a missing
		/// operand shows as NULL.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder().Append('[').Append(Texts.Variable).Append(" \"")
				.Append(ParameterName)
				.Append("\"]")
				.Append(' ')
				.Append((object)Operator == null ? "?" : Operator.ToString());
			if (Operator != null && Operator.SupportsSecondOperand)
			{
				stringBuilder.Append(' ');
				if (base.Value == null)
				{
					stringBuilder.Append("NULL");
				}
				else
				{
					stringBuilder.Append('\'');
					// Strings are kept out of the list branch so they are not split into
					// characters. A list of "a", null and 5 renders as 'a', the empty-value text,
					// then 5, joined by commas and wrapped in one pair of quotes.
					if ((Operator.RequireValueList || Variable.IsArray) && base.Value is IEnumerable enumerable && !(base.Value is string))
					{
						bool flag = false;
						foreach (object item in enumerable)
						{
							if (flag)
							{
								stringBuilder.Append(", ");
							}
							if (item == null)
							{
								stringBuilder.Append(Messages.EmptyValue);
							}
							else if (item is string)
							{
								stringBuilder.Append('\'').Append(GetValueDisplayString(item)).Append('\'');
							}
							else
							{
								stringBuilder.Append(item);
							}
							flag = true;
						}
					}
					else if (base.Value is Variable)
					{
						stringBuilder.Append(Texts.Variable).Append(" \"").Append(base.Value)
							.Append('"');
					}
					else
					{
						stringBuilder.Append(GetValueDisplayString(base.Value));
					}
					stringBuilder.Append('\'');
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// DateTimeParameterOffset values get their display text; any other value uses ToString.
		/// </summary>
		private static string GetValueDisplayString(object value)
		{
			return value switch
			{
				DateTimeParameterOffset value2 => DateTimeParameterOffsetExtensions.GetDisplayText(value2, ""), 
				_ => value.ToString(), 
			};
		}
	}
}
