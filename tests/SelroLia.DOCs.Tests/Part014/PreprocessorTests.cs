/*
 * Runs Preprocessor over inline scripts and files. Covered behaviour: #DEFINE and #UNDEFINE,
 * comparisons in nested #IF/#ELSE/#ENDIF, %%NAME%% substitution, #INCLUDE of a file beside the
 * main one, and #BREAK. Malformed directives must throw InvalidDataException, and one instance
 * stays usable for later calls after a failure.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SelroLia.DOCs.Common;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class PreprocessorTests
    {
        [Fact]
        public void DirectivesSelectLinesAndVariablesFillThem()
        {
            // Trace: SERVER equals PostgreSql, so the first branch is taken. Its inner #IF LEGACY
            // is false, so the inner #ELSE line is kept. The whole outer #ELSE part is skipped,
            // inner #ELSE included. After #UNDEFINE, #IF TABLE is false. VERSION 160 is at least
            // 152, giving SELECT 160.
            var script = string.Join("\n",
                "#DEFINE TABLE T_OBJECTS",
                "#IF SERVER = PostgreSql",
                "SELECT * FROM %%SCHEMA%%.%%TABLE%% -- remark",
                "#IF LEGACY",
                "#ELSE",
                "SELECT 'inner else of an enabled section'",
                "#ENDIF",
                "#ELSE",
                "#IF LEGACY",
                "#ELSE",
                "SELECT 'never: its outer section is off'",
                "#ENDIF",
                "SELECT TOP 1 * FROM %%TABLE%%",
                "#ENDIF",
                "#UNDEFINE TABLE",
                "#IF TABLE",
                "SELECT 'undefined'",
                "#ENDIF",
                "#IF VERSION >= 152",
                "SELECT %%VERSION%%",
                "#ENDIF");

            using (var preprocessor = new Preprocessor())
            {
                // The variables mix types: strings, a bool for LEGACY and an int for VERSION.
                var result = preprocessor.Preprocess(script, new Dictionary<string, object>
                {
                    ["SERVER"] = "PostgreSql",
                    ["SCHEMA"] = "public",
                    ["LEGACY"] = false,
                    ["VERSION"] = 160,
                });

                // The "-- remark" is removed but the space before it stays, hence the trailing
                // space. TrimEnd and dropping \r keep the comparison independent of line endings.
                Assert.Equal(new[] { "SELECT * FROM public.T_OBJECTS ", "SELECT 'inner else of an enabled section'", "SELECT 160" },
                    result.TrimEnd().Replace("\r", "").Split('\n'));
            }
        }

        [Fact]
        public void IncludeReadsTheFileAndWrongDirectivesThrow()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                // The included part defines FROM_PART, and #BREAK stops it early, so 'after break'
                // never appears.
                File.WriteAllText(Path.Combine(folder, "part.sql"), "#DEFINE FROM_PART yes\nSELECT 2\n#BREAK\nSELECT 'after break'\n");
                // The #IF after #INCLUDE is expected to see FROM_PART, so a definition made in the
                // included file stays in effect for the rest of the main file.
                File.WriteAllText(Path.Combine(folder, "main.sql"), "SELECT 1\n#INCLUDE part.sql\n#IF FROM_PART = yes\nSELECT 3\n#ENDIF\n");

                using (var preprocessor = new Preprocessor())
                {
                    var result = preprocessor.PreprocessFile(Path.Combine(folder, "main.sql"), Encoding.UTF8);
                    Assert.Equal(new[] { "SELECT 1", "SELECT 2", "SELECT 3" }, result.TrimEnd().Replace("\r", "").Split('\n'));

                    // The three calls are a second #ELSE in one section, an #ENDIF with no #IF,
                    // and an unknown comparison operator; each must throw.
                    Assert.Throws<InvalidDataException>(() => preprocessor.Preprocess("#IF A\n#ELSE\n#ELSE\n#ENDIF"));
                    Assert.Throws<InvalidDataException>(() => preprocessor.Preprocess("#ENDIF"));
                    Assert.Throws<InvalidDataException>(() => preprocessor.Preprocess("#DEFINE A 1\n#IF A ~ 1\n#ENDIF"));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AFileIsPreprocessedAgainAfterAWrongDirective()
        {
            var file = Path.GetTempFileName();
            try
            {
                using (var preprocessor = new Preprocessor())
                {
                    // The first content has an unmatched #ENDIF, so PreprocessFile throws.
                    File.WriteAllText(file, "SELECT 1\n#ENDIF\n");
                    Assert.Throws<InvalidDataException>(() => preprocessor.PreprocessFile(file, Encoding.UTF8));

                    // The same instance and the same path must now return the new content, so
                    // nothing from the failed run may carry over.
                    File.WriteAllText(file, "SELECT 2\n");
                    Assert.Equal("SELECT 2", preprocessor.PreprocessFile(file, Encoding.UTF8).TrimEnd());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
