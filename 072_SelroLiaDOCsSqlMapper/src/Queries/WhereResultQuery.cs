using System.Runtime.CompilerServices;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries {
	/// <summary>
	/// The query for READ with WHERE block.
	/// </summary>
	public abstract class WhereResultQuery : ResultQuery {
		protected TermBlock _where;

		protected WhereResultQuery(Database database) : base(database) {
		}

		/// <summary>
		/// Empty where block.
		/// </summary>
		public TermBlock Where => _where ?? (_where = new TermBlock(this));

		/// <summary>
		/// True only when the block exists and holds a term. A null block compares as false, so
		/// this check never creates one.
		/// </summary>
		protected bool ExistTermsInWhereBlock => _where?.Count > 0;

		/// <param name="builder">StringBuilder.</param>
		/// <param name="context">Context of command.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void BuildWhereBlock(StringBuilder builder, SqlContext context) {
			// Nothing is written when the block was never created or has no terms, so no bare
			// WHERE is emitted.
			if (_where?.Count > 0) {
				_where.BuildSql(builder, context, "\r\nWHERE", null);
			}
		}

		/// <param name="builder">StringBuilder.</param>
		/// <param name="context">Context of command.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void BuildWhereBlock(StringBuilder builder, SqlContext context, TermBlock additionalBlockTerm) {
			// The additional block alone is enough to emit WHERE. Where is used rather than _where
			// because the block may not exist yet and is then created empty.
			if (_where?.Count > 0 || additionalBlockTerm != null) {
				Where.BuildSql(builder, context, "\r\nWHERE", additionalBlockTerm);
			}
		}
	}
}
