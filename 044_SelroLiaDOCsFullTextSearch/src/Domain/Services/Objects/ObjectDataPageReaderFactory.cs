/*
 * Creates ObjectDataPageReader instances over the factory's gateway for a given parameter group
 * and page size. The first overload reads only parameters with full-text search enabled. The
 * second reads those whose key Guid matches any requested ParameterId, keeping the group's order,
 * so duplicate or unknown ids add no columns.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
	/// <summary>Создает экземпляры класса <see cref="ObjectDataPageReader"/>.</summary>
	public class ObjectDataPageReaderFactory : IObjectDataPageReaderFactory
	{
		private readonly DatabaseGateway _database;

		public ObjectDataPageReaderFactory(DatabaseGateway database)
		{
			_database = database;
		}

		public IEnumerator<ICollection<ObjectData>> CreatePageReader(ParameterGroup parameterGroup, int pageSize)
		{
			return new ObjectDataPageReader(_database, pageSize, parameterGroup, parameterGroup.Parameters.Where(t => t.IsFullTextSearchEnabled).ToArray());
		}

		public IEnumerator<ICollection<ObjectData>> CreatePageReader(ParameterGroup parameterGroup, ICollection<ParameterId> parameters, int pageSize)
		{
			ParameterInfo[] parameterInfoCollection = parameterGroup.Parameters.Where(t => parameters.Any(p => p.Value == t.Key.Guid)).ToArray();

			return new ObjectDataPageReader(_database, pageSize, ((PrimaryKey)parameterGroup.Key).Id, parameterGroup.TableName, parameterInfoCollection);
		}
	}
}
