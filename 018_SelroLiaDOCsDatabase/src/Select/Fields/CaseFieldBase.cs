/*
 * Renders a SQL CASE expression into a StringBuilder, producing the same text for the Oracle,
 * PostgreSQL and SQL outputs. GetText first checks the builder and Database. It then appends "CASE
 * ", an optional operand, the WHEN clauses that each subclass must write, an optional ELSE branch,
 * "END" and the alias. Subclasses supply the WHEN part and may override the operand hook.
 */
namespace SelroLia.DOCs.Database.Select.Fields
{
    using System;
    using System.Text;

    public abstract class CaseFieldBase : QueryField
    {
        protected CaseFieldBase(QueryBuilder query, string name)
            : base(query, name)
        {
        }

        public virtual FieldElseCondition ElseCondition { get; set; }

        /// <summary>
        /// Looks only at ElseCondition, so any WHEN conditions a subclass holds do not affect this
        /// value.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return ElseCondition == null; }
        }

        protected internal virtual void GetText(StringBuilder builder)
        {
            // Runs before anything is appended, so a failed check leaves the caller's builder
            // unchanged.
            ThrowIfIncorrectProperties(builder);

            builder.Append("CASE ");
            BuildSimpleExpression(builder);
            BuildWhenConditions(builder);
            BuildElseCondition(builder);
            builder.Append("END");
            BuildAlias(builder);
        }

        protected internal virtual void ThrowIfIncorrectProperties(StringBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (Database == null)
            {
                throw new InvalidOperationException("Database");
            }
        }

        /// <summary>
        /// Empty by default, which gives a searched CASE; an override writes the operand of a
        /// simple CASE.
        /// </summary>
        protected virtual void BuildSimpleExpression(StringBuilder builder)
        {
        }

        protected abstract void BuildWhenConditions(StringBuilder builder);

        protected virtual void BuildElseCondition(StringBuilder builder)
        {
            if (ElseCondition != null)
            {
                ElseCondition.GetText(Database, builder);
                // The trailing space keeps the ELSE text apart from the "END" appended next.
                builder.Append(" ");
            }
        }

        public override void GetOracleText(StringBuilder builder)
        {
            GetText(builder);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            GetText(builder);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            GetText(builder);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // A fresh builder is used, so this still throws InvalidOperationException when
            // Database is null.
            GetText(builder);

            return builder.ToString();
        }
    }
}
