/*
 * Holds a string-keyed map owned by a Query, whose lookups fall back to the parent query's context
 * when one exists. It also gathers initialization SQL text, appending a separator after each
 * piece. Keys added as initialization items are tracked, so SoftClear can remove them and the text
 * while keeping other entries. PushInitTextToTopContext moves the gathered text up to the context
 * of the topmost ancestor query.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Database
{
    public class QueryContext : Context<string, object>
    {
        public string Separator { get; set; } = DefaultSeparator;

        public StringBuilder InitializeText { get; } = new StringBuilder();

        public QueryContext()
        { }

        public QueryContext(QueryContext parent)
        {
        }

        /// <summary>
        /// Assigning Owner.Context here means constructing with an owner is enough to attach this
        /// context, replacing any earlier one.
        /// </summary>
        public QueryContext(Query owner)
        {
            Owner = owner;

            if (Owner != null) 
                Owner.Context = this;
        }

        /// <summary>
        /// The inequality check stops fallback when the parent shares this same context object,
        /// which would otherwise make ContainsKey and TryGetValue call themselves forever.
        /// </summary>
        public override bool CanGetParentValue => Owner?.ParentQuery?.Context != null && Owner?.ParentQuery?.Context!=this;

        /// <summary>
        /// A context with an owner counts as non-empty even when it has no entries.
        /// </summary>
        public override bool IsEmpty => base.IsEmpty && Owner == null;

        public virtual bool IsInBatch => false;

        protected virtual HashSet<string> InitializationItemsKeys { get; set; }

        public Query Owner { get; set; }
        public Query TopOwner => Owner?.TopParent;

        public override void Clear()
        {
            InitializationItemsKeys = null;
            InitializeText.Clear();
            base.Clear();
        }

        /// <summary>
        /// Unlike Clear, ordinary entries and the tracked key set survive; only the initialization
        /// text and the tracked keys' entries are removed.
        /// </summary>
        public void SoftClear()
        {
            InitializeText.Clear();
            if (InitializationItemsKeys != null)
            {
                foreach (var key in InitializationItemsKeys)
                {
                    if (ContainsKey(key))
                        Remove(key);
                }
            }
        }

        public override object GetParentValue(string key)
        {
            if (Owner?.ParentQuery?.Context == null)
            {
                throw new InvalidOperationException("Owner or Owner.ParentQuery.Context is null");
            }
            return Owner.ParentQuery.Context[key];
        }

        public override bool ContainsKey(string key)
        {
            return base.ContainsKey(key) || (CanGetParentValue && Owner.ParentQuery.Context.ContainsKey(key));
        }

        public override bool ContainsValue(object value)
        {
            return base.ContainsValue(value) || (CanGetParentValue && Owner.ParentQuery.Context.ContainsValue(value));
        }

        /// <summary>
        /// A local value wins over a parent value; value is reset to null before the parent lookup,
        /// so a failed lookup returns null.
        /// </summary>
        public override bool TryGetValue(string key, out object value)
        {
            if (base.TryGetValue(key, out value))
            {
                return true;
            }

            value = null;

            return CanGetParentValue && Owner.ParentQuery.Context.TryGetValue(key, out value);
        }

        /// <summary>
        /// With the default separator, adding "A" then "B" yields "A;", two newlines, "B;", two
        /// newlines.
        /// </summary>
        public virtual void AddInitializeText(string initText)
        {
            if (string.IsNullOrEmpty(initText)) return;
            InitializeText.Append(initText);
            if (!string.IsNullOrEmpty(Separator)) InitializeText.Append(Separator);
        }

        public virtual void AddInitializationItem(string key, object value)
        {
            if (string.IsNullOrEmpty(key)) return;
            InitializationItemsKeys = InitializationItemsKeys ?? new HashSet<string>(4);
            InitializationItemsKeys.Add(key);
            this[key] = value;
        }

        public virtual void RemoveInitializationItemKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return;
            InitializationItemsKeys?.Remove(key);
        }

        public virtual void PushInitTextToTopContext()
        {
            var topOwnerContext = TopOwner?.Context;
            // When this context is already the top one, the text stays where it is.
            if (topOwnerContext == null || topOwnerContext == this) return;

            if (InitializeText.Length > 0)
            {
                topOwnerContext.AddInitializeText(InitializeText.ToString());
                InitializeText.Clear();
            }
        }

        public static readonly string DefaultSeparator = ";" + Environment.NewLine + Environment.NewLine;
    }
}
