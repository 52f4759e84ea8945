/*
 * Base for converters that share one parameter reader. It turns an optional output name into a
 * file name the file system accepts, and it supplies the regeneration switch and the options used
 * when a document is regenerated before export. Subclasses implement Convert and call CreateName,
 * Regenerate and GetRegenerateOptions from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.Model;

using System.Text.RegularExpressions;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    internal abstract class ConverterBase: IConverter
    {
        /// <summary>
        /// Holds every character that is invalid in a file name or in a path. Both sets are joined,
        /// so a character may appear twice, which does not change what the regex character class
        /// matches.
        /// </summary>
        private static readonly string _pattern = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        private const string _replaceChar  = "ReplaceChar";
        private const string _regenerate = "Regenerate";
        private const string _updateDrawingViews = "UpdateDrawingViews";
        private const string _defaultReplaceChar   = "_";

        /// <summary>
        /// Built on first use and then reused by this instance.
        /// </summary>
        private Regex _regex;
        public abstract ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName);
        protected readonly CombinedParametersReader _parametersReader;

        protected ConverterBase(CombinedParametersReader parametersReader) =>_parametersReader = parametersReader;

        /// <summary>
        /// Uses the source file's name without extension when no name is given. It then replaces
        /// each invalid character with the ReplaceChar setting, or with "_" when that setting is
        /// empty. Example: fileName "Plan/A" with no setting gives "Plan_A".
        /// </summary>
        protected string CreateName(string convertibleFile, string fileName)
        {
            string outFileName;
            if (fileName is null || string.IsNullOrEmpty(fileName))
            {
                outFileName = Path.GetFileNameWithoutExtension(convertibleFile);
            }
            else
            {
                outFileName = fileName;
            }
            var replaceChar = _parametersReader.GetStringSetting(_replaceChar);
            replaceChar = string.IsNullOrEmpty(replaceChar) ? _defaultReplaceChar : replaceChar;
            // This is empty only when the source path has no file name part, for example when it
            // ends in a separator. The caller then gets an empty name, not an exception.
            if (string.IsNullOrEmpty(outFileName))
            {
                return string.Empty;
            }
            return RemoveInvalidFilePathCharacters(outFileName, replaceChar);
        }

        private string RemoveInvalidFilePathCharacters(string filename, string replaceChar)
        {
            if (_regex == null)
                _regex = new Regex($"[{Regex.Escape(_pattern)}]");

            return _regex.Replace(filename, replaceChar);
        }

        /// <summary>
        /// Read from the settings on every access, so it follows whatever parameters the shared
        /// reader holds at that moment.
        /// </summary>
        protected bool Regenerate => _parametersReader.GetBoolSetting(_regenerate);

        /// <summary>
        /// Turns on every regeneration option except drawing view updates, which follow the
        /// UpdateDrawingViews setting.
        /// </summary>
        protected RegenerateOptions GetRegenerateOptions()
        {
            return new RegenerateOptions
            {
                Full = true,
                UpdateAllLinks = true,
                Projections = true,
                UpdateBillOfMaterials = true,
                UpdateDrawingViews = _parametersReader.GetBoolSetting(_updateDrawingViews),
                UpdateProductStructures = true,
            };
        }
    }
}
