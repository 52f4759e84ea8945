/*
 * Writes a string into a CAD variable. A text variable receives the text, or a relative path when
 * the value is an existing file on the same root as defaultFolder. Any other variable receives the
 * string as its expression. GetFilePathExpression turns a path into a quoted expression literal
 * with doubled backslashes, so C:\a becomes "C:\\a".
 */
using System;
using System.IO;

using SelroLia.Model;
using SelroLia.Reporting.Utils;

namespace SelroLia.Reporting.CAD
{
    internal static class VariableHelper
    {
        internal static void SetValue(Variable variable, String value, String defaultFolder = null)
        {
            if (variable.IsText)
            {
                // The path is made relative only when a default folder is given, the value names
                // an existing file, and both paths share a root, compared case-insensitively. The
                // trailing backslash makes the folder itself the base of the relative path.
                if (!String.IsNullOrEmpty(defaultFolder) && File.Exists(value))
                {
                    String cadRoot = Path.GetPathRoot(defaultFolder);
                    String valueRoot = Path.GetPathRoot(value);
                    if (String.Compare(cadRoot, valueRoot, true) == 0)
                    {
                        value = RelativeFilePath.CalculateRelativePath(defaultFolder + "\\", value);
                    }
                }
                variable.TextValue = value;
            }
            else
            {
                variable.Expression = value;
            }
        }

        internal static String GetFilePathExpression(String value)
        {
            return "\"" + value.Replace("\\", "\\\\") + "\"";
        }
    }
}
