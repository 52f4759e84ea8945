/*
 * Describes collisions in the parent-child hierarchy. The abstract base stores whether the
 * collision is critical and puts every such collision in the Hierarchy category. The start
 * collision reports a child task that begins before its parent. As its fixes it offers moving the
 * child's start date, plus moving the parent's start date when the collision is not critical.
 */
namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    using System.Collections.Generic;

    using SelroLia.DOCs.References.ProjectManagement;

    using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;

    internal abstract class ChildrenCollision : Collision
    {
        private readonly bool _isCritical;

        protected ChildrenCollision(ProjectElement parent, ProjectElement child, bool isCritical) : base(parent, child)
        {
            _isCritical = isCritical;
        }

        public override bool IsCritical => _isCritical;

        public override CollisionCategories CollisionCategory => CollisionCategories.Hierarchy;
    }

    internal class ChildrenStartCollision : ChildrenCollision
    {
        public ChildrenStartCollision(ProjectElement parent, ProjectElement child, bool isCritical) : base(parent, child, isCritical)
        {
        }

        public override string Text => string.Format(Texts.TaskCannotStartBefore, Slave, Master);

        public override string CollisionType => Texts.TaskStartFailure;

        public override IEnumerable<SolutionType> GetSolutions()
        {
            yield return SolutionType.SetChildStartDate;
            // A critical collision may only be resolved on the child side, so the parent-date fix
            // is left out. For example, a non-critical collision yields two solutions and a
            // critical one yields one.
            if (!IsCritical)
            {
                yield return SolutionType.SetParentStartDate;
            }
        }
    }
}
