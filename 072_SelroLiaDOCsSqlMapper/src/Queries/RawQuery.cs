/*
 * Wraps caller-written SQL text and an optional context, run as a command whose int result comes
 * from Database.Run or RunAsync.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries {
	/// <summary>
	/// Raw query. It isn't result query.
	/// </summary>
	public class RawQuery : Query, ICommandQuery {
		private readonly string _sql;
		private readonly SqlContext _context;

		internal RawQuery(Database database, string sql, SqlContext context = null) : base(database, null) {
			_sql = sql;
			_context = context;
		}

		public override string Description => "Raw";

		internal sealed override void BuildSql(StringBuilder builder, SqlContext context) {
			// Appended verbatim, so when embedded in a larger query the text is neither escaped
			// nor parameterized here.
			builder.Append(_sql);
		}

		public int Run(int timeout = 0) {
			// Runs the stored text and context directly, without going through BuildSql; a timeout
			// of 0 is passed through as given.
			return Database.Run(_sql, _context, timeout, Description);
		}

		public Task<int> RunAsync(int timeout = 0, CancellationToken token = default(CancellationToken)) {
			return Database.RunAsync(_sql, _context, timeout, Description, token);
		}

		public Task<int> RunAsync(CancellationToken token = default(CancellationToken)) => RunAsync(0, token);
	}
}
