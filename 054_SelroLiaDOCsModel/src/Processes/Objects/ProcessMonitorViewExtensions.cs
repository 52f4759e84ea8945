/*
 * Maps each process monitor view to the localized caption text shown for it.
 */
using System;

using SelroLia.DOCs.Model.References;

using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public static class ProcessMonitorViewExtensions
    {
        public static String GetCaption(this ProcessMonitorView view)
        {
            switch (view)
            {
                case ProcessMonitorView.Processes:
                    return Texts.ProcessesCategoryNameText;
                case ProcessMonitorView.Objects:
                    return Texts.ObjectsText;
                case ProcessMonitorView.Executors:
                    return Texts.ExecutorsText;
                default:
                    // Any other view value, such as a new enum member or a cast integer, throws
                    // NotImplementedException.
                    throw new NotImplementedException();
            }
        }
    }
}
