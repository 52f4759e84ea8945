/*
 * Pushes all objects of a parameter group to a bulk document service in pages. A factory-built
 * page reader yields collections sized by the configured page size, and each page is sent under an
 * id made from the group's GUID. Indexing reads whole objects and calls Index, while updating asks
 * the reader only for the listed parameters and calls Update.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
	public class ObjectBulkIndexer : IObjectBulkIndexer
	{
		private readonly IObjectDocumentBulkService       _objectBulkService;
		private readonly IObjectDataPageReaderFactory _readerFactory;
		private readonly int                          _pageSize;

		public ObjectBulkIndexer( IObjectDocumentBulkService objectBulkService, IObjectDataPageReaderFactory readerFactory, int pageSize )
		{
			_objectBulkService = objectBulkService;
			_readerFactory   = readerFactory;
			_pageSize        = pageSize;
		}

		public void IndexObjects( ParameterGroup parameterGroup )
		{
			// Disposing the enumerator at the end of the using block releases whatever the page
			// reader holds, even if the bulk service throws partway through.
			using ( IEnumerator<ICollection<ObjectData>> iterator = _readerFactory.CreatePageReader( parameterGroup, _pageSize ) )
			{
				while ( iterator.MoveNext() )
				{
					_objectBulkService.Index( iterator.Current, new ParameterGroupId( parameterGroup.Key.Guid ) );
				}
			}
		}

		public void UpdateObjects( ParameterGroup parameterGroup, ICollection<ParameterId> updatingParameters )
		{
			using ( IEnumerator<ICollection<ObjectData>> iterator = _readerFactory.CreatePageReader( parameterGroup, updatingParameters, _pageSize ) )
			{
				while ( iterator.MoveNext() )
				{
					_objectBulkService.Update( iterator.Current, new ParameterGroupId( parameterGroup.Key.Guid ) );
				}
			}
		}
	}
}
