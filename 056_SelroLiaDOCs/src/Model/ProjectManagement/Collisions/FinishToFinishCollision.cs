/*
 * Describes a broken finish-to-finish dependency between a master and a slave task. The
 * constructor works out criticality from the slave. Text and GetSolutions both branch on the
 * dependency's UseDelay, and GetSolutions also checks CanUseDelayRange when it builds the list of
 * offered fixes.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает конфликт зависимости "окончание - окончание".
    /// </summary>
    internal class FinishToFinishCollision : DependencyCollision
    {
        #region Constructors

        /// <summary>
        /// Critical only when the slave is not a control point and its end is fixed; for control
        /// points EndFixed is never read because &amp;&amp; short-circuits, and a null slaveTask
        /// throws here before the base constructor runs.
        /// </summary>
        public FinishToFinishCollision(SelroLia.DOCs.References.ProjectManagement.ProjectElement masterTask, SelroLia.DOCs.References.ProjectManagement.ProjectElement slaveTask, IDependency dependency)
            : base(masterTask, slaveTask, dependency, !slaveTask.Class.IsControlPoint && (bool)slaveTask.EndFixed)
        {
        }

        #endregion Constructors


        #region Properties

        public override string Text
        {
            get
            {
                // Without a delay the plain ordering message is used; with one, the shared base
                // text reports the mismatch in days, hours or an hour range.
                if (!Dependency.UseDelay)
                {
                    return string.Format(Texts.TaskMustEndBeforeMasterEnd, Slave, Master);
                }

                return GetWrongDelayText();
            }
        }

        #endregion Properties


        #region Methods

        public override IEnumerable<SolutionType> GetSolutions()
        {
            bool canUseDelayRange = Dependency.CanUseDelayRange;

            // Example: with a delay range and UseDelay both set, six items come out (nearest,
            // minimum, maximum, update, delete, edit); with neither, three (nearest, delete,
            // edit).
            yield return SolutionType.SetNearestSlaveEndFromMasterEnd;

            if (canUseDelayRange)
            {
                yield return SolutionType.SetMinimumSlaveEndFromMasterEnd;
                yield return SolutionType.SetMaximumSlaveEndFromMasterEnd;
            }

            // Updating the dependency is offered only when it uses a delay.
            if (Dependency.UseDelay)
            {
                yield return SolutionType.UpdateDependencyFinishToFinish;
            }

            yield return SolutionType.DeleteDependency;
            yield return SolutionType.EditTaskInPropertyDialog;
        }

        #endregion Methods
    }
}
