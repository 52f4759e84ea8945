/*
 * A client-side macro step of a procedure, built on StateObject. Three of its stored values are
 * exposed as typed properties, each read from ParameterValues by a Guid key from Fields. Relations
 * holds only the Guid keys of the step's links, and no property here reads them.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Макрос на клиенте": задание, при выполнении которого исполнитель запускает макрос на своей стороне.
	/// </summary>
	public class ClientSideMacrosObject : StateObject
	{
		/// <summary>
		/// These are keys into ParameterValues. Only Method, ReUseExecutor and UseRoles have
		/// properties in this class.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Method = new Guid( "56df31e1-4854-5619-8435-f1d437b0750d" );
			public static readonly Guid Text = new Guid( "60b5eeb8-acf5-5c6b-8643-806735fd15b4" );
			public static readonly Guid TextMethod = new Guid( "90c09aa9-4cc7-5ab7-a8eb-b5f7ceb5197e" );
			public static readonly Guid ThemeMethod = new Guid( "da981c4d-ba89-5589-966a-cb4e6dee7fec" );
			public static readonly Guid ReUseExecutor = new Guid( "09d8c914-72fa-5bc4-bd75-734abadeda6c" );
			public static readonly Guid UseRoles = new Guid( "526872a6-fc19-53e4-9432-ac02a03bdd4f" );
		}

		public static class Relations
		{
			public static readonly Guid Sender = new Guid( "729c269c-9543-5c9b-bb34-e5e7976d5c1a" );
			public static readonly Guid Executors = new Guid( "09e59646-089e-5461-96c7-a3b8f663d029" );
			public static readonly Guid Documents = new Guid( "4ffb1a47-d299-5e19-8dff-b60719a0f296" );
			public static readonly Guid Macros = new Guid( "c3cb8d03-d63b-5fff-a305-34a42e2b203a" );
			public static readonly Guid MacroForParameters = new Guid( "96eb5458-c342-5216-afd1-c70b01434556" );
		}

		/// <summary>
		/// The constructor is internal, so steps of this kind are created inside the library from a
		/// StateReference.
		/// </summary>
		internal ClientSideMacrosObject( StateReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// Each read looks the value up again and casts it. If the value stored under the key is a
		/// different parameter type, the cast throws InvalidCastException.
		/// </summary>
		public StringParameter Method => (StringParameter)ParameterValues[ Fields.Method ];

		/// <summary>
		/// Сначала берётся исполнитель, уже назначенный шагу в данных процесса.
		/// </summary>
		public BooleanParameter ReUseExecutor => (BooleanParameter)ParameterValues[ Fields.ReUseExecutor ];

		/// <summary>
		/// Like the other properties, this returns the parameter object itself, so callers read or
		/// set its value through it.
		/// </summary>
		public BooleanParameter UseRoles => (BooleanParameter)ParameterValues[ Fields.UseRoles ];
	}
}
