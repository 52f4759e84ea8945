using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter;
using SelroLia.DOCs.Queries;
using Xunit;

namespace SelroLia.DOCs.Tests.Part015
{
    // Every script the legacy import asks 057 for (the Converter.* names its code loads) is found
    // on the platform it asks for: the old database's, SQL Server.
    public class ConverterScriptsTests
    {
        // The string constants of the import's methods (ldstr, opcode 0x72, with a string token).
        static IEnumerable<string> ScriptNames()
        {
            var module = typeof(LegacyForm).Module;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var method in module.GetTypes().SelectMany(t => t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all))))
            {
                var il = method.GetMethodBody()?.GetILAsByteArray();
                for (int i = 0; il != null && i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x72 || il[i + 4] != 0x70)
                        continue;
                    string text;
                    try { text = module.ResolveString(System.BitConverter.ToInt32(il, i + 1)); }
                    catch (System.ArgumentException) { continue; }
                    if (text.StartsWith("Converter."))
                        yield return text;
                }
            }
        }

        [Fact]
        public void EveryScriptTheImportAsksForIsFound()
        {
            var names = ScriptNames().Distinct().ToList();

            Assert.Contains("Converter.GetParPlaces", names);
            Assert.All(names, name => Assert.False(string.IsNullOrWhiteSpace(Repository.GetQuery(DatabaseServerType.SqlServer, name))));
        }
    }
}
