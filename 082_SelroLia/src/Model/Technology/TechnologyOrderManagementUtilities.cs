/*
 * Supplies numbering helpers for ordered reference objects and the argument classes for announcer
 * events. The two interval properties read their step from global parameters on the server,
 * creating each parameter with value 5 when it is missing. They keep the result in static fields
 * until ClearCachedIntervals resets them. GenerateNewOrderNumber adds the interval that matches
 * the reference type to the largest existing order, and IsOrderNumberExists checks a number for
 * collisions; both load every object of the reference first. The argument classes compare by
 * runtime type, an empty flag and their payload, and each keeps a lazily created Empty instance.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.Technology.References;
namespace SelroLia.Model.Technology
{
    public static class TechnologyOrderManagementUtilities
    {
        #region Fields
        /// <summary>
        /// Cached interval values; null means not yet read from the global parameters, or cleared
        /// by ClearCachedIntervals.
        /// </summary>
        private static int? _operationInterval;
        private static int? _stepInterval;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Шаг нумерации операций
        /// </summary>
        public static int OperationInterval
        {
            get
            {
                // Only a cached value skips the server; every path below that does not set the
                // field leaves it null, so the next read tries again.
                if (!_operationInterval.HasValue)
                {
                    // Without the global-parameter reference the property returns 1 and caches
                    // nothing.
                    if (ServerGateway.Connection.References.GlobalParameters == null)
                    {
                        return 1;
                    }
                    GlobalParameter globalParameter = ServerGateway.Connection.References.GlobalParameters.Find("OperationInterval");
                    // A missing parameter is created with value 5, and 5 is cached. If the integer
                    // parameter type is unavailable, nothing is created or cached and the read
                    // falls through to 1.
                    if (globalParameter == null)
                    {
                        GlobalParameterType globalParameterType = ServerGateway.Connection.References.GlobalParameters.Classes?.Int;

                        if (globalParameterType != null)
                        {
                            // Создаём
                            globalParameter = ServerGateway.Connection.References.GlobalParameters.CreateReferenceObject(globalParameterType);
                            globalParameter.Name.Value = "OperationInterval";
                            globalParameter.Value.Value = 5;
                            globalParameter.Category.Value = "Настройки \"Технологии\"";
                            globalParameter.Comment.Value = "Шаг нумерации операций";
                            globalParameter.AdministrativeAccessRequired.Value = false;
                            // EndChanges commits the new object; the cache is set only after it
                            // returns, so if it throws the field stays null.
                            globalParameter.EndChanges();

                            _operationInterval = 5;
                        }
                    }
                    else
                    {
                        // An existing parameter with no Value object gives 1, and the result is
                        // cached until ClearCachedIntervals.
                        _operationInterval = globalParameter.Value?.GetInt32() ?? 1;
                    }
                }
                return _operationInterval ?? 1;
            }
        }

        /// <summary>
        /// Шаг нумерации переходов
        /// </summary>
        public static int StepInterval
        {
            get
            {
                // Follows the same lookup, creation and caching rules as OperationInterval, but
                // for the StepInterval parameter and _stepInterval.
                if (!_stepInterval.HasValue)
                {
                    if (ServerGateway.Connection.References.GlobalParameters == null)
                    {
                        return 1;
                    }
                    GlobalParameter globalParameter = ServerGateway.Connection.References.GlobalParameters.Find("StepInterval");
                    if (globalParameter == null)
                    {
                        GlobalParameterType globalParameterType = ServerGateway.Connection.References.GlobalParameters.Classes?.Int;

                        if (globalParameterType != null)
                        {
                            // Создаём
                            globalParameter = ServerGateway.Connection.References.GlobalParameters.CreateReferenceObject(globalParameterType);
                            globalParameter.Name.Value = "StepInterval";
                            globalParameter.Value.Value = 5;
                            globalParameter.Category.Value = "Настройки \"Технологии\"";
                            globalParameter.Comment.Value = "Шаг нумерации переходов";
                            globalParameter.AdministrativeAccessRequired.Value = false;
                            globalParameter.EndChanges();

                            _stepInterval = 5;
                        }
                    }
                    else
                    {
                        _stepInterval = globalParameter.Value?.GetInt32() ?? 1;
                    }
                }
                return _stepInterval ?? 1;
            }
        }
        #endregion Properties

        /// <summary>
        /// Returns the largest Order in the reference plus a step. For orders 5, 10 and 15 in a
        /// TechnologicalOperationReference with OperationInterval 5, the result is 20; in an empty
        /// reference it is 0 plus the step.
        /// </summary>
        public static int GenerateNewOrderNumber(Reference reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            int orderNumber = 0;
            // Loads all objects, so the maximum is taken over the whole reference and not only
            // over what was loaded before.
            reference.Objects.Load();
            if (reference.Objects.CountLoaded > 0)
            {
                // Objects without an order count as 0.
                orderNumber = reference.Objects.Max(ro => ro.SystemFields.Order ?? 0);
            }

            // The is checks also match subclasses. The operation test is made first, and any
            // reference that is neither kind gets a step of 1.
            if (reference is TechnologicalOperationReference)
            {
                orderNumber += OperationInterval;
            }
            else if (reference is TechnologicalStepReference)
            {
                orderNumber += StepInterval;
            }
            else
            {
                orderNumber += 1;
            }
            return orderNumber;
        }

        /// <summary>
        /// True when any object in the reference has an Order equal to orderNum. Objects without an
        /// order never match, and an empty reference gives false.
        /// </summary>
        public static bool IsOrderNumberExists(Reference reference, int orderNum)
        {
            if (reference == null)
            {
                throw new ArgumentNullException("reference");
            }

            ReferenceObject ro = null;

            if (reference != null)
            {
                reference.Objects.Load();
                if (reference.Objects.CountLoaded > 0)
                {
                    ro = reference.Objects.FirstOrDefault(
                        r => r.SystemFields.Order.HasValue && r.SystemFields.Order.Value == orderNum);
                }
            }

            return ro != null;
        }

        /// <summary>
        /// Forces the next read of OperationInterval and StepInterval to query the global
        /// parameters again.
        /// </summary>
        public static void ClearCachedIntervals()
        {
            _operationInterval = null;
            _stepInterval = null;
        }
    }

    /// <summary>
    /// Base of the announcer arguments: equality depends on the runtime type and an empty flag,
    /// which only the Empty instances set.
    /// </summary>
    public class ChangesAnnouncerEventArgs
    {
        private bool _isEmpty;

        public ChangesAnnouncerEventArgs()
            : this(false)
        { }

        protected ChangesAnnouncerEventArgs(bool isEmpty)
        {
            _isEmpty = isEmpty;
        }

        private static ChangesAnnouncerEventArgs _empty;
        public static ChangesAnnouncerEventArgs Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new ChangesAnnouncerEventArgs();
                    // The public constructor sets the flag to false, so it is switched to true
                    // afterwards; this singleton is the only base-class instance with the flag
                    // true.
                    _empty._isEmpty = true;
                }

                return _empty;
            }
        }

        public override bool Equals(object obj)
        {
            // Comparing exact runtime types means a base instance never equals a derived one. It
            // also lets derived Equals cast obj once base.Equals has returned true.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            
            return ((ChangesAnnouncerEventArgs) obj)._isEmpty == _isEmpty;
        }

        public override int GetHashCode()
        {
            // Combines the flag with the runtime type, so equal objects, which share both, hash
            // alike.
            return _isEmpty.GetHashCode() ^ GetType().GetHashCode();
        }
    }

    /// <summary>
    /// Instances are equal when the type, empty flag and IsAdded all match.
    /// </summary>
    public class ChangesBegunAnnouncerEventArgs : ChangesAnnouncerEventArgs
    {
        public bool IsAdded { get; private set; }

        public ChangesBegunAnnouncerEventArgs(bool isAdded)
            : base(false)
        {
            IsAdded = isAdded;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ((ChangesBegunAnnouncerEventArgs)obj).IsAdded == IsAdded;
        }

        public override int GetHashCode()
        {
            // Leaves out the empty flag: Empty and a new instance with IsAdded false hash alike
            // but are not equal, which the hash contract allows.
            return IsAdded.GetHashCode() ^ GetType().GetHashCode();
        }

        private static ChangesBegunAnnouncerEventArgs _empty;
        public static ChangesBegunAnnouncerEventArgs Empty
        {
            get
            {
                if (_empty == null)
                {
                    // The private constructor passes true for the empty flag and leaves IsAdded
                    // false.
                    _empty = new ChangesBegunAnnouncerEventArgs();
                }

                return _empty;
            }
        }

        private ChangesBegunAnnouncerEventArgs()
            : base(true)
        { }

        /// <summary>
        /// Each cast builds a new non-empty instance, so (ChangesBegunAnnouncerEventArgs)false does
        /// not equal Empty.
        /// </summary>
        public static explicit operator ChangesBegunAnnouncerEventArgs(bool value)
        {
            return new ChangesBegunAnnouncerEventArgs(value);
        }
    }

    /// <summary>
    /// Follows the same equality, Empty and cast rules as ChangesBegunAnnouncerEventArgs.
    /// </summary>
    public class SavedAnnouncerEventArgs : ChangesAnnouncerEventArgs
    {
        public bool IsAdded { get; private set; }

        public SavedAnnouncerEventArgs(bool isAdded) : base(false)
        {
            IsAdded = isAdded;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ((SavedAnnouncerEventArgs)obj).IsAdded == IsAdded;
        }

        public override int GetHashCode()
        {
            return IsAdded.GetHashCode() ^ GetType().GetHashCode();
        }

        private static SavedAnnouncerEventArgs _empty;

        public static SavedAnnouncerEventArgs Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new SavedAnnouncerEventArgs();
                }

                return _empty;
            }
        }

        private SavedAnnouncerEventArgs() : base(true)
        { }

        public static explicit operator SavedAnnouncerEventArgs(bool value)
        {
            return new SavedAnnouncerEventArgs(value);
        }
    }

    public class ParameterChangedAnnouncerEventArgs : ChangesAnnouncerEventArgs
    {
        public Parameter ChangedParameter { get; private set; }

        /// <summary>
        /// base() goes through the public base constructor, so the empty flag is false even when
        /// changedParameter is null.
        /// </summary>
        public ParameterChangedAnnouncerEventArgs(Parameter changedParameter) : base()
        {
            ChangedParameter = changedParameter;
        }

        private static ParameterChangedAnnouncerEventArgs _empty;

        private ParameterChangedAnnouncerEventArgs() : base(true)
        { }

        public static ParameterChangedAnnouncerEventArgs Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new ParameterChangedAnnouncerEventArgs();
                }

                return _empty;
            }
        }

        public override bool Equals(object obj)
        {
            // Casting both sides to object compares ChangedParameter by reference, so two
            // instances naming the same Parameter object are equal. Empty, with a null parameter
            // and the empty flag set, differs from an instance built with null.
            return base.Equals(obj) && (object)((ParameterChangedAnnouncerEventArgs)obj).ChangedParameter == (object)ChangedParameter;
        }

        public override int GetHashCode()
        {
            // A null parameter contributes 0 to the hash.
            return (ChangedParameter?.GetHashCode() ?? 0) ^ GetType().GetHashCode();
        }

        public static explicit operator ParameterChangedAnnouncerEventArgs(Parameter value)
        {
            return new ParameterChangedAnnouncerEventArgs(value);
        }
    }
}
