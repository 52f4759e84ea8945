/*
 * Flowchart element that has a display name and a collection of nested activities but does no
 * work.
 */
using System.Activities;


using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;

using SelroLia.DOCs.Resources.Icons;



namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    public sealed class CommentActivity : CommentNativeActivity
    {
        public static readonly string Name = Resources.Strings.Texts.CommentText;



        private System.Collections.ObjectModel.Collection<Activity> _activities;



        public CommentActivity()
        {
            DisplayName = Name;
        }



        [Browsable(false)]
        public System.Collections.ObjectModel.Collection<Activity> Activities
        {
            get
            {
                // The collection is created on first read, so the getter never returns null, even
                // after the setter stores null.
                return _activities ?? (_activities = new System.Collections.ObjectModel.Collection<Activity>());
            }

            set
            {
                _activities = value;
            }
        }



        /// <summary>
        /// Left empty so the nested Activities are never registered as children, and so they are
        /// never scheduled or validated.
        /// </summary>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
        }

        /// <summary>
        /// Does nothing at run time, so the flow simply passes through.
        /// </summary>
        protected override void Execute(NativeActivityContext context)
        {
        }
    }
}
