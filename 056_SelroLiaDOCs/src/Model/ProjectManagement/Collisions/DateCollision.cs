/*
 * Reports a task flagged for a start or end date in non-working time. The Parameter chosen at
 * construction decides which resource message Text uses. The collision has only a master task, is
 * never critical, belongs to the Dates category and always yields the same two solutions.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    internal class DateCollision : Collision
    {
        #region Enumerations

        /// <summary>
        /// Описывает параметр дат.
        /// </summary>
        public enum Parameter
        {
            /// <summary>
            /// Параметр - дата начала.
            /// </summary>
            StartDate,
            
            /// <summary>
            /// Параметр - дата окончания.
            /// </summary>
            EndDate
        }

        #endregion Enumerations


        #region Fields

        /// <summary>
        /// Set once in the constructor and read only by Text to choose between the start and end
        /// messages.
        /// </summary>
        private Parameter _parameter;

        #endregion Fields


        #region Constructors

        /// <summary>
        /// The task becomes Master and Slave is left null, so the messages format only Master.
        /// </summary>
        public DateCollision(SelroLia.DOCs.References.ProjectManagement.ProjectElement task, Parameter parameter) : base(task, null)
        {
            _parameter = parameter;
        }

        #endregion Constructors


        #region Properties
        
        /// <summary>
        /// Always false, so this collision never counts as critical for the whole schedule.
        /// </summary>
        public override bool IsCritical
        {
            get => false;
        }

        public override string Text
        {
            get
            {
                switch (_parameter)
                {
                    case Parameter.StartDate: return string.Format(Texts.TaskNonWorkingStart, Master);
                    case Parameter.EndDate: return string.Format(Texts.TaskNonWorkingEnd, Master);
                    // Not hit by the two declared values; an out-of-range Parameter gives an empty
                    // message instead of throwing.
                    default: return string.Empty;
                }
            }
        }

        public override string CollisionType => Texts.NonWorkingTime;
        
        public override CollisionCategories CollisionCategory
        {
            get => CollisionCategories.Dates;
        }

        #endregion Properties


        #region Methods

        public override IEnumerable<SolutionType> GetSolutions()
        {
            // Fixed order: shifting to working time first, then editing the task in its property
            // dialog.
            yield return SolutionType.ShiftToWorkTime;
            yield return SolutionType.EditTaskInPropertyDialog;
        }

        #endregion Methods
    }
}
