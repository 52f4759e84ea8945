/*
 * Base for one level of a revision naming rule, such as a letter or number part. Each subclass
 * supplies the regex for one level value, how to step to the next value, and how to order two
 * values. This class enforces that FirstValue fully matches that regex. It also seeds FirstValue
 * from the subclass default when the object is added. The level's position comes from the owning
 * naming rule's sorted level list, which RevisionName and RevisionNameComparer walk.
 */
using System.Text.RegularExpressions;
using System;

using SelroLia.DOCs.Model.Parameters;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Revisions
{
	public abstract class RevisionLevelObject : SpecialReferenceObject<RevisionLevelsReference>, IComparer<string>
	{
        /// <summary>
        /// Set by subclass constructors, for example "1" for numeric levels, and written into
        /// FirstValue only when the object is newly added.
        /// </summary>
        protected string _defaultFirstValue;

        public abstract string GetNextValue(string previousValue);

		public abstract string RegexTemplate { get; }

		public abstract int Compare(string x, string y);

        /// <summary>
        /// Position of this level in the master naming rule's sorted list. This assumes the master
        /// object is a RevisionNamingRuleObject, otherwise the cast throws.
        /// </summary>
        internal int NumberInRule
		{
			get { return ((RevisionNamingRuleObject)MasterObject).SortedRevisionLevels.IndexOf(this); }
		}

		protected override void OnBeginChanges(bool isAdded)
		{
            // Only new objects get the default; loaded objects keep their stored first value.
            if (isAdded)
            {
                this.FirstValue.Value = _defaultFirstValue;
            }

            base.OnBeginChanges(isAdded);
		}

        public override bool CanChangeParameter(Parameter p, object newValue)
        {
            // Parameters are matched by their info Guid, so the check applies only to the
            // first-value field.
            if (p.ParameterInfo.Guid == FirstValue.ParameterInfo.Guid)
            {
                string strValue = newValue == null ? null : newValue.ToString();
                // Anchoring makes the whole value match, so with the numeric template "\d+" the
                // value "12" passes but "12a" and "" are rejected.
                string regexString = @"^" + RegexTemplate + @"$";
                if (string.IsNullOrEmpty(strValue) || !Regex.IsMatch(strValue, regexString))
                    return false;
            }

            return base.CanChangeParameter(p, newValue);
        }

        internal RevisionLevelObject(RevisionLevelsReference reference) : base(reference)
        {
        }

        public RevisionLevelsType Class => (RevisionLevelsType)base.Class;

        public StringParameter Name
        {
            get { return (StringParameter)this[FieldKeys.Name]; }
        }

        public StringParameter FirstValue
        {
            get { return (StringParameter)this[FieldKeys.FirstValue]; }
        }

        public StringParameter Format
        {
            get { return (StringParameter)this[FieldKeys.Format]; }
        }

        public IconParameter Icon
        {
            get { return (IconParameter)this[FieldKeys.Icon]; }
        }

        /// <summary>
        /// Guid keys used with the indexer to fetch each parameter of a level object.
        /// </summary>
        public class FieldKeys
        {
            public static readonly System.Guid Name = new System.Guid("f320e831-c596-41e6-864a-73f6e5109072");
            public static readonly System.Guid FirstValue = new System.Guid("0d254969-4d94-4a48-b526-dbe848d33bfa");
            public static readonly System.Guid Format = new System.Guid("b1b24d4e-caa5-4e56-aea3-a369a1597caa");
            public static readonly System.Guid Icon = new System.Guid("342f402f-557f-47dd-a78a-2580ba1fe09f");
            public static readonly System.Guid EmptyValue = new System.Guid("fac258dd-ba95-4963-86bc-70972f2ee20a");
            public static readonly System.Guid MinLength = new System.Guid("8ec7a220-67c4-4306-a53f-3f66757762cf");
        }
    }
}
