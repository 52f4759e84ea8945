/*
 * Describes a broken finish-to-start dependency, where the slave should start after the master
 * ends. Criticality comes from whether the slave's start is fixed. Text and GetSolutions branch on
 * the dependency's delay settings, and GetSolutions yields a fixed sequence that grows when a
 * delay or a delay range applies.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает конфликт зависимости "окончание - начало".
    /// </summary>
    internal class FinishToStartCollision : DependencyCollision
    {
        #region Constructors

        /// <summary>
        /// Unlike the finish-based collisions, there is no control-point check: only the slave's
        /// StartFixed value decides criticality.
        /// </summary>
        public FinishToStartCollision(SelroLia.DOCs.References.ProjectManagement.ProjectElement masterTask, SelroLia.DOCs.References.ProjectManagement.ProjectElement slaveTask, IDependency dependency)
            : base(masterTask, slaveTask, dependency, (bool)slaveTask.StartFixed)
        {
        }

        #endregion Constructors


        #region Properties

        public override string Text
        {
            get
            {
                // With no delay, the message only states the ordering rule; with a delay,
                // GetWrongDelayText formats the expected interval.
                if (!Dependency.UseDelay)
                {
                    return string.Format(Texts.TaskMustStartAfterMasterEnd, Slave, Master);
                }

                return GetWrongDelayText();
            }
        }

        #endregion Properties


        #region Methods

        public override IEnumerable<SolutionType> GetSolutions()
        {
            bool canUseDelayRange = Dependency.CanUseDelayRange;

            // Example: CanUseDelayRange false and UseDelay true gives nearest start, update
            // dependency, delete, edit — four items.
            yield return SolutionType.SetNearestSlaveStartFromMasterEnd;

            if (canUseDelayRange)
            {
                yield return SolutionType.SetMinimumSlaveStartFromMasterEnd;
                yield return SolutionType.SetMaximumSlaveStartFromMasterEnd;
            }

            // The dependency-update fix only makes sense when a delay is configured, so it is
            // skipped otherwise.
            if (Dependency.UseDelay)
            {
                yield return SolutionType.UpdateDependencyFinishToStart;
            }

            yield return SolutionType.DeleteDependency;
            yield return SolutionType.EditTaskInPropertyDialog;
        }

        #endregion Methods
    }
}
