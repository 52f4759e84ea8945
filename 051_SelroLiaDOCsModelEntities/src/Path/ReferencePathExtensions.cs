/*
 * Extends entity load settings so that everything a reference path needs is loaded, by feeding
 * each path item to PathLoadSettingsCalculation.Add in turn.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Entities.Path
{
    public static class ReferencePathExtensions
    {
        public static EntityLoadSettings AddToLoadSettings(this ReferencePath path, EntityLoadSettings loadSettings)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));

            var calculateSettings = loadSettings;

            if (path.Count == 0)
                return calculateSettings;

            var skipCount = 0;
            // A leading group item equal to the settings' own group is already covered and is
            // skipped. A null result from Add stops the walk.
            if (path[0] is GroupPathItem groupPathItem && groupPathItem.Group == loadSettings.ReferenceGroup)
                skipCount = 1;

            foreach (var pathItem in path.Skip(skipCount))
            {
                var newCalculateSetting = PathLoadSettingsCalculation.Add(pathItem, calculateSettings);

                if (newCalculateSetting is null)
                    break;
                
                calculateSettings = newCalculateSetting;
            }

            return calculateSettings;
        }
    }
}
