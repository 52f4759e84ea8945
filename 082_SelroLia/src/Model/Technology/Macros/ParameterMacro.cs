using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.FileOperations;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Securities;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.ObjectFilter;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Security.Local;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Settings;
using SelroLia.DOCs.Common.ExtensionMethods;
using SelroLia.DOCs.Model.OData;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Plugins.Technology;

namespace SelroLia.Model.Technology.Macros
{
    /// <summary>
    /// Макрос.
    /// </summary>
    public class ParameterMacro<TMacroProvider, TMacroContext, TReference> : IParameterMacro, IDisposable
        where TMacroProvider : ParameterMacroProvider<TReference>
        where TMacroContext : ParameterMacroContext<TReference>
        where TReference : Reference
    {
        /// <summary>
        /// Макрос для расчета
        /// </summary>
        public DynamicMacro Macro { get; private set; }
        /// <summary>
        /// Выражение вычисления
        /// </summary>
        public string Expression { get; private set; }
        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        /// Контекст макроса
        /// </summary>
        public TMacroContext MacroContext { get; private set; }

        /// <summary>
        /// Создает экземпляр макроса для параметра.
        /// </summary>
        /// <param name="expression">Подставляется в метод Calculate() формулы: <expression> </param>
        /// <param name="defaultValue">Значение по умолчанию. Если выражение пустое, тогда вернется это значение.</param>
        public ParameterMacro(TMacroContext context, string expression, string defaultValue)
        {
            if (context == null)
                throw new ArgumentException("context");

            // BuildMacroSource reads ParametersOwner from this context, so the context has to be
            // set before any compilation.
            this.MacroContext = context;
            this.Expression = expression;
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~ParameterMacro()
        {
            // The finalizer passes false, so managed members are not touched during finalization.
            this.Dispose(false);
        }

        /// <summary>
        /// Позволяет заменить выражение для уже созданного макроса.
        /// <para>Если при создании метода выражение было пустое, то перекомпиляция макроса происходить не будет.</para>
        /// </summary>
        /// <param name="expression">Подставляется в метод Calculate() формулы: <expression> </param>
        public void ReplaceExpression(string expression, string defaultValue)
        {
            this.Expression = expression;

            this.DefaultValue = defaultValue;

            // Recompilation happens only when a compiled macro already exists and the expression is
            // not empty. Otherwise Calculate compiles the new expression lazily on its next call.
            // A failed compile drops the macro, so Calculate recompiles and reports the errors.
            if (this.Macro != null && !String.IsNullOrWhiteSpace(expression))
            {
                this.Macro.SourceCodes.Clear();
                this.Macro.SourceCodes.Add(new SourceCode(this.BuildMacroSource(expression)));
                var result = this.Macro.Compile();
                if (result.HasErrors)
                {
                    this.Macro.Dispose();
                    this.Macro = null;
                }
            }
        }

        /// <summary>
        /// Обновить формулу
        /// </summary>
        public virtual string Calculate()
        {
            // Empty or whitespace expressions never compile anything and return DefaultValue as it
            // is, which can be null.
            if (String.IsNullOrWhiteSpace(this.Expression))
                return this.DefaultValue;

            if (this.Macro == null)
            {
                var macro = new DynamicMacro();

                macro.SourceCodes.Add(new SourceCode(this.BuildMacroSource(this.Expression)));
                // The generated Formula class derives from TMacroProvider, so the assembly that
                // defines that type has to be referenced for compilation to succeed.
                macro.References.Add(typeof(TMacroProvider).Assembly.Location);

                // The compiled macro is cached only after a successful compile, so a failing
                // expression throws MacroCompileException on every call instead of leaving a
                // broken macro behind.
                var result = macro.Compile();
                if (result.HasErrors)
                    throw new MacroCompileException(this.Expression, result);

                this.Macro = macro;
            }

            // Runs the generated Formula.Calculate with the context. The generated code already
            // maps a null result to an empty string, so the cast gets a string.
            return (string)this.Macro.Run(this.MacroContext, "Calculate");
        }
        /// <summary>
        /// Создать тело выражения для обечного параметра
        /// </summary>
        /// <param name="expression">шаблон с выражепнием</param>
        protected string BuildMacroSource(string expression)
        {
            string result = @"      using System;
        using System.Linq;
		using SelroLia.DOCs.Model.Macros;
		using SelroLia.DOCs.Model.Macros.ObjectModel;
		

		public class Formula : " + GetCSharpTypeDefinition<TMacroProvider>() + @"
		{
		    public Formula(" + GetCSharpTypeDefinition<TMacroContext>() + @" context)
		        : base(context)
		    {
		    }
";
            // Formula text that contains "return " is treated as a method body and wrapped in a
            // private Code() method; anything else is treated as a single expression and assigned
            // to a local. An expression that merely mentions "return " inside a string literal is
            // therefore wrapped as a body and will fail to compile as one.
            if (!expression.Contains("return "))
            {
                /// формула записана в одну строчку, добавляем вычисление в return 
                result += @"
		    public string Calculate()
		    {
		        var result = " + expression + @";
		        return result == null ? string.Empty : result.ToString();
		    }";
            }
            else
            {
                /// формула содержит return из-за работы с подставленными параметрами
                /// чтобы безопасно вставлять код, все помещаем в метод.
                result += @"
		    public string Calculate()
		    {
		        var result = Code();
		        return result == null ? string.Empty : result.ToString();
		    }

            private object Code()
            {
                " + expression + @"
            }";
            }
            // Создаем динамические поля, для обеспечения работы с параметрами
            foreach (var prm in MacroContext.ParametersOwner.Parameters.Where(par => !par.Recalculating))
            {
                // Each owner parameter that is not being recalculated becomes a dynamic property
                // of the same name that reads through ПараметрВладельца, so formulas can refer to
                // parameters by bare name. The names are pasted into source unchanged, so a name
                // that is not a valid C# identifier breaks compilation. Parameters flagged
                // Recalculating are left out, and a formula that names one will not compile at
                // that point.
                result += @"
public dynamic " + prm.Name + @" 
{ 
    get 
    {
        return ПараметрВладельца[""" + prm.Name + @"""];
    }
}
";
            }
            // Closes the Formula class that was opened in the header above.
            result += "}"; // конец класса 
            return result;
        }

        /// <summary>
        /// Получает имя типа в правильном C#-формате (фирма Microsoft :-)
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        private static string GetCSharpTypeDefinition(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (!type.IsGenericType)
                return type.FullName;

            var builder = new StringBuilder();
            // The generic type name is cut at the backtick that the runtime appends for generic
            // arity. For example, "ParameterMacroProvider`1" becomes "ParameterMacroProvider", and
            // its arguments are then rendered recursively inside angle brackets.
            builder.Append(string.Format("{0}.{1}<", type.Namespace, type.Name.Remove(type.Name.IndexOf('`'))));

            foreach (var genericArgument in type.GetGenericArguments())
                builder.Append(string.Format("{0}, ", GetCSharpTypeDefinition(genericArgument)));

            // Removes the trailing ", " left after the last generic argument. A generic type
            // always has at least one argument, so the length is at least 2 here.
            builder.Remove(builder.Length - 2, 2);
            builder.Append(">");

            return builder.ToString();
        }
        private static string GetCSharpTypeDefinition<TType>()
        {
            return GetCSharpTypeDefinition(typeof(TType));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the compiled macro is released, and only on an explicit Dispose. The finalizer
            // path releases nothing, because the macro is a managed object that may already have
            // been finalized.
            if (disposing && (Macro != null))
                Macro.Dispose();
        }

    }
}
