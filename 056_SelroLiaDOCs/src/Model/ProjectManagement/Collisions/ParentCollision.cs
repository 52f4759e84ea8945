using System;
using System.Collections.Generic;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// A summary task whose own dates do not match the span of its children. StartDate and EndDate
    /// hold that children's span.
    /// </summary>
    public class ParentCollision : Collision
    {
        #region Properties
        
        /// <summary>
        /// Always critical, whatever the dates.
        /// </summary>
        public override bool IsCritical => true;
        
        /// <summary>
        /// Дата начала дочерних элементов.
        /// </summary>
        public DateTime StartDate { get; private set; }

        /// <summary>
        /// Дата окончания дочерних элементов.
        /// </summary>
        public DateTime EndDate { get; private set; }

        public override string Text
        {
            get => string.Format(Texts.NoncomplianceSummaryTaskDates, Master);
        }
        
        public override string CollisionType => Texts.SummaryTaskDatesFailure;
        
        public override CollisionCategories CollisionCategory
        {
            get => CollisionCategories.Hierarchy;
        }

        #endregion Properties


        #region Constructors

        /// <summary>
        /// Создает объект класса <see cref="ParentCollision"/>.
        /// </summary>
        /// <param name="element">Задача-родитель, возможно стартовая для коллизии.</param>
        /// <param name="startDate">Дата начала дочерних задач.</param>
        /// <param name="endDate">Дата окончания дочерних задач.</param>
        public ParentCollision(SelroLia.DOCs.References.ProjectManagement.ProjectElement element, DateTime startDate, DateTime endDate) : base(element, null)
        {
            // The children's dates are stored as given and are not checked against each other
            // here.
            StartDate = startDate;
            EndDate = endDate;
        }
        
        #endregion Constructors


        #region Methods

        /// <summary>
        /// Only widening the parent is offered automatically. The children are never proposed for
        /// change, and manual editing is the fallback.
        /// </summary>
        public override IEnumerable<SolutionType> GetSolutions()
        {
            yield return SolutionType.ExpandParentDate;
            yield return SolutionType.EditTaskInPropertyDialog;
        }

        #endregion Methods
    }
}
