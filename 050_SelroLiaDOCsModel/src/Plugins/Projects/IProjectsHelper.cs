/*
 * Opens the window of a work object, given a native window handle.
 */
using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Plugins.Projects
{
    public interface IProjectsHelper
    {
        void OpenWorkWindow(ReferenceObject work, IntPtr handle);
    }
}
