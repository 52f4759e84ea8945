/*
 * Tracks whether an object has changed and passes that flag up a chain of parent trackers, so
 * marking a child dirty also marks its ancestors. The shared null tracker ignores every change and
 * hands itself out as its own child.
 */
namespace ZeroFormatter
{
    /// <summary>
    /// Flag the parent object as dirty (changed)
    /// </summary>
    public class DirtyTracker
    {
        private readonly DirtyTracker _parent;
        public virtual bool IsDirty
        {
            get;
            private set;
        }

        public DirtyTracker()
        {
            this.IsDirty = false;
        }
        private DirtyTracker(DirtyTracker parent)
        {
            this._parent = parent;
            // A child starts from its parent's current state, so a child created from a dirty
            // tracker is already dirty.
            this.IsDirty = parent.IsDirty;
        }

        public virtual void Dirty()
        {
            this.IsDirty = true;
            this._parent?.Dirty();
        }

        public virtual DirtyTracker CreateChild()
        {
            return new DirtyTracker(this);
        }

        public static readonly DirtyTracker NullTracker = new NullDirtyTracker();

        sealed class NullDirtyTracker : DirtyTracker
        {
            public sealed override bool IsDirty
            {
                get => false;
                private set => base.IsDirty = value;
            }

            public sealed override DirtyTracker CreateChild() => this;

            public sealed override void Dirty() { }
        }
    }
}
