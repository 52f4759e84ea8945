using System;
using System.Linq;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
	/// <summary>
	/// Holds the temp table setup for the non-recursive filters. It needs the main query's top
	/// parent to be a NonRecursiveCompositeQueryBuilder and throws otherwise.
	/// </summary>
	internal abstract class NonRecursiveFilter
	{
		public NonRecursiveFilter( RecursiveFilterResult filterResult, SearchFieldParameterContext context )
		{
			this.FilterResult = filterResult;
			this.Context = context;
			this.MainQuery = context.Args.MainQuery;
		}

		public RecursiveFilterResult FilterResult { get; }
		public SelectQueryBuilder MainQuery { get; }
		public SearchFieldParameterContext Context { get; }

		public abstract void PrepareFilterProperties();

		protected void PrepareCommonFilterProperties()
		{
			// Получение базовой информации (вся информация в компактном виде содержится в NonRecursiveCompositeQueryBuilder)
			NonRecursiveCompositeQueryBuilder topQuery = MainQuery.TopParent as NonRecursiveCompositeQueryBuilder
				?? throw new InvalidOperationException( "TopParent is not NonRecursiveCompositeQueryBuilder" );

			// Создаем имена временных блоков
			TemporaryQueryBlockNames temporaryQueryBlockNames = topQuery.Names.CreateQueryBlockNames();

			// Создаем блок ответов "ResultThis внутренний для фильтра"
			SelectQueryBuilder appropriateObjectsQuery = SelectQueryBuilder.Create( MainQuery.Field( temporaryQueryBlockNames.AppropriateObjectsTable ), MainQuery.Database )
				.WithContext()
				.IntoTable( temporaryQueryBlockNames.AppropriateObjectsTempTable );

			// Вставляем перед всеми блоками запроса - т.к. потом нам ещё нужно будет обработать получившуюся табличку
			// Определяем какой запрос будет предыдущим
			if ( topQuery.DigitalStructureQuery is not null && !Context.Owner.IsUsingPrePostQueriesEngine() )
			{
				// When there is a digital structure block, the temp table is filled after it,
				// because the filter query can depend on that structure. Under the pre/post engine
				// this ordering is skipped.
				topQuery.InsertBlockQueryAfter( topQuery.DigitalStructureQuery, appropriateObjectsQuery, true );
			}
			else
			{
				topQuery.InsertBlockQueryBefore( topQuery.MainQuery, appropriateObjectsQuery );
			}

			// Сохраняем результаты
			FilterResult.AppropriateObjectsQuery = appropriateObjectsQuery;
			// Names must be set before PrepareCoreQueries, which reads AppropriateObjectsTempTable
			// to schedule the drop.
			FilterResult.Names = temporaryQueryBlockNames;

			// Сохраняем ссылку на топовый запрос
			FilterResult.PrepareNonRecursiveSearchQuery( topQuery );
		}

		public virtual void PrepareCoreQueries()
		{
			// Получение базовой информации
			if ( MainQuery.TopParent is not NonRecursiveCompositeQueryBuilder topQuery )
			{
				throw new InvalidOperationException( "topQuery" );
			}

			// Удаляем временную табличку при закрытии блока запросов
			topQuery.AddCloseBlockQuery( new DropTableQueryBuilder( FilterResult.Names.AppropriateObjectsTempTable, topQuery.Database, isTempTable: true ) );
		}

		/// <summary>
		/// Adds a recursive CTE for each joined group that supports configuration settings, at most
		/// one per group id, and skips any CTE whose name already exists. With prepend set, the CTE
		/// is placed ahead of the existing ones.
		/// </summary>
		public static void AddDigitalStructureQueries( SelectQueryBuilder appropriateObjectsQueryOwner, BaseReferenceDataReader reader, SelectQueryBuilderJoinsMap appropriateObjectsQueryMap, Int32 mainGroupId, Int32? hierarchyGroupId, Boolean prepend = false )
		{
			// Каждая цифровая структура может быть только одна у группы.
			// Но могут быть присоединения группы . Присоединение одной группы может встречаться несколько раз. Поэтому не может быть двух цифровых структур у одной группы.
			// И при этом каждая цифровая структура, является рекурсивной. Запрос может содержать несколько групп, поэтому может быть несколько цифровых структур. 
			// Все начальные группы уже есть в запросе. Поэтому нам нужно добавить только присоединения иерархий т.е. ChildObjects для каждой группы, цифровая структура которой присоединена к поиску (иначе цифровая структура не используется поэтому и добавлять её не нужно).
			// Нам нужно найти все группы основного и висячих поисков и добавить каждую определенная структура каждой группы запрос в основной запрос.

			// Перебираем присоединения групп, сгруппированные по идентификатору группы
			foreach ( IGrouping<int,MappingParameterGroupJoin> anchorParameterMappingGroupJoins in appropriateObjectsQueryMap
				.OfType<MappingParameterGroupJoin>()
				.Where( x => x.JoinedGroup is { SupportsConfigurationSettings: true } // Если у присоединённой группы есть поддержка настроек конфигурации
						&& x.JoinedGroup.Key.Id != mainGroupId // Кроме начальной группы
						&& x.JoinedGroup.Key.Id != hierarchyGroupId ) // И иерархической группы
				.GroupBy( x => x.JoinedGroup.Key.Id ) )
			{
				int groupId = anchorParameterMappingGroupJoins.Key;
				CTEQueryBuilder? digitalStructureOfGroup = reader.GetDigitalStructureCteQuery( groupId );
				// Если у группы нет цифровой структуры, то пропускаем эту группу.
				if ( digitalStructureOfGroup is null )
				{
					// This skips only this group; later groups in the sequence are still processed.
					continue;
				}

				// Так-как мы пропускаем группу в случае, когда у группы нет цифровой структуры - мы гарантированно попадем в блок. Проверку - что ссылки присоединяются к группе для которой должна быть проверка - проводит метод GetDigitalStructureCteQuery. Проверка на то определена ли цикличная иерархия группы - выполняется в методе  reader.GetDigitalStructureName
				string digitalStructureName = reader.GetDigitalStructureName( groupId )!;

				// Если у главного запроса нет цифровой структуры с таким же именем
				// Добавляем каждую цифровую структуру 
				if ( appropriateObjectsQueryOwner.FindRecursiveQuery( digitalStructureName ) is null )
				{
					(prepend
						? appropriateObjectsQueryOwner.PrependRecursiveQuery( digitalStructureName )
						: appropriateObjectsQueryOwner.CreateRecursiveQuery( digitalStructureName )
						)
						.AddFields( digitalStructureOfGroup.Fields.Select( x => x.Name ).ToArray() )
						.RecursiveUnion.AddSelectQuery( digitalStructureOfGroup.RecursiveUnion );
				}
			}
		}
	}
}
