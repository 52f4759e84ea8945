using System;
using System.IO;
using System.Reflection;
using SelroLia.PdmFramework.Resolve;
using Xunit;

namespace SelroLia.DOCs.Tests.Resolve
{
    public class AssemblyResolverTests
    {
        // The resolver is handed a folder that the probing paths do not cover, with capitals in
        // its name (as a build's bin/Debug), and loads from it an assembly that the test does not
        // reference.
        [Fact]
        public void LoadsRequestedAssemblyFromAddedFolder()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resolver");
            string folder = Path.Combine(Path.GetTempPath(), "Resolver" + Guid.NewGuid().ToString("N").ToUpperInvariant());
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(source, "SelroLia.DOCs.IoC.ActiveDirectory.dll"), Path.Combine(folder, "SelroLia.DOCs.IoC.ActiveDirectory.dll"));

                AssemblyResolver.Instance.AddDirectory(folder);
                Assembly loaded = Assembly.Load("SelroLia.DOCs.IoC.ActiveDirectory");

                Assert.Equal("SelroLia.DOCs.IoC.ActiveDirectory", loaded.GetName().Name);
                Assert.Contains(folder, AssemblyResolver.Instance.Directories);
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void RefusesEmptyFolder()
        {
            Assert.Throws<ArgumentNullException>(() => AssemblyResolver.Instance.AddDirectory(string.Empty));
        }
    }
}
