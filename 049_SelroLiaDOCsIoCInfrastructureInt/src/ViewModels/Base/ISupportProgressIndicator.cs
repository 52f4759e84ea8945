/*
 * Progress indicator state with a description, a visibility flag, change notification and a
 * display call that takes an int timeout.
 */
using System.ComponentModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportProgressIndicator
    {
        string ProgressDescription { get; set; }
        bool ShowProgressIndicator { get; set; }

        event PropertyChangedEventHandler PropertyChanged;

        void ShowProgressIndicatorWithTimeout(int timeout);
    }
}
