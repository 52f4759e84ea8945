/*
 * Edits whether an index is disabled. Read copies the index's flag into a local field, and the two
 * tracked properties change that field. Update writes the field back to the index and clears
 * IsChanged.
 */
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common.PropertiesTracking;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public sealed class IndexTreeViewItem : DatabaseElementTreeViewItem
    {
        private bool _isDisabled;

        public ToolkitIndexInformation Index { get; set; }

        public override void Read()
        {
            // The flag is loaded before base.Read runs; a null Index reads as enabled.
            IsDisabled = Index?.IsDisabled ?? false;
            
            base.Read();
        }
        
        public override void Update()
        {
            // With no Index, nothing is written and IsChanged keeps its value.
            if (Index == null)
                return;

            Index.IsDisabled = _isDisabled;
            IsChanged = false;
        }

        public override string Description
        {
            get { return Index?.IndexName; }
            set { }
        }

        [TrackedProperty]
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set { SetPropertyValue(ref _isDisabled, value); }
        }

        /// <summary>
        /// Inverse view of the same field, so setting IsEnabled to true stores false in
        /// _isDisabled.
        /// </summary>
        [TrackedProperty]
        public bool IsEnabled
        {
            get { return !_isDisabled; }
            set { SetPropertyValue(ref _isDisabled, !value); }
        }

        public bool CanBeDisabled
        {
            get { return Index?.CanBeDisabled ?? false; }
            set { }
        }

        public long Reads
        {
            // Statistics pass through from Index and are 0 when it is null; the setters discard
            // their values.
            get { return Index?.Reads ?? 0L; }
            set { }
        }

        public long Writes
        {
            get { return Index?.Writes ?? 0L; }
            set { }
        }

        public long ReadsRatio
        {
            get { return Index?.ReadsRatio ?? 0L; }
            set { }
        }

        public long WritesRatio
        {
            get { return Index?.WritesRatio ?? 0L; }
            set { }
        }
    }
}
