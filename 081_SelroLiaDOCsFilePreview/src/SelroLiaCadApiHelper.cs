/*
 * Links the CAD application's DOCs relations profile to the server. SetRelationProfile copies a
 * GUID from a global parameter into the settings, and GetRelationProfileName turns the settings'
 * GUID string into a profile name through a lazily created references storage. Static fields hold
 * that storage and the last GUID string with its resolved name, shared by all callers.
 */
using System;
using SelroLia.DOCs.Model.References;
using static SelroLia.DOCs.Model.ServerGateway;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;
using SelroLiaCad.ApiIntegration.Settings;

namespace SelroLia.DOCsFilePreview
{
    internal static class SelroLiaCadApiHelper
    {
        private static readonly string FilePreviewRelationProfile = "CadFilePreviewRelationProfile";
        private static int _cancellationWindowDelay = 3;
        private static ReferencesStorage _referencesStorage;
        /// <summary>
        /// Starts empty, so an empty RelationsProfile returns the empty cached name without
        /// parsing.
        /// </summary>
        private static string _lastRelationProfileFound = string.Empty;
        private static string _lastRelationProfileNameFound = string.Empty;

        public static void SetRelationProfile()
        {
            var relationProfileGuid = Connection.References.GlobalParameters?.Find(FilePreviewRelationProfile)?.Value.GetString();
            // A missing parameter, a null lookup result or an empty value leaves the current
            // setting unchanged.
            if (!string.IsNullOrEmpty(relationProfileGuid))
            {
                Application.Settings.DOCs.RelationsProfile = relationProfileGuid;
            }
        }

        public static string GetRelationProfileName()
        {
            var relationProfileGuid = Application.Settings.DOCs.RelationsProfile;
            if (relationProfileGuid.Equals(_lastRelationProfileFound))
            {
                return _lastRelationProfileNameFound;
            }
            var profileGuid = Guid.Empty;
            // Unparsable strings are not cached and are parsed again on the next call.
            if (!Guid.TryParse(relationProfileGuid, out profileGuid))
            {
                return string.Empty;
            }
            if (_referencesStorage == null)
            {
                _referencesStorage = new ReferencesStorage(Connection, true);
            }

            var reference = _referencesStorage.Get<ApplicationsRelationsProfileReference>(true);
            if (reference == null)
            {
                throw new InvalidOperationException("reference is null");
            }
            var reff = reference.Find(profileGuid);
            // A GUID with no matching profile is cached too, with an empty name.
            _lastRelationProfileFound = relationProfileGuid;
            _lastRelationProfileNameFound = reff?.Name?.ToString() ?? string.Empty;
            return _lastRelationProfileNameFound;
        }

        public static void InitializeCancellationWindowDelay()
        {
            Application.Settings.Control.CancellationWindowDelay = _cancellationWindowDelay;
        }
    }
}
