/*
 * Picks which DevExpress themes the application offers. A fixed wish list is filtered down to the
 * themes whose assembly sits as a .dll file in the folder of the entry or executing assembly. The
 * theme list, the name set and the default name are each computed on first access and cached in
 * static fields. The default name falls back to the first allowed name when the preferred theme is
 * not available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Core;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Helpers;

public static class DevExpressAvailableThemeManager
{
    private static readonly string _wantedDefaultTheme = "Office2019Colorful";

    private static readonly string[] _wantedThemes =
    [
        nameof(Theme.DXStyle),

        nameof(Theme.Office2019White),
        nameof(Theme.Office2019DarkGray),
        nameof(Theme.Office2019Colorful),
        nameof(Theme.Office2019Black),

        nameof(Theme.Office2010Black), 
        nameof(Theme.Office2010Blue),
        nameof(Theme.Office2010Silver),

        nameof(Theme.VS2017Light),
        nameof(Theme.VS2017Dark),
        nameof(Theme.VS2017Blue),
        
        nameof(Theme.MetropolisDark),
        nameof(Theme.MetropolisLight)
    ];

    private static string _defaultThemeName;

    public static string DefaultThemeName
        => _defaultThemeName ??= CalcDefaultThemeName();

    private static string CalcDefaultThemeName()
    {
        if (IsThemeNameAllowed(_wantedDefaultTheme))
            return _wantedDefaultTheme;

        // Throws InvalidOperationException when no wished theme's assembly is found, because First
        // runs on an empty list.
        return AllowedThemesNames.First();
    }
    
    private static HashSet<string> _allowedThemesNames;

    private static HashSet<string> AllowedThemesNamesSet
        => _allowedThemesNames ??= AllowedThemes.Select(x => x.Name).ToHashSet();

    /// <summary>
    /// Builds a new list copy on every access.
    /// </summary>
    public static ReadOnlyCollection<string> AllowedThemesNames
        => AllowedThemesNamesSet.ToList().AsReadOnly();

    private static ReadOnlyCollection<Theme> _allowedThemes;

    public static ReadOnlyCollection<Theme> AllowedThemes
        => _allowedThemes ??= CalcAllowedThemes();

    public static bool IsThemeNameAllowed(string name)
        => AllowedThemesNamesSet.Contains(name);

    private static ReadOnlyCollection<Theme> CalcAllowedThemes()
    {
        // GetEntryAssembly can return null, so nulls are dropped. Distinct keeps a single folder
        // when both assemblies share it.
        var executableRoots = new Assembly[] { Assembly.GetEntryAssembly(), Assembly.GetExecutingAssembly() }
            .SkipNulls()
            .ToArray()
            .Select(x => Path.GetDirectoryName(x.Location))
            .Distinct()
            .ToArray();

        var libsFilesNames = executableRoots
            .SelectMany(Directory.GetFiles)
            .Select(Path.GetFileName);

        var libs = libsFilesNames
            .Where(x => Path.GetExtension(x) == ".dll")
            .Select(Path.GetFileNameWithoutExtension)
            .ToHashSet();
        
        return _wantedThemes
            .Select(x => Theme.Themes.Single(t => t.Name == x))
            .Where(x =>
            {
                // AssemblyName is a full display name, so the text before the first comma is the
                // simple name to compare with the file names.
                var asmName = x.AssemblyName.Split(',')[0];
                return libs.Contains(asmName);
            })
            .ToList()
            .AsReadOnly();
    }
}
