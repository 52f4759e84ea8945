/*
 * Runs a database diagnostic during setup through a service that is found at run time rather than
 * referenced directly. Run calls CreateDiagnosticService, which scans the executing assembly's
 * folder and loads each candidate DLL. It stops at the first assembly that carries
 * DiagnosticsServiceAttribute, then picks the first type in it that also carries the attribute. It
 * resolves ISetupOutput from the DI container and passes it, with the stored configuration, to
 * that type's constructor. If any of these steps finds nothing, the method throws
 * InvalidOperationException with a resource message.
 */
using Autofac;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Configuration;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
    internal sealed class DiagnosticsSetupAction : SetupAction
    {
        #region MIEMBROS
        private SetupConfiguration _setupCofiguration;
    #endregion

        #region METODOS PUBLICOS
        public DiagnosticsSetupAction(SetupConfiguration configuration)
        {
            _setupCofiguration = configuration;
        }

        #endregion


        #region REALIZACION DE OPERACIONES ABSTRACTAS

        protected override void Run(DatabaseSession session)
        {
            IDiagnosticDatabaseService diagnosticsService = CreateDiagnosticService();

            if (diagnosticsService != null)
            {
                diagnosticsService.RunDatabaseDiagnostic();
            }
        }

        #endregion



        #region CONSTRUCCION DE ASSEMBLY


        private IDiagnosticDatabaseService CreateDiagnosticService()
        {
            Assembly assembly = null;

            // The name filter is case sensitive for "SelroLia.DOCs" but not for the ".dll"
            // extension, and it matches anywhere in the full path.
            foreach (string assemblyFile in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToList().FindAll(f => f.Contains("SelroLia.DOCs") && f.ToLower().EndsWith(".dll")))
            {
                // A file that fails to load, such as a native DLL that LoadFrom rejects, is
                // skipped, so one bad file does not end the search.
                try
                {
                    Assembly file = Assembly.LoadFrom(assemblyFile);

                    if (file.GetCustomAttribute(typeof(DiagnosticsServiceAttribute)) != null)
                    {
                        assembly = file;
                        // Only the first marked assembly is used, and Directory.GetFiles does not
                        // guarantee an order, so with two marked DLLs either one may be chosen.
                        break;
                    }
                }
                catch
                {
                    continue;
                }
            }

            if (assembly == null)
            {
                throw new InvalidOperationException(Strings.Texts.DiagnosticServiceAssemblyLoadingError);
            }


            // The assembly-level marker is not enough on its own: a class inside that assembly
            // must also carry the attribute, and Find returns the first such class.
            var type = assembly
                .DefinedTypes
                .ToList()
                .Find(t => t.GetCustomAttribute(typeof(DiagnosticsServiceAttribute)) != null);

            if (type == null)
            {
                throw new InvalidOperationException(string.Format(Strings.Texts.DiagnosticServiceTypeLoadingError, assembly.FullName));
            }

            ISetupOutput setupOutput;

            // A missing registration fails here, before the service is constructed.
            if (!DI.Container.TryResolve(out setupOutput))
            {
                throw new InvalidOperationException(string.Format(Strings.Texts.DependenceResolveError, typeof(ISetupOutput).FullName));
            }

            DiagnosticsServiceParams diagnosticsServiceParams = new DiagnosticsServiceParams
            {
                Output = setupOutput,
                SetupConfiguration = _setupCofiguration
            };


            // The type needs a public constructor that takes a single DiagnosticsServiceParams, or
            // Activator throws MissingMethodException. The instance must also implement
            // IDiagnosticDatabaseService, or the cast throws InvalidCastException.
            return (IDiagnosticDatabaseService)Activator.CreateInstance(type.UnderlyingSystemType, diagnosticsServiceParams);

        }


        #endregion

       
    }
}
