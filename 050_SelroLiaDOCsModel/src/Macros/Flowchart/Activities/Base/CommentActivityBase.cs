using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base
{
    /// <summary>
    /// Представляет базовую реализацию действия (типа <see cref="NativeActivity"/>) с возможностью написания комментария.
    /// </summary>
    public abstract class CommentNativeActivity : NativeActivity, ICommentActivity
    {
        /// <inheritdoc/>
        [DefaultValue(null)]
        public string Comment { get; set; }
    }

    /// <summary>
    /// Представляет базовую реализацию действия (типа <see cref="NativeActivity{TResult}"/>) с возможностью написания комментария.
    /// </summary>
    public abstract class CommentNativeActivity<TResult> : NativeActivity<TResult>, ICommentActivity
    {
        /// <inheritdoc/>
        [DefaultValue(null)]
        public string Comment { get; set; }
    }

    /// <summary>
    /// Представляет базовую реализацию действия (типа <see cref="CodeActivity"/>) с возможностью написания комментария.
    /// </summary>
    public abstract class CommentCodeActivity : CodeActivity, ICommentActivity
    {
        /// <inheritdoc/>
        [DefaultValue(null)]
        public string Comment { get; set; }
    }

    /// <summary>
    /// Представляет базовую реализацию действия (типа <see cref="CodeActivity{TResult}"/>) с возможностью написания комментария.
    /// </summary>
    public abstract class CommentCodeActivity<TResult> : CodeActivity<TResult>, ICommentActivity
    {
        /// <inheritdoc/>
        [DefaultValue(null)]
        public string Comment { get; set; }
    }
}
