using SelroLia.DOCs.Common.Helpers.TextFormatters;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает конфликт, возникающий при некорректной связи между задачами.
    /// </summary>
    public abstract class DependencyCollision : Collision
    {
        #region Fields

        private bool _isCritical;
        
        #endregion Fields


        #region Constructors

        /// <summary>
        /// Создает объект класса <see cref="DependencyCollision"/>.
        /// </summary>
        /// <param name="masterTask">Задача-родитель, стартовая для коллизии.</param>
        /// <param name="slaveTask">Задача-дочерняя, к которой описывает конфликт коллизия.</param>
        /// <param name="dependency">Зависимости, описывающие коллизию.</param>
        /// <param name="isCritical">Критична ли коллизия для всего графика.</param>
        protected DependencyCollision(SelroLia.DOCs.References.ProjectManagement.ProjectElement masterTask, SelroLia.DOCs.References.ProjectManagement.ProjectElement slaveTask, IDependency dependency, bool isCritical) : base(masterTask, slaveTask)
        {
            this.Dependency = dependency;
            _isCritical = isCritical;
        }
        
        #endregion Constructors


        #region Properties

        /// <summary>
        /// Возвращает признак, критична ли коллизия для всего графика.
        /// </summary>
        public override bool IsCritical
        {
            get => _isCritical;
        }
        
        /// <summary>
        /// Возвращает конфликтную зависимости.
        /// </summary>
        public IDependency Dependency { get; private set; }

        public override CollisionCategories CollisionCategory
        {
            get => CollisionCategories.Dependencies;
        }

        /// <summary>
        /// Dependency must be set, because both this text and GetWrongDelayText read it.
        /// </summary>
        public override string CollisionType => string.Format(Texts.DependencyFailure, Dependency.Type.GetString());

        #endregion Properties


        #region Methods

        /// <summary>
        /// The checks run in a fixed order. Planning in days wins over the delay range, so a
        /// day-based project shows only MinDelayInStep, even when a range is allowed.
        /// </summary>
        protected string GetWrongDelayText()
        {
            bool canUseDelayRange = Dependency.CanUseDelayRange;
            // A null project counts as planning in hours.
            bool planInDays = Master.Project?.PlanInDays.GetBoolean() ?? false;

            if (planInDays)
            {
                return string.Format(Texts.TasksIntervalDoesNotMatchDelayInDays, Slave, Master, Dependency.MinDelayInStep);
            }
            
            if (!canUseDelayRange)
            {
                // A single minimum delay is shown when no range is allowed.
                return string.Format(Texts.TasksIntervalDoesNotMatchDelayInHours, Slave, Master, TimeFormatter.FormatTime(Dependency.MinDelay));
            }
            else
            {
                // A range shows both bounds, minimum first.
                return string.Format(Texts.TasksIntervalDoesNotMatchDelayRangeInHours, Slave, Master, TimeFormatter.FormatTime(Dependency.MinDelay), TimeFormatter.FormatTime(Dependency.MaxDelay));
            }
        }

        #endregion Methods
    }
}
