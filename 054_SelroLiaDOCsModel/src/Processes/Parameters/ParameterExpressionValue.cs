/*
 * Holds a process parameter value written as a formula. The formula is compiled into an expression
 * on first use, evaluated against an event context, and then converted to the type the parameter
 * descriptor expects. Setting the formula drops the cached expression and rebuilds the display
 * name. The formula is stored in, and read back from, a single XML attribute.
 */
#nullable disable
using Strings = SelroLia.DOCs.Resources.Strings;

using System;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.Expressions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
	[Serializable]
	public sealed class ParameterExpressionValue : ParameterValue
	{
		private const string _formulaString = "Formula";

		private string _formula;
		private ExpressionExecuteData _expression;
		private string _name = Strings.Texts.ExpressionText;

		public ParameterExpressionValue()
		{
		}

		public ParameterExpressionValue(ParameterExpressionValue source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			// Only the formula text is copied, so the copy builds its own expression the first
			// time it is used.
			Formula = source.Formula;
		}

		public string Formula
		{
			get => _formula;
			set
			{
				_formula = value;
				// Clearing the cache makes the next Expression access rebuild from the new
				// formula, so an old compiled expression is never evaluated.
				_expression = null;
				_name = FormulaMacroExtensions.GetShortCode(value, Strings.Texts.ExpressionText, 80);
			}
		}

		private ExpressionExecuteData Expression => _expression ??= new ExpressionExecuteData(this);

		internal override object GetValue(EventContext context, ProcessParameterDescriptor descriptor)
		{
			object value = Expression.Calculate(context);

			// The descriptor's own conversion is tried first; the BaseVariablesHelper conversions
			// below are used only when it fails.
			if (descriptor.TryConvertFrom(context, value, out var result))
				return result;

			if (value != null)
			{
				var typeContext = new ProcessTypeDescriptorContext(context.Connection);
				Type sourceType = value.GetType();

				// For an array target such as int[], a single convertible result is wrapped in a
				// one-element array before whole-array conversion is tried.
				if (descriptor.Info.Type.IsArray)
				{
					if (BaseVariablesHelper.CanConvertFrom(typeContext, descriptor.Info.Type.GetElementType(), sourceType))
					{
						var array = Array.CreateInstance(descriptor.Info.Type.GetElementType(), 1);
						array.SetValue(BaseVariablesHelper.ConvertFrom(typeContext, descriptor.Info.Type.GetElementType(), value), 0);
						return array;
					}

					if (BaseVariablesHelper.CanConvertArrayFrom(typeContext, descriptor.Info.Type.GetElementType(), sourceType))
						return BaseVariablesHelper.ConvertArrayFrom(typeContext, descriptor.Info.Type.GetElementType(), value);
				}
				else
				{
					if (BaseVariablesHelper.CanConvertFrom(typeContext, descriptor.Info.Type, sourceType))
						return BaseVariablesHelper.ConvertFrom(typeContext, descriptor.Info.Type, value);
				}
			}

			// A null result, or one that no conversion accepts, is returned unchanged.
			return value;
		}

		internal override bool IsValid(EventContext context)
		{
			return true;
		}

		internal override ParameterValue Copy() => new ParameterExpressionValue(this);
		public override string GetPresentationString() => _name;

		internal override void WriteXml(XmlWriter writer)
		{
			writer.WriteStringAttribute(_formulaString, Formula);
		}

		internal override void ReadXml(XmlReader reader)
		{
			// Assigning through the setter also resets the cached expression and the display name.
			Formula = reader.GetAttribute(_formulaString);
		}

		public override string ToString() => Formula;
	}
}
