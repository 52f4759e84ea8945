/*
 * Splits a report file name template into literal text and brace-delimited formula macros, then
 * either validates the template or builds the final name from it. Both public methods use the same
 * parser, GetFileNameParts, so a malformed brace layout throws InvalidOperationException in either
 * path. Validation checks the literal parts for characters invalid in file names and compiles each
 * macro. Generation evaluates each macro against a ReportMacroContext built from the generation
 * context and joins the results with the literal text in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.References.Reporting
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    internal static class ReportFileNameGenerator
    {
        private const Char MacroBeginChar = '{';
        private const Char MacroEndChar = '}';

        /// <summary>
        /// A null or empty name passes without error. Otherwise the first literal part with an
        /// invalid character, or the first macro that fails to compile, stops the check with an
        /// exception.
        /// </summary>
        public static void ValidateFileName(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }

            var nameParts = GetFileNameParts(fileName);

            foreach (var namePart in nameParts)
            {
                if (!namePart.IsMacro)
                {
                    var invalidChars = Path.GetInvalidFileNameChars();
                    foreach (var invalidChar in invalidChars)
                    {
                        if (namePart.Text.Contains(invalidChar))
                        {
                            throw new InvalidOperationException(Messages.InvalidReportFileNameException);
                        }
                    }
                }
                else
                {
                    using (var formulaMacro = new ReportFormulaMacro(namePart.Text))
                    {
                        var result = formulaMacro.Compile();
                        // A null compile result is treated the same as one without errors.
                        if (result?.HasErrors == true)
                        {
                            throw new MacroCompileException(namePart.Text, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the name unchanged when it holds no macros, so no macro context is created in
        /// that case.
        /// </summary>
        public static String GetNameTransformedByMacro(ReportGenerationContext context, String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return String.Empty;
            }

            var nameParts = GetFileNameParts(name);
            if (!nameParts.Any(o => o.IsMacro))
            {
                return name;
            }

            ReportMacroContext macroContext;
            // With no objects and the NoObject content type, the macro context is given the
            // context's parameter group.
            if (context.Objects.IsNullOrEmpty() && context.ContentType == ReportContentType.NoObject)
            {
                macroContext = new ReportMacroContext(context, context.ParameterGroup);
            }
            else
            {
                macroContext = new ReportMacroContext(context);
            }

            // Appends the parts in their parsed order, so "A_{x}_B" becomes "A_" + value of x +
            // "_B".
            return nameParts.Aggregate(new StringBuilder(),
                (builder, fileNamePart) =>
                    builder.Append(fileNamePart.IsMacro
                        ? ExecuteFileNameMacros(fileNamePart.Text, macroContext)
                        : fileNamePart.Text)).ToString();
        }

        /// <summary>
        /// Example: "Rep_{Date}_v" splits on '{' into "Rep_" and "Date}_v". The second piece splits
        /// on '}' into macro "Date" and literal "_v".
        /// </summary>
        private static List<(String Text, Boolean IsMacro)> GetFileNameParts(String fileName)
        {
            var nameParts = new List<(String, Boolean)>();

            var fileNamePart = fileName.Split(new[] { MacroBeginChar });
            var constNamePart = fileNamePart[0];
            if (!String.IsNullOrEmpty(constNamePart))
            {
                // A '}' before the first '{' has no opening brace, so the template is rejected.
                if (constNamePart.Contains(MacroEndChar))
                {
                    throw new InvalidOperationException(Messages.InvalidReportFileNameMacroError);
                }

                nameParts.Add((constNamePart, false));
            }

            foreach (var namePart in fileNamePart.Skip(1))
            {
                var macroNameParts = namePart.Split(MacroEndChar);
                // Each piece after a '{' must hold exactly one '}': "{a" gives one piece and
                // "{a}}" gives three, and both throw. Nested "{a{b}}" also fails, because "a" has
                // no '}'.
                if (macroNameParts.Length != 2)
                {
                    throw new InvalidOperationException(Messages.InvalidReportFileNameMacroError);
                }

                var macroPart = macroNameParts[0];
                // An empty pair "{}" adds no part, so it adds nothing to the output.
                if (!String.IsNullOrEmpty(macroPart))
                {
                    nameParts.Add((macroPart, true));
                }

                var constPart = macroNameParts[1];
                if (!String.IsNullOrEmpty(constPart))
                {
                    nameParts.Add((constPart, false));
                }
            }

            return nameParts;
        }

        private static string ExecuteFileNameMacros(String macros, ReportMacroContext context)
        {
            if (String.IsNullOrEmpty(macros))
            {
                return String.Empty;
            }

            Object result = null;
            using (var formulaMacro = new ReportFormulaMacro(macros))
            {
                result = formulaMacro.Calculate(context);
            }

            // A null macro result becomes an empty string rather than failing the name.
            return result?.ToString() ?? String.Empty;
        }
    }
}
