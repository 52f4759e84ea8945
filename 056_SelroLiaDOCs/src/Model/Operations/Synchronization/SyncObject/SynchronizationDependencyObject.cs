/*
 * Wraps a stored DependencyObject as an IDependency whose end tasks come from the From and To
 * Guids instead of the dependency's own fields. Its Id and Type still come from the wrapped
 * object. The three constructors take the ends from the dependency itself, from two project
 * elements, or directly as Guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    public class SynchronizationDependencyObject : IDependency
    {
        /// <summary>
        /// Uses the dependency's own MasterTask and SlaveTask as From and To, so the wrapper
        /// matches the stored links.
        /// </summary>
        public SynchronizationDependencyObject(DependencyObject dependency)
            : this((Guid)dependency.MasterTask, (Guid)dependency.SlaveTask, dependency)
        {

        }
        /// <summary>
        /// Ends are taken from the elements' system Guids, so the wrapped dependency can be
        /// described between elements other than its stored ones.
        /// </summary>
        public SynchronizationDependencyObject(ProjectElement from, ProjectElement to, DependencyObject dependency)
            : this(from.SystemFields.Guid, to.SystemFields.Guid, dependency)
        {

        }
        public SynchronizationDependencyObject(Guid from, Guid to, DependencyObject dependency)
        {
            From = from;
            To = to;
            Dependency = dependency;
        }

        public Guid From { get; private set; }
        public Guid To { get; private set; }

        /// <summary>
        /// Зависимость, которая будет скопирована
        /// </summary>
        public DependencyObject Dependency { get; private set; }

        /// <summary>
        /// Зависимость, которую эта зависимость заменит
        /// </summary>
        public SynchronizationDependencyObject Master { get; set; }

        public List<SynchronizationDependencyObject> Substitutes { get; set; }

        #region IDependency

        /// <summary>
        /// Id and Type come from the wrapped dependency, while MasterTask and SlaveTask report From
        /// and To. Code reading this through IDependency therefore sees the new ends with the
        /// stored identity and type.
        /// </summary>
        Guid IDependency.Id => Dependency.SystemFields.Guid;
        Guid IDependency.MasterTask => this.From;
        Guid IDependency.SlaveTask => this.To;

        DependencyType IDependency.Type => ((IDependency)Dependency).Type;

        public event ParameterChangedEventHandler ParameterChanged;
        private void OnParameterChanged()
        {
            ParameterChanged?.Invoke(this, new ParameterChangedEventArgs(null));
        }

        bool IDependency.UseDelay => throw new NotImplementedException();

        bool IDependency.CanUseDelayRange => throw new NotImplementedException();

        public TimeSpan MinDelay => throw new NotImplementedException();
        public TimeSpan MaxDelay => throw new NotImplementedException();

        public int MinDelayInStep => throw new NotImplementedException();

        public int MaxDelayInStep => throw new NotImplementedException();

        DateTime IDependency.ShiftDate(DateTime source, bool isMaxShift, bool changeMaster)
        {
            throw new NotImplementedException();
        }

        void IDependency.SetDelay(DateTime beginDate, DateTime endDate)
        {
            throw new NotImplementedException();
        }

        void IDependency.Delete()
        {
            throw new NotImplementedException();
        }

        #endregion IDependency
    }
}
