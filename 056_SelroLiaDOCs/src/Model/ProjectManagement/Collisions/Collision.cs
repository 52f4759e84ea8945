using System.Collections.Generic;

using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает коллизию в графике.
    /// </summary>
    public abstract class Collision
    {
        #region Properties

        /// <summary>
        /// Возвращает или задает задачу-родителя коллизии.
        /// </summary>
        public ProjectElement Master { get; private set; }


        /// <summary>
        /// Возвращает или задает задачу-дочернюю коллизии.
        /// </summary>
        public ProjectElement Slave { get; private set; }
        
        /// <summary>
        /// Возвращает текст, описывающий коллизию.
        /// </summary>
        public abstract string Text { get; }


        /// <summary>
        /// Возвращает признак, критична ли коллизия для всего графика.
        /// </summary>
        public abstract bool IsCritical { get; }


        /// <summary>
        /// Возвращает тип коллизии.
        /// </summary>
        public abstract string CollisionType { get; }


        /// <summary>
        /// Получает категорию коллизии.
        /// </summary>
        public abstract CollisionCategories CollisionCategory { get; }

        #endregion Properties


        #region Constructors

        /// <summary>
        /// Создает объект класса <see cref="Collision"/>.
        /// </summary>
        /// <param name="masterTask">Задача-родитель, стартовая для коллизии.</param>
        /// <param name="slaveTask">Задача-дочерняя, к которой описывает конфликт коллизия.</param>
        protected Collision(ProjectElement masterTask, ProjectElement slaveTask)
        {
            // Slave may be null. Date, parameter and summary-task collisions pass null, so any
            // code reading Slave must allow for it.
            this.Master = masterTask;
            this.Slave = slaveTask;
        }

        #endregion Constructors


        #region Methods        

        /// <summary>
        /// Возвращает коллекцию оптимальных решений для разрешения конфликта или пустою, если доступны только решения по умолчанию.
        /// </summary>
        public virtual IEnumerable<SolutionType> GetSolutions()
        {
            // An empty sequence means only the default solutions apply. Subclasses override this
            // method, and the order in which they yield solutions is the order they are offered.
            yield break;
        }

        #endregion Methods
    }
}
