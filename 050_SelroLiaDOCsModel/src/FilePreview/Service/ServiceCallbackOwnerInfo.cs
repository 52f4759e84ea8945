/*
 * Parameters describing one viewer service callback owner: serialized connection parameters,
 * preview type, owner object and flags. OwnerId and Owner are filled lazily when first read, so
 * every instance has an id and a non-null owner.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
    public class ServiceCallbackOwnerInfo
    {
        private IViewerServiceOwner _owner;
        /// <summary>
        /// -1 marks "no id yet"; the getter replaces it on first read.
        /// </summary>
        private int _ownerId = -1;

        public ServiceCallbackOwnerInfo(ConnectionParameters parameters)
        {
            if (parameters == null)
            {
                throw new System.ArgumentNullException(nameof(parameters));
            }

            // Stored in serialized string form, the same form the string constructor accepts as
            // is.
            ConnectionParameters = parameters.Serialize();
        }

        public ServiceCallbackOwnerInfo(string parameters)
        {
            ConnectionParameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        public int OwnerId
        {
            get
            {
                if (_ownerId == -1)
                {
                    // A fresh id comes from ViewerService.GetNewId only on first read; setting
                    // OwnerId back to -1 makes the next read fetch another.
                    _ownerId = ViewerService.GetNewId();
                }
                return _ownerId;
            }
            set => _ownerId = value;
        }

        public FilePreviewType Type { get; set; }

        public IViewerServiceOwner Owner
        {
            // Without an assigned owner, an EmptyViewerServiceOwner is created and kept, so later
            // reads return that same instance.
            get => _owner ?? (_owner = new EmptyViewerServiceOwner());
            set => _owner = value;
        }

        public string ConnectionParameters { get; }

        public bool Async { get; set; }

        public bool IsInstalledProgram { get; set; }

        public string Context { get; set; }
    }
}
