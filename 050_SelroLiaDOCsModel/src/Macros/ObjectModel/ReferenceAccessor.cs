using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Класс, предоставляющий доступ к справочнику.
	/// </summary>
	public class ReferenceAccessor : MarshalByRefObject
	{
		internal ReferenceAccessor( ReferenceInfo referenceInfo, MacroContext context )
		{
			// Name, Guid, Id and ToString all dereference this info without checks, so it is
			// rejected here. The context, however, is not checked and fails at Register if it is
			// null.
			if ( referenceInfo == null )
				throw new ArgumentNullException( nameof(referenceInfo) );

			ReferenceInfo = referenceInfo;

			Context = context;
			Context.Register( this );
		}

		/// <summary>
		/// Получает контекст выполнения макроса.
		/// </summary>
		protected internal MacroContext Context { get; private set; }

		internal ReferenceInfo ReferenceInfo { get; private set; }

		/// <inheritdoc />
		public override string ToString()
		{
			// The reference's name serves as its text form, which is also what the implicit string
			// conversion returns.
			return ReferenceInfo.Name;
		}

		/// <summary>
		/// Выполняет неявное преобразование <see cref="ReferenceAccessor"/> в <see cref="String"/>.
		/// </summary>
		/// <param name="accessor">Справочник.</param>
		/// <returns>
		/// Результат преобразования.
		/// </returns>
		public static implicit operator String( ReferenceAccessor accessor )
		{
			// A null accessor converts to an empty string rather than to null, so string
			// concatenation in macros never sees null.
			return accessor?.ToString() ?? string.Empty;
		}

		#region MarshalByRefObject

		/// <inheritdoc />
		public override object InitializeLifetimeService()
		{
			// A null lease means the proxy never expires while the macro holds it.
			return null;
		}

		#endregion

		/// <summary>
		/// Имя справочника.
		/// </summary>
		[Info(Language.EN)]
		public string Name => ReferenceInfo.Name;

		/// <summary>
		/// Уникальный идентификатор справочника.
		/// </summary>
		[Info(Language.EN)]
		public Guid Guid => ReferenceInfo.Guid;

		/// <summary>
		/// Идентификатор справочника.
		/// </summary>
		[Info(Language.EN)]
		public int Id => ReferenceInfo.Id;

		/// <summary>
		/// Типы подписей документов.
		/// </summary>
		[Info(Language.EN, "Signature types", "SignatureTypes[\"signatureType\"]")]
		public SignatureTypeObjList SignatureTypes => new SignatureTypeObjList( this );

		#region Russian methods

		/// <summary>
		/// Имя справочника.
		/// </summary>
		[Info( Language.RU, Key = "Name" )]
		public string Имя => Name;

		/// <summary>
		/// Уникальный идентификатор справочника.
		/// </summary>
		[Info( Language.RU, "Уникальный идентификатор", Key = "Guid" )]
		public Guid УникальныйИдентификатор => Guid;

		/// <summary>
		/// Идентификатор справочника.
		/// </summary>
		[Info(Language.RU, "Идентификатор", Key = "Id")]
		public int Идентификатор => Id;

		/// <summary>
		/// Типы подписей документов.
		/// </summary>
		[Info( Language.RU, "Типы подписей", "ТипыПодписей[\"типПодписи\"]", Key = "SignatureTypes" )]
		public ТипыПодписей ТипыПодписей => new ТипыПодписей( this );

		#endregion
	}
}
