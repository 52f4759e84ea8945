// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll).
// The Database interface of SetupInstanceForm (003) is an embedded ([TypeIdentifier]) copy of the
// interop type; this stand-in compiles that file as its own Database type. This local attribute
// is found before System.Runtime.InteropServices.TypeIdentifierAttribute inside the namespace, so
// the compiler treats Database as an ordinary interface that other assemblies can see.
namespace WindowsInstaller
{
    [System.AttributeUsage(System.AttributeTargets.Interface)]
    internal sealed class TypeIdentifierAttribute : System.Attribute
    {
    }
}
