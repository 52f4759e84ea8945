/*
 * Describes one tab with a caption and arbitrary content, both notifying on change. MainViewModel
 * compares Content by reference with its server tab view model to decide whether server commands
 * show.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.UI.Utils.Common.Helpers;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class TabViewModel : SupportMultithreadPropertyChanged
    {
        public TabViewModel(IFifoActionExecutor wpfExecutor)
            : base(wpfExecutor)
        {
        }
        
        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set { SetPropertyValue(ref _caption, value); }
        }

        private object _content;
        /// <summary>
        /// Typed as object so any tab view model can be hosted.
        /// </summary>
        public object Content
        {
            get => _content;
            set => SetPropertyValue(ref _content, value);
        }
    }
}
