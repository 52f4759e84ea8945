/*
 * Formats and parses entry-point signatures written as text like "Name(Type param, ...)".
 * GetFullName produces that form from an IEntryPoint, and IsEqual compares such text back against
 * an entry point using the same language-specific type names from GetDisplayName, so both sides
 * must use the same ProgrammingLanguage.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class EntryPointExtensions
    {
        public static string GetFullName(this IEntryPoint entryPoint, ProgrammingLanguage language)
        {
            // For a method Run with parameters int count and string text in C#, this yields
            // "Run(int count, string text)".
            return String.Format("{0}({1})", entryPoint.Name, String.Join(", ", entryPoint.GetParameters().Select(p => p.Type.GetDisplayName(language) + " " + p.Name)));
        }

        public static bool IsExpression(this string serEntryPoint)
        {
            return serEntryPoint.IndexOf('(') == -1;
        }

        public static int GetParametersCount(this string serEntryPoint)
        {
            int index = serEntryPoint.IndexOf('(');
            int closeIndex = serEntryPoint.IndexOf(')');
            // Takes the text between the first '(' and the first ')'; e.g. "F(int a, string b)"
            // gives "int a, string b", one comma, so 2, while "F()" gives 0.
            serEntryPoint = serEntryPoint.Substring(index + 1, closeIndex - index - 1).Trim();

            int parametersCount = 0;
            if (serEntryPoint.Length > 0)
                parametersCount = 1 + serEntryPoint.ToCharArray().Where(c => c == ',').Count();

            return parametersCount;
        }

        public static bool IsEqual(this IEntryPoint entryPoint, string serEntryPoint, ProgrammingLanguage language)
        {
            serEntryPoint = serEntryPoint.Trim();
            var index = serEntryPoint.IndexOf('(');
            if (index == -1)
                return entryPoint.Name == serEntryPoint;

            var name = serEntryPoint.Substring(0, index).TrimEnd();
            if (entryPoint.Name != name)
                return false;

            var parameters = entryPoint.GetParameters().ToList();
            var count = parameters.Count;

            // The parameter text is everything after '(' except the final character, so the string
            // is expected to end with ')'.
            var parametersStr = serEntryPoint.Substring(index + 1, serEntryPoint.Length - index - 2).Trim();
            if (count == 0 && parametersStr.Length == 0)
                return true;

            var xmlParameters = parametersStr.Split(',').Select(p => p.Trim()).ToList();
            if (count != xmlParameters.Count)
                return false;

            for (int i = 0; i < count; i++)
            {
                // Each parameter must read "Type Name"; the type is compared up to the first space
                // and the name after it with leading spaces trimmed, so "int  count" still matches
                // int count.
                if (!xmlParameters[i].Contains(' '))
                    return false;

                var spaceLocation = xmlParameters[i].IndexOf(' ');
                if (xmlParameters[i].Substring(0, spaceLocation) != parameters[i].Type.GetDisplayName(language)
                    || xmlParameters[i].Substring(spaceLocation + 1, xmlParameters[i].Length - spaceLocation - 1).TrimStart() != parameters[i].Name)
                    return false;
            }

            return true;
        }
    }
}
