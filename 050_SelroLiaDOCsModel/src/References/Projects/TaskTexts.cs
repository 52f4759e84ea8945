/*
 * Holds a task's display texts for five positions: top, bottom, left, right and inside. Merge
 * reduces the texts of several tasks to the positions they all share.
 */
using SelroLia.DOCs.Model.Design;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    /// <summary>
    /// Текст задачи для отображения в 5-ти позициях.
    /// </summary>
    public class TaskTexts
    {
        /// <summary>
        /// Сверху.
        /// </summary>
        public TaskText Top
        {
            get;
            set;
        }
        /// <summary>
        /// Снизу.
        /// </summary>
        public TaskText Bottom
        {
            get;
            set;
        }
        /// <summary>
        /// Слева.
        /// </summary>
        public TaskText Left
        {
            get;
            set;
        }
        /// <summary>
        /// Справа.
        /// </summary>
        public TaskText Right
        {
            get;
            set;
        }
        /// <summary>
        /// Внутри.
        /// </summary>
        public TaskText Inside
        {
            get;
            set;
        }


        public TaskTexts(TaskText top, TaskText bottom, TaskText left, TaskText right, TaskText inside)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
            Inside = inside;
        }

		/// <summary>
		/// Compares each position with other's using != and resets it to TaskText.Empty where they
		/// differ. It changes this instance and returns it, so calls can be chained. For example,
		/// merging Top=X with Top=X keeps X, but merging with Top=Y leaves Empty. A null other
		/// throws on the first comparison.
		/// </summary>
		public TaskTexts Merge(TaskTexts other)
		{
			if (Top != other.Top)
				Top = TaskText.Empty;
			if (Bottom != other.Bottom)
				Bottom = TaskText.Empty;
			if (Left != other.Left)
				Left = TaskText.Empty;
			if (Right != other.Right)
				Right = TaskText.Empty;
			if (Inside != other.Inside)
				Inside = TaskText.Empty;

			return this;
		}
    }
}
