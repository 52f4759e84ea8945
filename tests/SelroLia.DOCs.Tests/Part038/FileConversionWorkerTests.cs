/*
 * Drives the conversion worker process through WorkerProcess, one serialized line at a time: an
 * InitArgs line naming the module assembly, then conversion requests, then the exit command. One
 * test points the worker at the CAD module, with a registry set up under the temporary folder, and
 * checks that a failed module start is reported as a response. The other loads
 * EchoConversionModule from this assembly and checks typed options, a refused format, and that
 * nothing after exit is answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionShared.Serializers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using Xunit;

namespace SelroLia.DOCs.Tests.Part038
{
    public class FileConversionWorkerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose removes it with everything the worker wrote.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "worker" + Guid.NewGuid().ToString("N"));

        public FileConversionWorkerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        // The CAD module finds the CAD installation in HKLM\SOFTWARE\IxviVel and asks the CAD for
        // a session with its licence; the CAD stand-in grants none, so the worker reports the
        // failed start and reads no requests.
        [Fact]
        public void CadModuleStartIsRefusedWithoutCadLicence()
        {
            var cadFolder = Path.Combine(_folder, "cad");
            Directory.CreateDirectory(cadFolder);
            // Only the file's presence under the CAD folder is set up; its content is empty.
            File.WriteAllText(Path.Combine(cadFolder, "SelroLiaKernel.dll"), string.Empty);
            // Mono keeps HKLM under MONO_REGISTRY_PATH, one folder a key (lower case) with a
            // values.xml file.
            var registry = Path.Combine(_folder, "registry");
            // The key path is spelled in lower case, one folder per key, for MONO_REGISTRY_PATH to
            // find it.
            var cadKey = Path.Combine(registry, "LocalMachine", "software", "ixvivel", "selrolia cad 17", "rus");
            Directory.CreateDirectory(cadKey);
            File.WriteAllText(Path.Combine(cadKey, "values.xml"),
                "<values>\n<value name=\"SetupHelpPath\"\ntype=\"string\">" + cadFolder + "</value>\n</values>\n");

            // ModulePath points at the built CAD module in its own part's bin folder for the same
            // configuration as this test.
            var initArgs = new InitArgs
            {
                ModulePath = WorkerProcess.BinOf("033_SelroLiaDOCsFileConversionModule", "SelroLia.DOCs.FileConversionModule.SelroLiaCad.dll"),
                IntegrationRule = Guid.NewGuid().ToString(),
            };
            var request = new ConversionParameters { ConvertibleFile = Path.Combine(_folder, "part.grb"), ConversionFormat = "pdf", SaveFolder = _folder };

            var (responses, exitCode) = WorkerProcess.Run(
                new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = registry },
                ConversionSerializationService.Serialize(initArgs),
                ConversionSerializationService.Serialize(request),
                WorkerCommands.Exit);

            // Exit code 0 with a failed second response shows the start failure is reported in a
            // response line, not through the process's exit code.
            Assert.Equal(0, exitCode);
            Assert.Equal(2, responses.Count);
            Assert.True(responses[0].IsSuccess);
            Assert.False(responses[1].IsSuccess);
            Assert.Contains("Failed initialize SelroLiaCAD API", responses[1].Message);
        }

        // After the start, each line is one conversion: options arrive typed by their ValueType,
        // a format the module refuses gives an error response and the loop goes on until exit.
        [Fact]
        public void ConvertsOneFilePerLineUntilExit()
        {
            // The module is loaded from this test assembly's own file, where EchoConversionModule
            // lives.
            var initArgs = new InitArgs { ModulePath = typeof(EchoConversionModule).Assembly.Location };
            var convert = new ConversionParameters
            {
                ConvertibleFile = Path.Combine(_folder, "part.grb"),
                ConversionFormat = "txt",
                SaveFolder = _folder,
                FileName = "result",
                ConversionOptions = new List<ConversionOptions>
                {
                    new ConversionOptions { Name = "Resolution", FieldName = "resolution", Value = "300", ValueType = typeof(int).AssemblyQualifiedName },
                    new ConversionOptions { Name = "NormalPage", FieldName = "normal_page", Value = "True", ValueType = typeof(bool).AssemblyQualifiedName },
                },
            };
            // "dwg" is refused by EchoConversionModule's CanConvert, so this request must produce
            // an error response.
            var unsupported = new ConversionParameters { ConvertibleFile = convert.ConvertibleFile, ConversionFormat = "dwg", SaveFolder = _folder };

            // The exit command is sent padded with spaces, and a further request follows it to
            // show that lines after exit are not processed.
            var (responses, exitCode) = WorkerProcess.Run(
                new Dictionary<string, string>(),
                ConversionSerializationService.Serialize(initArgs),
                ConversionSerializationService.Serialize(convert),
                ConversionSerializationService.Serialize(unsupported),
                " EXIT ",
                ConversionSerializationService.Serialize(convert));

            Assert.Equal(0, exitCode);
            // The InitArgs line is answered twice (responses 0 and 1, as in the CAD test). The two
            // requests give responses 2 and 3, and the request after exit gets none, so the count
            // stays at 4.
            Assert.Equal(4, responses.Count);
            Assert.True(responses[1].IsSuccess);
            var result = Path.Combine(_folder, "result.txt");
            Assert.True(responses[2].IsSuccess);
            Assert.Equal(new[] { result }, responses[2].Result);
            // "300" with an int ValueType reaches the module as Int32 and "True" as Boolean, so
            // options are converted by their ValueType before the module sees them.
            Assert.Equal(new[] { "Resolution=300 (Int32)", "NormalPage=True (Boolean)" }, File.ReadAllLines(result));
            Assert.False(responses[3].IsSuccess);
            Assert.Contains("dwg", responses[3].Message);
        }
    }
}
