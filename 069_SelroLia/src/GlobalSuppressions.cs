using System.Diagnostics.CodeAnalysis;

[assembly:
    SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Scope = "namespace", Target = "SelroLia.DOCs.ServerSetup.Configuration")]
