/*
 * Keeps one variable property whose value is computed from a C# expression. The expression is
 * wrapped into the source of a small Formula class and handed to a macro bound to this object.
 * CalculateWithUnit takes the result from the base class's CalculateValue, converts it with the
 * unit service and writes it back inside a modification of the master object. Change stores an
 * expression and value pair within one change session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.MeasureUnits;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData.VariableDataParameters
{
    /// <summary>
    /// Объект справочника вариативных свойств.
    /// </summary>
    public class VariableDataParametersReferenceObject : MacroComputableParameter<VariableDataParametersReference>, ICalculatedTechnologicalParameterWithUnit, IComputableParameter
    {
        /// <summary>
        /// Ключи атрибутов объекта справочника вариативных свойств.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование.
            /// </summary>
            public static readonly Guid Name = new Guid("b4ce310d-b430-4ddf-bc04-96359d62c862");

            /// <summary>
            /// Выражение.
            /// </summary>
            public static readonly Guid Expression = new Guid("5df19287-fc21-4cb9-8345-42e03072e846");

            /// <summary>
            /// Единица измерения.
            /// </summary>
            public static readonly Guid Unit = new Guid("674617df-39a2-45f2-9d0b-7fa94deccbe8");

            /// <summary>
            /// Значение.
            /// </summary>
            public static readonly Guid Value = new Guid("2deb2afb-7aa7-479b-83a8-27df4866d1d7");

            /// <summary>
            /// Описание.
            /// </summary>
            public static readonly Guid Description = new Guid("da7b3d43-71d2-4ea6-b89e-dec6ee6ef6e8");
        }
		
		/// <summary>
		/// Создать объект справочника вариативных свойств.
		/// </summary>
		public VariableDataParametersReferenceObject(VariableDataParametersReference reference) : base(reference)
		{
		}
		
		/// <summary>
		/// Класс описывающий тип вариативного свойства.
		/// </summary>
		public new VariableDataParametersType Class
		{
			get
			{
				// A direct cast, so a class of any other type throws InvalidCastException here
				// instead of returning null.
				return (VariableDataParametersType)base.Class;
			}
		}

	    /// <summary>
	    /// Maps the base class's name, value and expression keys to the attribute keys of this
	    /// reference.
	    /// </summary>
	    protected override Guid NameGuid { get; } = FieldKeys.Name;
	    protected override Guid ValueGuid { get; } = FieldKeys.Value;
	    protected override Guid ExpressionGuid { get; } = FieldKeys.Expression;

	    /// <summary>
	    /// Every object of the owning reference counts as the same type as this one.
	    /// </summary>
	    protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
		    => Reference.Objects;

		/// <summary>
		/// Атрибут (параметр) "Единица измерения"
		/// </summary>
		public GuidParameter Unit
		{
			get
			{
				return (GuidParameter)this[FieldKeys.Unit];
			}
		}

		/// <summary>
		/// Атрибут (параметр) "Описание"
		/// </summary>
		public StringParameter Description
		{
			get
			{
				return (StringParameter)this[FieldKeys.Description];
			}
		}

		/// <summary>
		/// The macro gets the generated source text and this object, not the raw expression.
		/// </summary>
		protected override IParameterMacro CreateParameterMacro(string expression, string defaultValue)
        {
            var code = CreateCode(expression);
			return new VariableDataTechnologicalParametersMacro(this, code);
        }

		/// <summary>
		/// Produces the full source of a class deriving from MacroProvider whose Calculate method
		/// returns the expression's result as a string.
		/// </summary>
		private string CreateCode(string expression)
        {
            var sb = new StringBuilder();
            sb.AppendLine("using System;");
            sb.AppendLine("using SelroLia.DOCs.Model.Macros;");
            sb.AppendLine("using SelroLia.DOCs.Model.Macros.ObjectModel;");

            sb.AppendLine("public class Formula : MacroProvider");
            sb.AppendLine("{");
            sb.AppendLine("     public Formula(MacroContext context) : base(context)");
            sb.AppendLine("     {");
            sb.AppendLine("     }");
            sb.AppendLine("");
            sb.AppendLine("     public string Calculate()");
            sb.AppendLine("     {");
            // The expression is pasted in unchanged as the right side of a var declaration, so it
            // must be a valid C# expression; for "2 * 3" the line reads "var result = 2 * 3;" and
            // Calculate returns "6".
            sb.AppendLine($"        var result = {expression};");
            sb.AppendLine("         return result.ToString();");
            sb.AppendLine("     }");
            sb.AppendLine("}");

            return sb.ToString();
        }

        public void CalculateWithUnit(IUnitConverterService unitConverterService)
        {
            var operationResult = CalculateValue();
            var convertValue = unitConverterService.Convert(operationResult, this);
            // NaN from the converter leaves the unconverted result in place. Any other value
            // replaces it with three decimals, so 1.5 becomes "1.500" in the current culture's
            // format.
            if (!double.IsNaN(convertValue))
                operationResult = convertValue.ToString("F3");

            // The value is written inside the master's modification, with this object's own
            // modification nested in it.
            Master.Modify(master =>
            {
                this.Modify(p => p.Value.Value = operationResult);
            });
        }

	    public Guid GetUnitObjectGuid()
		    => base[TechnologicalParameter.TechnologicalParameterParameters.MeasureUnit].GetGuid();
	
	    public void Change(string expression, string value)
        {
            try
            {
                // An already open change session is reused, but EndChanges below still runs in
                // both cases.
                if (!Changing)
                    BeginChanges();

                Expression.Value = expression;
                Value.Value = value;

                EndChanges();
            }
            catch (Exception)
            {
                // Any failure rolls back both assignments and rethrows the original exception.
                CancelChanges();
                throw;
            }
        }
    }
}
