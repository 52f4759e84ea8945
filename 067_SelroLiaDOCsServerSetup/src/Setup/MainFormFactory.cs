/*
 * Creates the setup program's main window as an IMainForm backed by MainForm, built either from a
 * registry key and product name or from a settings file.
 */
using System.ServiceProcess;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraSplashScreen;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Connection;
using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;
using SelroLia.DOCs.DatabaseToolkit.Objects;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Server;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.ServerSetup.Properties;
using SelroLia.DOCs.ServerSetup.UI;
using SelroLia.DOCs.ShellExtensions.Support;

using DevExpress.XtraTreeList;

namespace SelroLia.DOCs.ServerSetup.Setup
{
    public static class MainFormFactory
    {
        /// <summary>
        /// isUpdate defaults to false and is passed on to MainForm unchanged.
        /// </summary>
        public static IMainForm CreateFromRegistry(string registryKey, string setupProductName, bool isUpdate = false) => new MainForm(registryKey, setupProductName, isUpdate);
        public static IMainForm CreateFromConfig(string settingsFile) => new MainForm(settingsFile);
    }
}
