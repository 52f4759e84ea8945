using System.Reflection;
using System.Reflection.Emit;

namespace SelroLia.DOCs.WCFExtensions.Behaviors.ObjectSubstitute {
    /// <summary>
    /// All emitted formatter types share one run-only dynamic module, created at first use.
    /// </summary>
    internal static class DynamicAssemblyHolder {
        public static DynamicAssembly Assembly { get; }

        public const string ModuleName = "SelroLia.DOCs.WCF.ObjectSubstitute";

        public static ModuleBuilder Builder {
            get { return Assembly.ModuleBuilder; }
        }

        static DynamicAssemblyHolder() {
            Assembly = new DynamicAssembly(ModuleName);
        }
    }

    /// <summary>
    /// Вспомогательный класс, предоставляющий динамическую сборку приложения .NET.
    /// </summary>
    internal sealed class DynamicAssembly {
        public DynamicAssembly(string moduleName) {
            ModuleName = moduleName;
            // Run access only, so the emitted assembly is never saved and lives for the
            // application domain.
            AssemblyBuilder = System.AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(moduleName), AssemblyBuilderAccess.Run);
            ModuleBuilder = AssemblyBuilder.DefineDynamicModule(moduleName);
        }
        /// <summary>
        /// Возвращает имя модуля динамической сборки.
        /// </summary>
        public string ModuleName { get; }
        /// <summary>
        /// Возвращает сборку, в которой находится модуль.
        /// </summary>
        public AssemblyBuilder AssemblyBuilder { get; }
        /// <summary>
        /// Возвращает модуль динамической сборки.
        /// </summary>
        public ModuleBuilder ModuleBuilder { get; }
    }
}
