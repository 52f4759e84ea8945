/*
 * Represents a conflict in which a child task ends after its parent. It supplies the message, the
 * type label and the fixes to offer, and it offers fewer fixes when the collision is critical.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает конфликт дочерней задачи, заканчивающейся позже родительской.
    /// </summary>
    internal class ChildrenFinishCollision : ChildrenCollision
    {
        #region Constructors
        
        /// <summary>
        /// Passes parent, child and isCritical unchanged to the base constructor; this class adds
        /// no state of its own.
        /// </summary>
        public ChildrenFinishCollision(
            SelroLia.DOCs.References.ProjectManagement.ProjectElement parent,
            SelroLia.DOCs.References.ProjectManagement.ProjectElement child,
            bool isCritical) : base(parent, child, isCritical)
        {
        }

        #endregion Constructors


        #region Properties
        
        public override string Text
        {
            // Slave is the first format argument and Master the second, so the resource text must
            // name the child before the parent.
            get => string.Format(Texts.TaskCannotEndAfter, Slave, Master);
        }
        
        public override string CollisionType => Texts.TaskEndFailure;
        
        #endregion Properties


        #region Methods

        public override IEnumerable<SolutionType> GetSolutions()
        {
            yield return SolutionType.SetChildEndDate;

            // A critical collision offers only the child-end fix; a non-critical one also offers
            // moving the parent end, after it.
            if (!this.IsCritical)
            {
                yield return SolutionType.SetParentEndDate;
            }
        }

        #endregion Methods
    }
}
