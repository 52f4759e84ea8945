using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Utilities;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Authentication;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Certificate;
using SelroLia.DOCs.Model.References.Localizations;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Utilities;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// Описывает группу параметров объектов справочников.
	/// </summary>
	public class ParameterGroupCollection : GuidDomainObjectCollection<ParameterGroup>
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupCollection"/> с указанным подключением
		/// и содержащий указанную коллекцию.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <param name="collection">Коллекция объектов типа <see cref="ParameterGroup"/>.</param>
		public ParameterGroupCollection( ServerConnection connection, IEnumerable<ParameterGroup> collection ) : base( connection, collection )
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterGroupCollection"/> с указанным подключением
		/// и содержащий коллекцию, представленную словарем для хранения.
		/// </summary>
		/// <param name="connection">Подключение к серверу.</param>
		/// <param name="collection">Словарь, которым представлена коллекция объектов типа <see cref="ParameterGroup"/>.</param>
		public ParameterGroupCollection( ServerConnection connection, IDictionary<int, ParameterGroup> collection ) : base( connection, collection )
		{
		}

		/// <summary>
		/// Возвращает группу параметров, которая ссылается на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </summary>
		/// <param name="referenceGuid">Глобальный идентификатор группы параметров, на которую ссылается искомая группа параметров.</param>
		/// <returns>Искомый объект группы параметров или <see langword="null"/>, если группа параметров не найдена.</returns>
		/// <remarks>
		/// Искомая группа параметров - группа, которая является ссылочной и ссылается на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </remarks>
		public ParameterGroup FindLinkTo( Guid referenceGuid )
		{
			// Groups that are not references have no slave group and are skipped rather than
			// compared.
			return this.FirstOrDefault( g => g.SlaveGroup != null && g.SlaveGroup.Guid == referenceGuid );
		}

		/// <summary>
		/// Асинхронно возвращает группу параметров, которая ссылается на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </summary>
		/// <param name="referenceGuid">Глобальный идентификатор группы параметров, на которую ссылается искомая группа параметров.</param>
		/// <returns>Асинхронный объект, предоставляющий доступ к результату операции (а именно, к объекту группы параметров или <see langword="null"/>, если группа параметров не найдена).</returns>
		/// <remarks>
		/// Искомая группа параметров - группа, которая является ссылочной и ссылается на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </remarks>
		public ValueTask<ParameterGroup> FindLinkToAsync( Guid referenceGuid, CancellationToken token = default )
		{
			// Each group's slave group is loaded asynchronously in sequence order, and
			// FirstOrDefaultAsync stops at the first match, so groups after it are not loaded.
			return this
				.WhereAsync(
					async ( g, t ) =>
					{
						ParameterGroup slaveGroup = await g.GetSlaveGroupAsync( t ).ConfigureAwait( false );
						return slaveGroup != null && slaveGroup.Guid == referenceGuid;
					},
					token )
				.FirstOrDefaultAsync( token );
		}

		/// <summary>
		/// Возвращает группы параметров, которые ссылаются на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </summary>
		/// <param name="referenceGuid">Глобальный идентификатор группы параметров, на которую ссылаются искомые группы параметров.</param>
		/// <returns>Массив искомых объектов группы параметров.</returns>
		/// <remarks>
		/// Искомые группы параметров - группы, которые являются ссылочными и ссылаются на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </remarks>
		public ParameterGroup[] FindLinksTo( Guid referenceGuid )
		{
			return this.Where( g => g.SlaveGroup != null && g.SlaveGroup.Guid == referenceGuid ).ToArray();
		}

		/// <summary>
		/// Асинхронно возвращает группы параметров, которые ссылаются на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </summary>
		/// <param name="referenceGuid">Глобальный идентификатор группы параметров, на которую ссылаются искомые группы параметров.</param>
		/// <returns>Асинхронный объект, предоставляющий доступ к результату операции, а именно, к массиву объектов групп справочников.</returns>
		/// <remarks>
		/// Искомые группы параметров - группы, которые являются ссылочными и ссылаются на группу параметров, идентифицируемую указанным глобальным идентификатором.
		/// </remarks>
		public ValueTask<ParameterGroup[]> FindLinksToAsync( Guid referenceGuid, CancellationToken token = default )
		{
			// Unlike FindLinkToAsync, every group is checked, so every slave group is loaded once.
			return this
				.WhereAsync(
					async ( g, t ) =>
					{
						ParameterGroup slaveGroup = await g.GetSlaveGroupAsync( t ).ConfigureAwait( false );
						return slaveGroup != null && slaveGroup.Guid == referenceGuid;
					},
					token )
				.ToArrayAsync( token );
		}

		/// <summary>
		/// Возвращает группу параметров, идентифицируемую указанным глобальным идентификатором, именем или первичным ключом.
		/// </summary>
		/// <param name="group">Глобальный идентификатор, имя или первичный ключ группы параметров.</param>
		/// <returns>Искомый объект группы параметров или <see langword="null"/>, если группа параметров не найдена.</returns>
		public new ParameterGroup Find( string group )
		{
			Guid guid;
			// A string that parses as a Guid is searched only by Guid and never falls through to
			// the name, so a group whose name looks like a Guid cannot be found by name here.
			if ( Guid.TryParse( group, out guid ) )
				return Find( guid );

			int id;
			bool deleted;
			// A deleted XML id yields null without searching, so a group marked deleted is never
			// returned even if its key is still in the collection.
			if ( ParameterGroup.TryParseXmlId( group, out id, out deleted ) )
				return deleted ? null : Find( id );

			// Case-insensitive name match by the current culture; the first group with that name
			// wins when names repeat.
			return this.FirstOrDefault( g => string.Compare( g.Name, group, true ) == 0 );
		}

		internal static async ValueTask<ParameterGroupCollection> CreateAsync( ServerConnection connection, IAsyncEnumerable<ParameterGroup> asyncEnumerable, CancellationToken token = default )
		{
			// The helper collects the streamed groups so the collection is built once after the
			// whole sequence is read; cancellation stops the enumeration before any collection
			// exists.
			DomainObjectCollection<ParameterGroup>.CreationHelper helper = new DomainObjectCollection<ParameterGroup>.CreationHelper( 0 );
			await foreach ( ParameterGroup group in asyncEnumerable.WithCancellation( token ).ConfigureAwait( false ) )
				helper.Add( group );
			return new ParameterGroupCollection( connection, helper );
		}
	}

	/// <summary>
	/// Определяет локализованные наименования для каждого элемента перечисления режимов отображения группы параметров.
	/// </summary>
	public static class ParameterGroupVisibilityExtensions
	{
		/// <summary>
		/// Возвращает локализованное текстовое представление указанного режима отображения группы параметров.
		/// </summary>
		/// <param name="visibility">Режим отображения группы параметров.</param>
		/// <returns>
		/// Локализованное текстовое представление указанного режима отображения группы параметров.
		/// </returns>
		[SelroLia.DOCs.Common.Utilities.Localizable]
		public static string GetName( this ParameterGroupVisibility visibility )
		{
			switch ( visibility )
			{
				case ParameterGroupVisibility.Invisible:
					return Strings.Texts.ParameterGroupVisibilityInvisible;

				case ParameterGroupVisibility.Visible:
					return Strings.Texts.ParameterGroupVisibilityVisible;

				case ParameterGroupVisibility.InvisibleInCatalog:
					return Strings.Texts.ParameterGroupVisibilityInvisibleInCatalog;

				default:
					// Any visibility value without a localized name throws instead of returning a
					// fallback text.
					throw new NotSupportedException( visibility.EnumToString() );
			}
		}
	}

	/// <summary>
	/// Представляет информацию о динамическом диапазоне параметра.
	/// </summary>
	public class ParameterRangeInfo : ICloneable
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterRangeInfo"/>.
		/// </summary>
		/// <remarks>
		/// После создания экземпляра необходимо явным образом задать все свойства.
		/// </remarks>
		public ParameterRangeInfo() { }

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterRangeInfo"/>, копируя информацию о динамическом диапазоне <paramref name="source"/>.
		/// </summary>
		/// <param name="source">Информация о динамическом диапазоне, данные которого копируются в создаваемый экземпляр.</param>
		public ParameterRangeInfo( RangeInfo source )
		{
			Id = source.Key.Id;
			Guid = source.Key.Guid;
			Name = source.Name;
			MinParameterId = source.MinParameterId;
			MaxParameterId = source.MaxParameterId;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ParameterRangeInfo"/>, копируя информацию о динамическом диапазоне <paramref name="source"/>.
		/// </summary>
		/// <param name="source">Информация о динамическом диапазоне, данные которого копируются в создаваемый экземпляр.</param>
		public ParameterRangeInfo( ParameterRangeInfo source )
		{
			Id = source.Id;
			Guid = source.Guid;
			Name = source.Name;
			MinParameterId = source.MinParameterId;
			MaxParameterId = source.MaxParameterId;
		}

		/// <summary>
		/// Получает или задает первичный ключ объекта.
		/// </summary>
		/// <value>
		/// Первичный ключ параметра.
		/// </value>
		public int Id { get; set; }

		/// <summary>
		/// Получает или задает глобальный уникальный идентификатор параметра.
		/// </summary>
		/// <value>
		/// Глобальный уникальный идентификатор параметра.
		/// </value>
		public Guid Guid { get; set; }

		/// <summary>
		/// Получает или задает имя объекта.
		/// </summary>
		/// <value>
		/// Имя параметра.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Получает или задает идентификатор минимального параметра из динамического диапазона.
		/// </summary>
		public int MinParameterId { get; set; }

		/// <summary>
		/// Получает или задает идентификатор максимального параметра из динамического диапазона.
		/// </summary>
		public int MaxParameterId { get; set; }

		/// <summary>
		/// Создает копию информации о динамическом диапазоне.
		/// </summary>
		public object Clone() => new ParameterRangeInfo( this );
	}

	/// <summary>
	/// Представляет хранилище, в котором содержатся значения расширенных параметров объектов групп справочников.
	/// </summary>
	/// <remarks>
	/// При изменении свойств хранилища расширенных параметров, его не требуется явным образом сохранять методом <see cref="DomainObject.Update"/>.
	/// Достаточно задать новые значения свойств, и соответствующие данные будут сохранены на сервере.
	/// </remarks>
	public class ExtendedParametersStorage : StateGuidDomainObject
	{
		private readonly int _id;
		private Guid _guid;
		private string _name;
		private string _comment;

		internal ExtendedParametersStorage( Data.ExtendedParametersStorage source )
		{
			Source = source;
			_id = source.Key.Id;
			_guid = source.Key.Guid;
			_name = source.Name;
			_comment = source.Comment;
		}

		/// <summary>
		/// Получает информацию о хранилище, лежащую в основе объекта.
		/// </summary>
		/// <value>
		/// Информация о хранилище, лежащая в основе объекта.
		/// </value>
		public Data.ExtendedParametersStorage Source { get; }

		/// <summary>
		/// Получает первичный ключ объекта.
		/// </summary>
		/// <value>
		/// Первичный ключ объекта.
		/// </value>
		public override int Id => _id;

		/// <summary>
		/// Получает глобальный уникальный идентификатор объекта.
		/// </summary>
		/// <value>
		/// Глобальный уникальный идентификатор объекта.
		/// </value>
		public override Guid Guid => _guid;

		/// <summary>
		/// Возвращает строковое представление объекта.
		/// </summary>
		/// <returns>
		/// Строковое представление объекта.
		/// </returns>
		public override string ToString() => Name;

		/// <summary>
		/// Получает или задает имя хранилища расширенных параметров.
		/// </summary>
		/// <value>
		/// Имя хранилища расширенных параметров.
		/// </value>
		public string Name
		{
			get => _name;
			set
			{
				// Null is stored as an empty string, so the getter never returns null after a set,
				// and setting an equal value leaves IsModified unchanged.
				if ( value == null )
					value = string.Empty;

				if ( Name != value )
				{
					_name = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает или задает примечание к хранилищу расширенных параметров.
		/// </summary>
		/// <value>
		/// Примечание к хранилищу расширенных параметров.
		/// </value>
		public string Comment
		{
			get => _comment;
			set
			{
				// Same rule as Name: null becomes empty, and only a real change marks the storage
				// as modified.
				if ( value == null )
					value = string.Empty;

				if ( Comment != value )
				{
					_comment = value;
					IsModified = true;
				}
			}
		}
	}

	/// <summary>
	/// Определяет параметр группы справочников, для которой строится информационный граф.
	/// </summary>
	public abstract class ParameterInfo : GuidDomainObject, IComparable<ParameterInfo>, IFormatProvider
	{
		internal static readonly IconImage DefaultIcon = IconImage.Get( "Field_small" );
		private string _cachedName;

		internal abstract void Refresh( Data.ParameterInfo source );

		internal abstract Data.ParameterInfo Source { get; }

		/// <summary>
		/// Получает тип параметра.
		/// </summary>
		public abstract ParameterType Type { get; }

		/// <summary>
		/// Получает имя параметра.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Получает примечание к параметру.
		/// </summary>
		public abstract string Comment { get; }

		/// <summary>
		/// Получает длину значения параметра.
		/// </summary>
		public abstract int Length { get; }

		/// <summary>
		/// Получает формат отображения значения параметра.
		/// </summary>
		public abstract string Format { get; }

		/// <summary>
		/// Получает количество знаков после запятой.
		/// </summary>
		public abstract int DecimalPlaces { get; }

		/// <summary>
		/// Получает имя поля, в котором хранится значение параметра.
		/// </summary>
		public abstract string FieldName { get; }

		/// <summary>
		/// Получает значение, определяющее, отображается ли параметр.
		/// </summary>
		public abstract bool IsVisible { get; }

		/// <summary>
		/// Получает способ редактирования значения параметра.
		/// </summary>
		public abstract ParameterEditType EditType { get; }

		/// <summary>
		/// Получает значение, определяющее, допускает ли параметр пустое значение.
		/// </summary>
		public abstract bool Nullable { get; }

		/// <summary>
		/// Получает значение, определяющее, является ли параметр обязательным.
		/// </summary>
		public abstract bool IsRequired { get; }

		/// <summary>
		/// Получает значение параметра по умолчанию.
		/// </summary>
		public abstract object DefaultValue { get; }

		/// <summary>
		/// Получает значение, определяющее, индексируется ли параметр.
		/// </summary>
		public abstract bool IsIndexed { get; }

		/// <summary>
		/// Получает значение, определяющее, включен ли для параметра полнотекстовый поиск.
		/// </summary>
		public abstract bool IsFullTextSearchEnabled { get; }

		/// <summary>
		/// Получает значение, определяющее, шифруется ли значение параметра.
		/// </summary>
		public abstract bool Encrypted { get; }

		/// <summary>
		/// Получает глобальный уникальный идентификатор сертификата шифрования.
		/// </summary>
		public abstract Guid CertificateGuid { get; }

		/// <summary>
		/// Получает сертификат шифрования.
		/// </summary>
		public abstract References.Certificate.Certificate Certificate { get; }

		/// <summary>
		/// Получает предыдущее состояние свойств параметра.
		/// </summary>
		public abstract ObjectPropertiesState PreviousPropertiesState { get; }

		/// <summary>
		/// Фиксирует текущее состояние параметра.
		/// </summary>
		public abstract void FixParameterState();

		/// <summary>
		/// Получает элемент управления, используемый для редактирования значения параметра.
		/// </summary>
		public abstract string UserControl { get; }

		/// <summary>
		/// Получает статус активности параметра.
		/// </summary>
		public abstract ParameterActivityStatus ActivityStatus { get; }

		/// <summary>
		/// Получает единицу измерения параметра.
		/// </summary>
		public abstract Unit Unit { get; }

		internal ParameterInfo( ParameterGroup group )
		{
			Group = group;
		}

		/// <summary>
		/// Получает группу параметров, к которой относится параметр.
		/// </summary>
		/// <value>
		/// Объект группы параметров, к которой упомянутый параметр относится.
		/// </value>
		public ParameterGroup Group { get; internal set; }

		/// <summary>
		/// Получает подключение к серверу.
		/// </summary>
		public virtual ServerConnection Connection => Group.Connection;

		/// <summary>
		/// Если параметр функционирует как список, то получает список возможных значений такого параметра.
		/// </summary>
		public virtual ParameterValueList ValueList => null;

		/// <summary>
		/// Получает информацию о динамическом диапазоне параметра.
		/// </summary>
		/// <remarks>
		/// Возвращает значение <see langword="null"/>, если параметр не поддерживает функциональность динамического диапазона.
		/// </remarks>
		public virtual ParameterRangeInfo RangeInfo => null;

		/// <summary>
		/// Получает значение, определяющее, является ли параметр первичным ключом группы или связью ссылочных групп.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если параметр является первичным ключом группы или связью ссылочных групп (т.е. имеет пользовательский тип `id`); иначе - значение <see langword="false"/>.
		/// </value>
		public virtual bool IsPrimaryKey => false;

		/// <summary>
		/// Получает строковое наименования типа параметра.
		/// </summary>
		/// <value>
		/// Строковое наименования типа параметра.
		/// </value>
		/// <remarks>
		/// Для параметров строкового типа (например `nchar`, `nvarchar(max)`) наименование включает указание размера строки.
		/// </remarks>
		[Localizable]
		public string TypeName
		{
			get
			{
				// Only sized string types show their length; for example nvarchar with length 50
				// gives "nvarchar (<length> 50 <chars>)" using the localized words, while max-size
				// types show only the type name.
				if ( Type.IsString && !Type.AlwaysMaxSize && Length > 0 )
					return string.Format( "{0} ({1} {2} {3})", Type.Name, Strings.Texts.Lenght, Length, Strings.Texts.CharactersCountShort );
				else
					return Type.Name;
			}
		}

		/// <summary>
		/// Получает значение, определяющее, является ли параметр системным.
		/// </summary>
		/// <value>
		/// `true` если параметр является системным, иначе - `false`.
		/// </value>
		public virtual bool IsSystem => false;

		/// <summary>
		/// Получает тип системного параметра.
		/// </summary>
		/// <value>
		/// Один из элементов перечисления <see cref="SystemParameterType"/>, определяющий тип системного параметра.
		/// </value>
		public virtual SystemParameterType SystemType => SystemParameterType.NotSystem;

		/// <summary>
		/// Получает значение, определяющее, может ли текущий пользователь изменять значения параметра.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если текущий пользователь может изменять значения параметра; иначе - значение <see langword="false"/>.
		/// </value>
		/// <remarks>
		/// Данное свойство работает только с параметрами групп справочников, при обращении к объектами групп параметров, представляющими поля сущностей, возвращает всегда `false`.
		/// </remarks>
		public virtual bool CanEdit => false;

		/// <summary>
		/// Получает значение, определяющее, может ли параметр участвовать в операциях, которые требуют индексации.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если параметр может участвовать в операциях, которые требуют индексации; иначе - значение <see langword="false"/>.
		/// </value>
		public virtual bool CanBeIndexed => false;

		/// <summary>
		/// Получает значение, определяющее, может ли параметр участвовать в операциях, которые требуют активации полнотекстового поиска.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если параметр может участвовать в операциях, которые требуют активации полнотекстового поиска; иначе - значение <see langword="false"/>.
		/// </value>
		public virtual bool CanBeFullTextSearchEnabled => false;

		/// <summary>
		/// Получает значение, определяющее, может ли текущий пользователь удалять параметр.
		/// </summary>
		/// <value>
		/// Значение `true` если текущий пользователь может удалять параметр; иначе - значение `false`.
		/// </value>
		/// <remarks>
		/// Данное свойство работает только с параметрами групп справочников, при обращении к объектами групп параметров, представляющими поля сущностей, возвращает всегда `false`.
		/// </remarks>
		public virtual bool CanDelete => false;

		/// <summary>
		/// Получает значение, определяющее, является ли параметр системным ключом.
		/// </summary>
		/// <value>
		/// Значение `true` если параметр является системным ключом; иначе - значение `false`.
		/// </value>
		public virtual bool IsSystemKey => false;

		/// <summary>
		/// Получает значение, определяющее, является ли параметр полем состояния извлечения объекта.
		/// </summary>
		public bool IsCheckOutStateField => false;

		/// <summary>
		/// Получает тип системной сущности, если параметр является соответствующим полем, либо тип `None`, в противном случае.
		/// </summary>
		public SystemObjectType SystemObjectType => (SystemObjectType)Source.SystemType;

		/// <summary>
		/// Получает пиктограмму, поясняющую тип параметра.
		/// </summary>
		public IconImage TypeIcon
		{
			get
			{
				// A primary key in a group that is neither a reference nor a one-to-many table
				// falls through to the default icon.
				if ( IsPrimaryKey )
				{
					if ( Group.IsReference )
						return IconImage.Get( "FieldId_small" );
					else if ( Group.IsTableOneToMany )
						return IconImage.Get( "FieldPK_small" );
				}
				else
				{
					if ( IsSystem )
						return IconImage.Get( "FieldAux_small" );
					else if ( IsExtended && IsVirtual )
						return IconImage.Get( "FieldAlias_small" );
				}

				return DefaultIcon;
			}
		}

		/// <summary>
		/// Получает значение, определяющее, поддерживает ли поиск по атрибуту.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если атрибут может участвовать в поиске; иначе - значение <see langword="false"/>.
		/// </value>
		public virtual bool SupportsSearch => true;

		/// <summary>
		/// Получает псевдоним параметра, т.е. "синоним" для поля сущности, направленный на другую таблицу по связи от одного к нескольким.
		/// </summary>
		/// <value>
		/// Объект, который описывает псевдоним параметра.
		/// </value>
		/// <remarks>
		/// Данное свойство работает только с параметрами групп справочников, при обращении к объектами групп параметров, представляющими поля сущностей, возвращает всегда `null`.
		/// </remarks>
		public virtual ExtendedParameterReferenceLink Alias => null;

		/// <summary>
		/// Получает коллекцию псевдонимов параметра.
		/// </summary>
		/// <value>
		/// Коллекция псевдонимов (т.е. "синонимов") параметра, направленных на другие таблицы по связи от одного к нескольким.
		/// </value>
		/// <remarks>
		/// Данное свойство работает только с параметрами групп справочников, при обращении к объектами групп параметров, представляющими поля сущностей, возвращает всегда `null`.
		/// </remarks>
		public virtual ExtendedParameterReferenceLinksList Aliases => null;

		/// <summary>
		/// Получает значение, определяющее, является ли параметр расширенным.
		/// </summary>
		/// <value>
		/// Значение `true` если параметр является расширенным; иначе - значение `false`.
		/// </value>
		public virtual bool IsExtended => !IsSystem && ( Source?.IsExtended ?? false );

		/// <summary>
		/// Получает значение, определяющее, является ли параметр вычисляемым.
		/// </summary>
		/// <value>
		/// Значение `true` если параметр является вычисляемым; иначе - значение `false`.
		/// </value>
		public virtual bool IsVirtual => !IsSystem && ( Source?.IsVirtual ?? false );

		/// <summary>
		/// Получает значение, определяющее, является ли параметр сгенерированным.
		/// </summary>
		/// <value>
		/// Значение <see langword="true"/>, если параметр является сгенерированным; иначе - значение <see langword="false"/>.
		/// </value>
		public virtual bool IsGenerated => !IsSystem && ( Source?.IsGenerated ?? false );

		/// <summary>
		/// Получает значение, определяющее, отвечает ли параметр группы всем критериям для того, чтобы для него можно было задать псевдонимы.
		/// </summary>
		/// <value>
		/// Значение `true` если параметр удовлетворяет всем критериям для того, чтобы для него можно было задать псевдонимы; иначе - значение `false`.
		/// </value>
		public virtual bool IsSupportedAliases => IsExtended && !IsVirtual;

		/// <summary>
		/// Асинхронно получает единицу измерения из справочника единиц измерения, если параметр имеет отношение к какой-либо единице измерения, иначе возвращает значение `null`.
		/// </summary>
		/// <returns>
		/// Асинхронный объект, предоставляющий доступ к результату операции, а именно, к информации об единице измерения из справочника единиц измерения, если параметр имеет отношение к какой-либо единице измерения, иначе возвращает значение `null`.
		/// </returns>
		public abstract ValueTask<Unit> GetUnitAsync( CancellationToken cancellationToken );

		/// <summary>
		/// Получает значение, определяющее, имеет ли объект группы параметров отношение к указанной группе параметров.
		/// </summary>
		/// <param name="groupId">Первичный ключ группы параметров, с которой производится сравнение группы параметров объекта.</param>
		/// <returns>
		/// Значение <see langword="true"/>, если объект группы параметров имеет отношение к указанной группе параметров; иначе - значение <see langword="false"/>.
		/// </returns>
		public virtual bool IsLinkedToGroup( int groupId )
		{
			return groupId == Group?.Id;
		}

		/// <summary>
		/// Получает значение, определяющее, имеет ли объект группы параметров отношение к указанному классу указанной группы параметров.
		/// </summary>
		/// <param name="groupId">Первичный ключ группы параметров, классы которой проверяется на принадлежность объекту.</param>
		/// <param name="classId">Первичный ключ класса группы параметров, с которым производится сравнение.</param>
		/// <returns>
		/// Значение <see langword="true"/>, если объект группы параметров имеет отношение к указанному классу указанной группы параметров; иначе - значение <see langword="false"/>.
		/// </returns>
		public virtual bool IsLinkedToGroupClass( int groupId, int classId )
		{
			// A class id of 0 means any class of the group.
			return groupId == Group?.Id && ( classId == 0 || Group?.Classes?.Find( classId ) != null );
		}

		/// <summary>
		/// Возвращает строковое представление объекта.
		/// </summary>
		/// <returns>
		/// Строковое представление объекта.
		/// </returns>
		public override string ToString()
		{
			// The display name is computed on first use and kept, so later changes to Name or Unit
			// are not reflected in it.
			return _cachedName ?? ( _cachedName = Unit == null ? Name : $"{Name} ({Unit.ShortName})" );
		}

		/// <summary>
		/// <para>Возвращает список операторов сравнений для параметра.</para>
		/// </summary>
		/// <returns>
		/// Список элементов перечисления, доступных для текущего параметра.
		/// </returns>
		public virtual List<ComparisonOperator> GetComparisonOperators()
		{
			List<ComparisonOperator> comparisonOperators = Type.GetComparisonOperators();

			// Full-text operators are offered only when both the parameter and the server
			// connection have full-text search enabled.
			if ( IsFullTextSearchEnabled && Connection.FullTextSearchEnabled )
			{
				comparisonOperators.Add( ComparisonOperator.FullTextSearchByWord );
				comparisonOperators.Add( ComparisonOperator.FullTextSearchByPhrase );
				comparisonOperators.Add( ComparisonOperator.FullTextSearchByExactPhrase );
				comparisonOperators.Add( ComparisonOperator.FullTextSearchMatch );
			}

			// One-to-one table fields may have no row at all, so null checks are offered for them
			// even when the parameter itself is not nullable.
			if ( Nullable || Group.IsTableOneToOne )
			{
				comparisonOperators.Add( ComparisonOperator.IsNull );
				comparisonOperators.Add( ComparisonOperator.IsNotNull );
			}

			return comparisonOperators;
		}

		/// <summary>
		/// Возвращает список индексов, в которых присутствует текущий параметр.
		/// </summary>
		/// <returns>
		/// Список индексов, в которых присутствует текущий параметр.
		/// </returns>
		public List<UniqueIndex> GetIndexes()
		{
			// Extended parameters are never part of unique indexes, and for one-to-one tables the
			// indexes belong to the master group.
			if ( IsExtended )
				return new List<UniqueIndex>();

			ParameterGroup masterGroup = Group;

			if ( Group.IsTableOneToOne )
				masterGroup = Group.MasterGroup;

			if ( !masterGroup.IsReference )
				return new List<UniqueIndex>();

			// Parameters are matched by reference, not by key, so a different instance of the same
			// parameter is not found.
			return masterGroup.Indexes.Where( i => i.Parameters.Any( p => p.Info == this ) ).ToList();
		}

		/// <summary>
		/// Сравнивает параметр с другим параметром по строковому представлению.
		/// </summary>
		public int CompareTo( ParameterInfo other )
		{
			// A null other sorts first. Comparison is by display text under the current culture,
			// so two parameters with the same name and unit compare as equal.
			return other is null ? 1 : string.Compare( ToString(), other.ToString() );
		}

		/// <summary>
		/// Возвращает объект, предоставляющий форматирование значений параметра.
		/// </summary>
		public virtual object GetFormat( Type formatType )
			=> formatType == typeof( ICustomFormatter ) ? Type.ParameterFormatter : (object)null;

		/// <summary>
		/// Получает значение, определяющее, выполнять ли пропуск операции при поиске на сервере.
		/// </summary>
		/// <param name="comparisonOperator">Компаратор для операции.</param>
		/// <returns>
		/// Значение <see langword="true"/>, если следует пропустить операцию при поиске на сервере; иначе - значение <see langword="false"/>.
		/// </returns>
		public virtual bool SkipUsingServerTermValue( ComparisonOperator comparisonOperator )
		{
			return false;
		}
		#region XmlId

		/// <summary>
		/// <para>Возвращает идентификатор параметра в формате XML.</para>
		/// </summary>
		public string XmlId => "{{" + Id.ToString() + "}}";

		/// <summary>
		/// Преобразует строку, содержащую идентификатор параметра в формате XML, в эквивалентный объект типа <see cref="Int32"/> или определяет параметр как удалённый.
		/// </summary>
		/// <param name="xmlId">Строка, содержащая идентификатор параметра в формате XML.</param>
		/// <param name="id">При возврате из метода содержит первичный ключ параметра, равный указанному идентификатору, если преобразование выполнено успешно, или равный 0, если выполнить преобразование не удалось.</param>
		/// <param name="deleted">При возврате из метода содержит значение `true` если параметр определён как удалённый, иначе - значение `false`.</param>
		/// <returns>Значение <see langword="true"/>, если преобразование выполнено успешно; иначе <see langword="false"/>.</returns>
		public static bool TryParseXmlId( string xmlId, out int id, out bool deleted )
		{
			// Matches only at the start of the string: "{{12}}" gives id 12, "{{d12}}" gives id 12
			// with deleted set, and "{{-5}}" gives id -5. Text after the closing braces is not
			// checked, so "{{12}}x" also parses.
			Regex regex = new Regex( @"\A\{\{(?<deleted>d?)(?<id>-?\d+)}}" );
			Match match = regex.Match( xmlId );
			if ( match.Success )
			{
				deleted = match.Groups[ "deleted" ].Value == "d";
				// The digits can still exceed the Int32 range; TryParse then fails and id is 0
				// while deleted may already be true.
				return int.TryParse( match.Groups[ "id" ].Value, out id );
			}
			else
			{
				id = 0;
				deleted = false;
				return false;
			}
		}

		#endregion

		#region Serialization

		internal string ToString( ObjectSerializationMode mode )
		{
			switch ( mode )
			{
				case ObjectSerializationMode.Id:
					return XmlId;

				case ObjectSerializationMode.Guid:
					return Guid.ToString();

				default:
					return Name;
			}
		}

		/// <summary>
		/// Выполняет сериализацию переданного в параметр <paramref name="value"/> значения в соответствии с типом параметра.
		/// </summary>
		/// <param name="value">Объект для сериализации.</param>
		/// <param name="mode">Специальное значение, которое определяет способ формирования строки, в которую производится сериализация переданного значения.</param>
		/// <returns>Возвращает сериализованный в строку в соответствии с типом параметра объект.</returns>
		public virtual string SerializeValue( object value, ObjectSerializationMode mode )
		{
			if ( value == null )
				return null;

			// With an int-typed parameter a reference object is written as its primary key, for
			// example an object with Id 42 gives "42".
			if ( value is ReferenceObject referenceObject && Type.LanguageType == typeof( int ) )
				return referenceObject.Id.ToString();

			// For Guid parameters any value whose text is not a Guid is written as the empty Guid
			// instead of raising an error.
			if ( Type.LanguageType == typeof( Guid ) )
			{
				string guidString = value.ToString();
				return Guid.TryParse( guidString, out Guid id ) ? guidString : Guid.Empty.ToString();
			}

			if ( value.GetType() != Type.LanguageType )
			{
				// A text value for a non-editable, non-empty value list is written as is, because
				// such values are list entries and are not converted to the parameter type.
				if ( !( ValueList?.IsNullOrEmpty() ?? true ) && !ValueList.IsEditable && value is string )
					return value.ToString();

				// Convert.ChangeType throws InvalidCastException or FormatException for values it
				// cannot convert, so this method can throw on bad input.
				value = Convert.ChangeType( value, Type.LanguageType );
			}

			// Dates are written with the invariant culture so the text does not depend on the
			// user's regional settings and parses back the same way.
			return Type.IsDateTime ? ( (DateTime)value ).ToString( CultureInfo.InvariantCulture ) : value.ToString();
		}

		/// <summary>
		/// Преобразует строку, переданную в параметр <paramref name="value"/>, в объект в соответствии с типом параметра.
		/// </summary>
		/// <param name="value">Строковое представление объекта для парсинга.</param>
		/// <returns>Возвращает результат парсинга строки в соответствии с типом параметра.</returns>
		public virtual object ParseValue( string value )
		{
			if ( value == null )
				return null;

			// An empty string is a real value only for string parameters; for any other type it
			// means no value.
			if ( value.Length == 0 )
				return Type.IsString ? string.Empty : null;

			// Text the type cannot parse yields null, so a parse failure looks the same as an
			// empty value.
			return Type.TryParse( value, out object objectValue ) ? objectValue : null;
		}

		#endregion Serialization

		#region Convert and check term value

		internal virtual object GetServerTermValue( object value )
		{
			// DynamicDataColumn - В новом режиме поиск происходит полностью на стороне сервера (в базе). В данном случае на сервер пробрасывается объект с именем колонки, как часть запроса.
			// ColumnSearchField - То же самое, что и DynamicDataColumn, но в чистом виде для библиотеки DOCs.Data.
			if ( value is DynamicDataColumn dynamicColumn )
				return new ColumnSearchField( dynamicColumn.Name );

			// Reference paths and values already of the parameter's language type go to the server
			// unchanged; everything else is converted below.
			if ( value != null && !( value is ReferencePath ) && value.GetType() != Type.LanguageType )
			{
				try
				{
					// Any value list, editable or not, takes text values unchanged here, whereas
					// SerializeValue passes text through only for non-editable lists.
					if ( !( ValueList?.IsNullOrEmpty() ?? true ) && value is string )
						return value;

					// Guid parameters use Guid.Parse because Convert.ChangeType cannot turn a
					// string into a Guid.
					if ( Type == ParameterType.UniqueIdentifier )
					{
						value = Guid.Parse( value.ToString() );
					}
					else
					{
						if ( value is ReferenceObject referenceObject && Type.LanguageType == typeof( int ) )
							value = referenceObject.Id;
						else
							value = Convert.ChangeType( value, Type.LanguageType );
					}
				}
				catch ( Exception ex )
				{
					// Every conversion failure is wrapped in an InvalidCastException naming the
					// parameter, and the original error is kept as the inner exception.
					throw new InvalidCastException( string.Format( Messages.CannotConvertTermValue, Name ), ex );
				}
			}

			return value;
		}

		internal virtual object ConvertTermValue( object value )
		{
			return value;
		}

		protected bool TryConvertTermValue<TParameterType>( ref object value, bool throwOnError, Func<object, TParameterType> convertFunc ) where TParameterType : class
		{
			// Null, a value already of the target type, or a sequence of such values needs no work
			// and counts as converted.
			if ( value == null || value is TParameterType || value is IEnumerable<TParameterType> )
				return true;

			// A column reference is handed to the server as a ColumnSearchField carrying only the
			// column name, so the comparison runs against the column rather than a literal.
			if ( value is DynamicDataColumn dynamicColumn )
			{
				value = new ColumnSearchField( dynamicColumn.Name );
				return true;
			}

			bool isConverted = true;
			// Strings and ReferenceObject are left out of the collection branch because a string
			// is an IEnumerable of chars and a reference object may itself be enumerable, yet both
			// stand for a single term value.
			if ( value is IEnumerable enumerable && !( value is string ) && !( value is ReferenceObject ) )
			{
				// The sequence is lazy: convertFunc runs and isConverted is updated only when the
				// caller enumerates the result, so the returned flag is still true at this point
				// even if an item later fails to convert.
				value = enumerable.Cast<object>().Select( v =>
				{
					TParameterType c = ConvertTermValueCore( v, throwOnError, out bool isItemConverted, convertFunc );
					if ( !isItemConverted )
						isConverted = false;
					return c;
				} );
			}
			else
			{
				value = ConvertTermValueCore( value, throwOnError, out isConverted, convertFunc );
			}

			return isConverted;
		}

		protected TParameterType ConvertTermValueCore<TParameterType>( object value, Func<object, TParameterType> convertFunc ) where TParameterType : class
		{
			return ConvertTermValueCore( value, false, out _, convertFunc );
		}

		protected TParameterType ConvertTermValueCore<TParameterType>( object value, bool throwOnError, Func<object, TParameterType> convertFunc ) where TParameterType : class
		{
			return ConvertTermValueCore( value, throwOnError, out _, convertFunc );
		}

		/// <summary>
		/// Core conversion for one value: null yields null and counts as converted, a value already
		/// of the target type is returned as is, otherwise convertFunc decides and a null result
		/// means failure (thrown only when throwOnError is set).
		/// </summary>
		private TParameterType ConvertTermValueCore<TParameterType>( object value, bool throwOnError, out bool isConverted, Func<object, TParameterType> convertFunc ) where TParameterType : class
		{
			isConverted = true;

			if ( value == null )
				return default;

			if ( value is TParameterType result )
				return result;

			TParameterType convertedValue = convertFunc( value );
			if ( convertedValue == null )
			{
				if ( throwOnError )
					throw new ArgumentException( string.Format( Messages.NotContainsClassError, Group, value ), nameof( value ) );

				isConverted = false;
			}

			return convertedValue;
		}

		internal virtual bool IsValidTermValue( object value, Search.Term term, bool throwOnError )
		{
			return IsValidTermValue( value, term, Type.LanguageType, Nullable, throwOnError );
		}

		internal bool IsValidTermValue( object value, Search.Term term, Type expectedType, bool nullable, bool throwOnError )
		{
			// A parameter with a non-empty value list is checked against the NChar language type
			// whatever its own type, since list values come in as text.
			return ValueList?.IsNullOrEmpty() ?? true
				? IsValidTermValue( Name, value, term, expectedType, nullable, true, throwOnError )
				: IsValidTermValue( Name, value, term, ParameterType.NChar.LanguageType, nullable, true, throwOnError );
		}

		internal static bool IsValidTermValue( string name, object value, Search.Term term, Type expectedType, bool nullable, bool checkCollection, bool throwOnError )
		{
			// Macros, column references, search fields and reference paths are resolved later, so
			// their type is not checked here.
			if ( value is FormulaMacro || value is DynamicDataColumn || value is ColumnSearchField || value is ReferencePath )
				return true;

			// An operator that needs a value list takes a collection. Each item is checked with
			// checkCollection off so nested collections are not unwrapped, and the first invalid
			// item ends the check.
			if ( checkCollection && term.Operator.RequireValueList )
			{
				// A null list passes whether or not the parameter is nullable.
				if ( value == null )
					return true;

				if ( !( value is IEnumerable ) || value is string )
				{
					if ( throwOnError )
						throw new TermGroupItemNotValidException( string.Format( Messages.UnxepectedValueTypeForValueListOperatorError, value, name, term.Operator, expectedType ), term );

					return false;
				}

				foreach ( object item in (IEnumerable)value )
				{
					if ( IsValidTermValue( name, item, term, expectedType, nullable, false, throwOnError ) )
						continue;

					return false;
				}

				return true;
			}

			if ( value == null )
			{
				if ( nullable )
					return true;

				if ( throwOnError )
					throw new TermGroupItemNotValidException( string.Format( Messages.ParameterIsNotNullableError, name ), term );

				return false;
			}

			// A value that is not directly assignable is still accepted if it can be converted;
			// the conversion result is thrown away and only success matters.
			if ( !expectedType.IsAssignableFrom( value.GetType() ) )
			{
				try
				{
					if ( expectedType == typeof( Guid ) )
						Guid.Parse( value.ToString() );
					else if ( value is ReferenceObject && expectedType == typeof( int ) )
						return true; // value is ReferenceObject. When sending to server, it will be automatically converted to int.
					else
						Convert.ChangeType( value, expectedType );
				}
				catch
				{
					if ( throwOnError )
						throw new TermGroupItemNotValidException( string.Format( Messages.UnexpectedValueTypeError, value, name, expectedType ), term );

					return false;
				}
			}

			return true;
		}

		#endregion Convert and check term value

		#region GetTermGroupItem

		internal virtual Data.Search.TermGroupItem GetTermGroupItem( Search.Term term, MacroContext formulaContext )
		{
			return term.Operator.GetServerItem( term, formulaContext );
		}

		protected static Data.Search.TermGroupItem GetPreparedTermGroupItem( Search.Term term, MacroContext formulaContext )
		{
			var searchTerm = term.CreateSearchTerm();

			// A reference path compares against another field, so the server operation and a
			// search field replace the literal value.
			if ( term.Value is ReferencePath referencePath )
			{
				searchTerm.Operation = term.Operator.ServerOperationType;
				searchTerm.Second = (Operand)referencePath.CreateSearchField();
			}
			else
			{
				var resultValue = term.GetValueForSearch( formulaContext );
				// A bool result becomes an IsTrue or IsFalse operation. The zero operand only
				// fills the second slot of the term, since the value is already in the operation.
				if ( resultValue is bool b )
				{
					searchTerm.Operation = b ? OperationType.IsTrue : OperationType.IsFalse;
					searchTerm.Second = ValueOperand.Create<int>( 0 );
				}
			}

			return searchTerm;
		}

		#endregion GetTermGroupItem
	}
}
