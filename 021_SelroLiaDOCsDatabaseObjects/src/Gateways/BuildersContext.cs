/*
 * Keeps a string-keyed set of objects, plus a fixed set of gateways and data objects used by
 * builders, and lets each context fall back to a parent. The indexer, ContainsKey, ContainsValue
 * and TryGetValue look in the local items first and then walk up the Parent chain. Writes go only
 * into the local items, so a child hides a parent's value without changing it. The copy
 * constructors make the source the parent and copy its gateway properties through Assign, and the
 * more specific overloads then replace chosen properties. The Parent setter rejects any link that
 * would form a cycle, which keeps every upward walk finite.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    class BuildersContext : Context<string, object>, ICloneable
    {
        /// <summary>
        /// Backing field for Parent; the shown code writes it only through the setter, so the cycle
        /// check runs on every change.
        /// </summary>
        private BuildersContext _parent;

        /// <summary>
        /// The source becomes the parent before Assign runs. Assign copies only the gateway
        /// properties, so the source's items are reached through Parent lookups rather than copied.
        /// A null source gives a context with no parent and unset properties.
        /// </summary>
        public BuildersContext(BuildersContext source)
        {
            Parent = source;

            Assign(source);
        }
        /// <summary>
        /// Each overload below runs this copy first and then overwrites the properties it names,
        /// even with null. For example, passing a null importContext replaces the ImportContext
        /// taken from source.
        /// </summary>
        public BuildersContext(
            BuildersContext source,
            ImportContext importContext)
            : this(source)
        {
            ImportContext = importContext;
        }
        public BuildersContext(
            BuildersContext source,
            ReferenceGateway referenceGateway,
            ImportContext importContext)
            : this(source, importContext)
        {
            ReferenceGateway = referenceGateway;
        }
        public BuildersContext(
            BuildersContext source,
            ReferenceGateway referenceGateway,
            ParameterGroup parameterGroup,
            ImportContext importContext)
            : this(source, referenceGateway, importContext)
        {
            ParameterGroup = parameterGroup;
        }
        public BuildersContext(
            BuildersContext source,
            ParameterGroupsGateway parameterGroupsGateway,
            ImportContext importContext)
            : this(source, importContext)
        {
            ParameterGroupsGateway = parameterGroupsGateway;
        }
        public BuildersContext(
            BuildersContext source,
            ParameterGroupsGateway parameterGroupsGateway,
            ParameterGroupCollection parameterGroups,
            ImportContext importContext)
            : this(source, parameterGroupsGateway, importContext)
        {
            ParameterGroups = parameterGroups;
        }
        public BuildersContext(
            BuildersContext source,
            ParameterGroupCollection parameterGroups,
            ImportContext importContext)
            : this(source, importContext)
        {
            ParameterGroups = parameterGroups;
        }
        public BuildersContext(
            BuildersContext source,
            ParameterGroupCollection parameterGroups,
            ParameterGroup parameterGroup,
            ImportContext importContext)
            : this(source, parameterGroups, importContext)
        {
            ParameterGroup = parameterGroup;
        }
        public BuildersContext(
            BuildersContext source,
            ParameterGroup parameterGroup,
            ImportContext importContext)
            : this(source, importContext)
        {
            ParameterGroup = parameterGroup;
        }

        public BuildersContext(
            BuildersContext source,
            ParameterGroupsGateway parameterGroupsGateway,
            ParameterGroupCollection parameterGroups,
            ParameterGroup parameterGroup,
            ImportContext importContext)
            : this(source, parameterGroupsGateway, importContext)
        {
            ParameterGroups = parameterGroups;
            ParameterGroup = parameterGroup;
        }
        /// <summary>
        /// Database and DataCache are required here, while every other property is optional. A
        /// context built this way has no parent, so it is the top of any chain that later uses it
        /// as a source.
        /// </summary>
        public BuildersContext(
            DatabaseGateway database,
            ReferenceDataCache dataCache,
            ImportContext importContext,
            QueryContext queryContext = null)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));
            DataCache = dataCache ?? throw new ArgumentNullException(nameof(dataCache));
            ImportContext = importContext;
        }
        /// <summary>
        /// The optional values are assigned after the required checks in the chained constructor,
        /// so a null argument leaves that property unset.
        /// </summary>
        public BuildersContext(
            DatabaseGateway database,
            ReferenceDataCache dataCache,
            ReferenceGateway referenceGateway = null,
            ParameterGroupsGateway parameterGroupsGateway = null,
            ParameterGroupCollection parameterGroups = null,
            ParameterGroup parameterGroup = null,
            ImportContext importContext = null,
            QueryContext queryContext = null)
            : this(database, dataCache, importContext, queryContext)
        {
            ReferenceGateway = referenceGateway;
            ParameterGroupsGateway = parameterGroupsGateway;
            ParameterGroups = parameterGroups;
            ParameterGroup = parameterGroup;
        }

        public override bool CanGetParentValue => Parent != null;

        public BuildersContext Parent
        {
            get => _parent;
            set
            {
                // Example: B.Parent is A and A has no parent; setting A.Parent = B finds A in B's
                // chain and throws.
                if (ContainsRecursive(value))
                    throw new InvalidOperationException("Recursive parent context link");

                _parent = value;
            }
        }

        /// <summary>
        /// A context that has a parent never counts as empty, even when that parent holds nothing.
        /// </summary>
        public override bool IsEmpty => base.IsEmpty && Parent == null;

        public override object this[string key]
        {
            get
            {
                // The == true comparison treats a null Items as "not found" and moves on to the
                // parent.
                if (Items?.ContainsKey(key) == true)
                    return Items[key];

                if (Parent != null)
                    return Parent[key];

                // Thrown only after every level of the chain lacks the key.
                throw new KeyNotFoundException();
            }
            set
            {
                // Reads allow Items to be null, so the write prepares the local store first. It
                // never touches the parent, so the parent's value under the same key stays as it
                // was.
                CreateItemsIfNeeds(4);

                Items[key] = value;
            }
        }

        public override bool ContainsKey(string key)
        {
            bool result = Items?.ContainsKey(key) == true;

            if (!result && Parent != null)
                result = Parent.ContainsKey(key);

            return result;
        }

        /// <summary>
        /// Returns true if any level of the chain holds the value, starting with the local items.
        /// </summary>
        public override bool ContainsValue(object value) 
        {
            bool result = Items?.ContainsValue(value) ?? false;

            if (!result && Parent != null)
                result = Parent.ContainsValue(value);

            return result;
        }

        public override bool TryGetValue(string key, out object value) 
        {
            // Needed because a null Items skips the inner call and would leave the out value
            // unassigned.
            value = null;

            bool result = Items?.TryGetValue(key, out value) == true;

            if (!result && Parent != null)
                result = Parent.TryGetValue(key, out value);

            return result;
        }

        /// <summary>
        /// These properties change only in the constructors, Clear and Assign. Database and
        /// DataCache are checked for null only in the direct constructors; the copy constructors
        /// take them from the source as they are.
        /// </summary>
        public DatabaseGateway Database { get; private set; }
        public ReferenceDataCache DataCache { get; private set; }
        public ReferenceGateway ReferenceGateway { get; private set; }
        public ParameterGroupsGateway ParameterGroupsGateway { get; private set; }
        public ParameterGroupCollection ParameterGroups { get; private set; }
        public ParameterGroup ParameterGroup { get; private set; }
        public ImportContext ImportContext { get; private set; }

        #region [ ICloneable ]

        /// <summary>
        /// Passes this to a one-argument constructor of the runtime type. For this class that is
        /// the copy constructor, so the clone becomes a child of this context rather than an
        /// independent copy, and a subclass needs a matching constructor.
        /// </summary>
        public virtual object Clone() => 
            Activator.CreateInstance(GetType(), this);
 
        /// <summary>
        /// Database, DataCache and Parent are left as they are; only the optional gateways and the
        /// base contents are reset.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            ReferenceGateway = null;
            ParameterGroupsGateway = null;
            ParameterGroups = null;
            ParameterGroup = null;
            ImportContext = null;
        }

        /// <summary>
        /// Clear runs before copying, so the base contents of this context are dropped. A source
        /// that is not a BuildersContext only clears. Parent and local items are never copied from
        /// the source.
        /// </summary>
        public virtual void Assign(object source)
        {
            if (this == source)
                return;

            Clear();

            if (source is BuildersContext context)
            {
                Database = context.Database;
                DataCache = context.DataCache;
                ReferenceGateway = context.ReferenceGateway;
                ParameterGroupsGateway = context.ParameterGroupsGateway;
                ParameterGroups = context.ParameterGroups;
                ParameterGroup = context.ParameterGroup;
                ImportContext = context.ImportContext;
            }
        }

        #endregion

        #region [ Public Methods ]

        /// <summary>
        /// Follows Parent links up to the context that has none, and returns this context when it
        /// has no parent. The Parent setter forbids cycles, so the loop always ends.
        /// </summary>
        public virtual BuildersContext GetTopContext()
        {
            BuildersContext context = this;
            BuildersContext parentContext;
            while (context != null)
            {
                if (context == null)
                    break;

                parentContext = context.Parent;
                if (parentContext != null)
                    context = parentContext;
                else
                    return context;
            }
            return context;
        }

        #endregion

        #region [ Private Methods ]

        /// <summary>
        /// Returns true when value is this context or this context sits anywhere above value.
        /// Linking to such a value would make the chain loop back on itself.
        /// </summary>
        private bool ContainsRecursive(BuildersContext value)
        {
            if (value == null)
                return false;


            if (this == value)
                return true;

            for (BuildersContext next = value.Parent; next != null; next = next.Parent)
                if (this == next)
                    return true;
            return false;
        }

        #endregion

        /// <summary>
        /// Returns the value stored under the key here or in a parent context; when there is none,
        /// creates it with the factory and stores it in this context.
        /// </summary>
        public object GetOrAdd(string key, Func<object> factory)
        {
            // A key found with a null value still counts as present, so the factory is not called
            // again. A value found in a parent is returned and is not copied down into this
            // context.
            if (TryGetValue(key, out object value))
                return value;

            value = factory();
            this[key] = value;
            return value;
        }
    }
}
