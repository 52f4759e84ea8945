/*
 * Joins two queries with UNION or UNION ALL, rendering both into one builder and one SqlContext so
 * their parameters share a single command.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Databases.Compilers;

namespace SelroLia.DOCs.SqlMapper.Queries {
	public sealed class UnionQuery : ResultQuery, ISupportUnionQuery {
		/// <summary>
		/// The database comes from the left query; a null left query reaches the base as null and
		/// then throws ArgumentNullException.
		/// </summary>
		internal UnionQuery(Query leftQuery, Query rightQuery) : base(leftQuery?.Database) {
			LeftQuery = leftQuery ?? throw new ArgumentNullException(nameof(leftQuery));
			RightQuery = rightQuery ?? throw new ArgumentNullException(nameof(rightQuery));
		}

		public Query LeftQuery { get; }
		public Query RightQuery { get; }
		public bool All { get; set; }

		public sealed override string Description => All ? "UNION ALL" : "UNION";

		internal override void BuildSql(StringBuilder builder, SqlContext context) {
			LeftQuery.BuildSql(builder, context);
			builder.Append(All ? "\r\n  UNION ALL\r\n" : "\r\n  UNION\r\n");
			RightQuery.BuildSql(builder, context);
		}
	}
}
