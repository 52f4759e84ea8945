/*
 * Finds assemblies the runtime could not locate by probing a list of folders and loading the first
 * matching file. The first read of Instance hooks AppDomain.AssemblyResolve and seeds the list
 * with the executing assembly's folder, and AddDirectory appends more folders. On each request the
 * handler takes the simple name, sends satellite requests for SelroLia. or DevExpress. names to a
 * culture subfolder, and tries the folders in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;

namespace SelroLia.PdmFramework.Resolve
{
    public class AssemblyResolver
    {
        static AssemblyResolver _resolver;
        readonly List<string> _directories = new List<string>();

        AssemblyResolver()
        {
            AddDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        /// <summary>
        /// Возвращает экземпляр AssemblyResolver. При первом обращении к AssemblyResolver подписывается на событие ассемблера AppDomain.AssemblyResolve.
        /// </summary>
        public static AssemblyResolver Instance
        {
            get
            {
                if (_resolver == null)
                {
                    // The handler reads _resolver, so a request raised before the assignment below
                    // fails inside its try block and returns null.
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveEventHandler;
                    _resolver = new AssemblyResolver();
                }

                return _resolver;
            }
        }

        public ReadOnlyCollection<string> Directories { get { return _directories.AsReadOnly(); } }

        internal static Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Stays null on any exception or when no folder has the file, so the runtime goes on
            // with its usual failure.
            Assembly result = null;

            try
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);

                int indexOfComma = args.Name.IndexOf(',');
                string name = indexOfComma >= 0 ? args.Name.Substring(0, indexOfComma) : args.Name;

                if (assemblyName.CultureInfo != null && assemblyName.CultureInfo.TwoLetterISOLanguageName != "iv")
                {
                    if (name.StartsWith("SelroLia.") || name.StartsWith("DevExpress."))
                    {
                        // For example, "SelroLia.Core.resources" with culture de becomes
                        // "de\SelroLia.Core.resources".
                        name = Path.Combine(assemblyName.CultureInfo.TwoLetterISOLanguageName, name);
                    }
                }

                foreach (var directory in _resolver._directories)
                {
                    StringBuilder stringBuilder = new StringBuilder(directory);
                    stringBuilder.Append('\\');
                    stringBuilder.Append(name);
                    stringBuilder.Append(".dll");
                    string filePath = stringBuilder.ToString();

                    // The first folder holding the file wins, and the rest are not checked.
                    if (File.Exists(filePath))
                    {
                        result = AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(filePath));
                        break;
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        public void AddDirectory(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                // An empty string is also rejected with this exception.
                throw new ArgumentNullException("directoryPath");
            }

            // The path is kept as given (a case-sensitive file system finds it only so); the same
            // folder differing only in case is registered once.
            if (!_directories.Exists(d => string.Equals(d, directoryPath, StringComparison.OrdinalIgnoreCase)))
            {
                _directories.Add(directoryPath);
            }
        }
    }
}
