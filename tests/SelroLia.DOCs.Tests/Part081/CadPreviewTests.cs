using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.DOCs.Model.FilePreview.Service.Viewer;
using SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;
using static SelroLia.DOCs.Tests.Part039.FilePreviewProviderTests;

namespace SelroLia.DOCs.Tests.Part081
{
    /// <summary>
    /// 081's CAD preview plug-in, loaded by the file preview provider (039) as 050's viewer service
    /// starts it for a CAD document's type (the plug-in's assembly, no built-in preview type). The
    /// plug-in's preview manager asks 081's loader for the CAD session, with the protection licence;
    /// the CAD stand-in grants none, so the plug-in answers the viewer service's question that no
    /// CAD program is usable (the viewer service then closes the provider), and opening a drawing
    /// stops with the refused licence.
    /// </summary>
    [Collection(CadProgramCollection.Name)]
    public class CadPreviewTests
    {
        [Fact]
        public void ProviderLoadsTheCadPreviewPluginWhichStopsAtTheCadLicence()
        {
            string drawing = Path.Combine(Path.GetTempPath(), "preview081_" + Guid.NewGuid().ToString("N") + ".grb");
            File.WriteAllText(drawing, "grb");
            try
            {
                using (new CadProgramScope())
                {
                    WithSystemConnection(connection =>
                    {
                        var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters)
                        {
                            Type = new FilePreviewType("grb", string.Empty, string.Empty, "SelroLia.FilePreview.Cad.dll", string.Empty, "CAD preview")
                        };
                        // The provider, started as the viewer service's starter starts it, before the
                        // starter's question (the viewer service would close it on the answer).
                        var info = new ProviderProcessInfo(owner, owner.GetTypeName());
                        var timeout = TimeSpan.FromMinutes(1);
                        var provider = new ViewProviderProxyStarter(new Dictionary<string, ProviderProcessInfo> { [info.TypeName] = info }, timeout, timeout, timeout)
                            .StartProviderImplementation(info);
                        try
                        {
                            Assert.False(provider.IsInstalledPreviewProgram(owner.OwnerId, "grb", false));
                            var error = Assert.ThrowsAny<Exception>(() => provider.GetImagePageCount(owner.OwnerId, drawing));
                            Assert.Contains("protection licence", error.ToString());
                        }
                        finally
                        {
                            ViewerService.CloseProcess(info.Process);
                        }
                    });
                }
            }
            finally
            {
                File.Delete(drawing);
            }
        }

        /// <summary>
        /// The provider asked to show a drawing makes the plug-in's default .grb preview control
        /// (FilePreviewControl, by its previewer description), which opens the drawing as a shared
        /// CAD document before its window (and with it the CAD loader) exists: with no CAD session
        /// the document is not opened and the provider passes the error on.
        /// </summary>
        [Fact]
        public void PreviewControlAskedToShowADrawingStopsAtTheCadLicence()
        {
            string drawing = Path.Combine(Path.GetTempPath(), "preview081_" + Guid.NewGuid().ToString("N") + ".grb");
            File.WriteAllText(drawing, "grb");
            try
            {
                using (new CadProgramScope())
                {
                    WithSystemConnection(connection =>
                    {
                        var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters)
                        {
                            Type = new FilePreviewType("grb", string.Empty, string.Empty, "SelroLia.FilePreview.Cad.dll", string.Empty, "CAD preview")
                        };
                        var info = new ProviderProcessInfo(owner, owner.GetTypeName());
                        var timeout = TimeSpan.FromMinutes(1);
                        var provider = new ViewProviderProxyStarter(new Dictionary<string, ProviderProcessInfo> { [info.TypeName] = info }, timeout, timeout, timeout)
                            .StartProviderImplementation(info);
                        try
                        {
                            var error = Assert.ThrowsAny<Exception>(() => provider.ShowFile(1, new ShowFileContext(drawing)));
                            Assert.Contains("The CAD session is not initialized", error.ToString());
                        }
                        finally
                        {
                            ViewerService.CloseProcess(info.Process);
                        }
                    });
                }
            }
            finally
            {
                File.Delete(drawing);
            }
        }
    }
}
