/*
 * Checks ProductConfiguration against the local machine registry and against stream content. Setup
 * defaults are written under a SetupDefaults subkey of the product key and read back typed: an
 * int, booleans from "1" and "False", an enum from a lower-case name, and a Guid. Unparsable or
 * absent values return the caller's default. The cleanup deletes only the keys the test itself
 * created. The second test tells a ZIP package from plain content without moving the stream's
 * position. The registry collection keeps these tests from running in parallel with others in that
 * collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    [Collection(Part052.RegistryCollection.Name)]
    public class ProductConfigurationTests
    {
        // The client setup leaves login defaults in the product's key; the login dialog and the
        // connection take them from there.
        [Fact]
        public void SetupDefaultsAreReadFromTheProductKey()
        {
            string keyName = ProductConfiguration.LocalMachineRegistryKey + @"\SetupDefaults";
            // The subkey must not exist beforehand, because the cleanup deletes it and real values
            // would be lost or mixed in.
            Assert.Null(Registry.LocalMachine.OpenSubKey(keyName));
            // The product's key is removed afterwards unless it was there before.
            string productKeyName = @"SOFTWARE\" + ProductConfiguration.ProductKey;
            string createdKeyName;
            using (RegistryKey existing = Registry.LocalMachine.OpenSubKey(productKeyName))
                createdKeyName = existing == null ? productKeyName : keyName;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
                {
                    key.SetValue("LoginTimeout", "25");
                    key.SetValue("RememberMe", "1");
                    key.SetValue("AutoConnect", "False");
                    key.SetValue("StartMode", "disabled");
                    key.SetValue("ClientConfiguration", "{7D5B0E32-0F38-4C2A-9E0B-4B7C1F0E6A11}");
                    key.SetValue("BrokenTimeout", "soon");
                }

                Assert.Equal(25, ProductConfiguration.GetSetupDefaultValue("LoginTimeout", 10));
                Assert.True(ProductConfiguration.GetSetupDefaultValue("RememberMe", false));
                Assert.False(ProductConfiguration.GetSetupDefaultValue("AutoConnect", true));
                // "disabled" in lower case still parses to ServiceStartMode.Disabled.
                Assert.Equal(ServiceStartMode.Disabled, ProductConfiguration.GetSetupDefaultValue("StartMode", ServiceStartMode.Automatic));
                // DefaultClientConfiguration reads the ClientConfiguration value as a Guid.
                Assert.Equal(new Guid("7D5B0E32-0F38-4C2A-9E0B-4B7C1F0E6A11"), ProductConfiguration.DefaultClientConfiguration);
                // A value that can't be read, or none, leaves the caller's default.
                Assert.Equal(10, ProductConfiguration.GetSetupDefaultValue("BrokenTimeout", 10));
                Assert.Equal("user", ProductConfiguration.GetSetupDefaultValue("Login", "user"));
            }
            finally
            {
                // Passing false keeps DeleteSubKeyTree from throwing if the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(createdKeyName, false);
            }
            // Once the key is deleted, DefaultClientConfiguration falls back to Guid.Empty.
            Assert.Equal(Guid.Empty, ProductConfiguration.DefaultClientConfiguration);
        }

        // Importing references accepts a package (a ZIP container) or a plain file.
        [Fact]
        public void PackageStreamIsToldFromPlainFile()
        {
            using (var package = new MemoryStream())
            {
                // leaveOpen true keeps the MemoryStream usable after the archive is disposed, so
                // it can be rewound and tested.
                using (var archive = new ZipArchive(package, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry("references.xml").Open()))
                    writer.Write("<References />");
                package.Position = 0;
                Assert.True(ProductConfiguration.IsPackageStream(package));
                // IsPackageStream leaves the position where it found it: 0 here, 2 for the plain
                // stream below.
                Assert.Equal(0, package.Position);
            }

            using (var plain = new MemoryStream(Encoding.UTF8.GetBytes("<References />")))
            {
                // Starting at 2 shows that the position is restored, not reset to zero.
                plain.Position = 2;
                Assert.False(ProductConfiguration.IsPackageStream(plain));
                Assert.Equal(2, plain.Position);
            }
        }
    }
}
