/*
 * Severity levels for compilation results, named and ordered like Roslyn's DiagnosticSeverity.
 */
using DiagnosticSeverity = Microsoft.CodeAnalysis.DiagnosticSeverity;

namespace SelroLia.DOCs.Model.Macros
{
    public enum CompilationResultElementSeverity
    {
        Hidden,
        Info,
        Warning,
        Error
    }
}
