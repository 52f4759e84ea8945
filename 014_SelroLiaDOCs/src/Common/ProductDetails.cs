namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// These are const, so other assemblies copy the values at build time. Changing one requires
    /// rebuilding every consumer.
    /// </summary>
    public static class ProductDetails
    {
        public const string Name = "T-FLEX DOCs";
        public const string FullName = "T-FLEX DOCs 18";
        public const string Company = "Brightline Works";
        public const string Copyright = "Copyright © 1989-2026 Brightline Works, Ltd. All rights reserved.";
        public const int CopyrightYear = 2026;
        public const string Trademark = "T-FLEX DOCs";
        public const string Version = "18.0.3.0";
    }
}
