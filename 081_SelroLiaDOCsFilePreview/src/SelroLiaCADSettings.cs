using System;
using SelroLiaCad.ApiIntegration.Settings;

namespace SelroLia.DOCsFilePreview
{
    public static class SelroLiaCADSettings
    {
        private static bool CanUseSelroLiaApplicationOptions => APILoader.Version <= new Version(15, 0, 1, 38);

        public static string SafeGetDOCsIntegrationRule()
        {
            // Only the chosen delegate runs, so the other settings object is never touched.
            return (CanUseSelroLiaApplicationOptions ?
                new Func<string>(() => Application.Options.DOCsIntegrationRule) :
                new Func<string>(() => Application.Settings.DOCs.RelationsProfile))();
        }

        public static void SafeSetDOCsIntegrationRule(string integrationRule)
        {
            (CanUseSelroLiaApplicationOptions ?
                new Action(() => Application.Options.DOCsIntegrationRule = integrationRule) :
                new Action(() => Application.Settings.DOCs.RelationsProfile = integrationRule))();
        }

        public static bool SafeGetAutoUpdateNomenclature() => Application.Options.AutoUpdateNomenclature;

        public static void SafeSetAutoUpdateNomenclature(bool autoUpdateNomenclature)
        {
            Application.Options.AutoUpdateNomenclature = autoUpdateNomenclature;
        }
    }
}
