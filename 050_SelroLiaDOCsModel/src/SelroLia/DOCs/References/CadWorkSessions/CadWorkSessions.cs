/*
 * Models CAD work sessions. A class tree holds an element class and a session class; an element
 * object has a name and a link to objects of any reference, and a session object adds settings,
 * single links and open parameters. The any-reference helpers resolve that link anew on each call
 * from the object's class and throw if the class lacks it. Open parameters are stored as UTF-8
 * JSON bytes in one byte-array parameter and are read back into a WorkSessionOpenParameters with
 * its list of object paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.DataModels;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.References.CadWorkSessions
{
	public class CadWorkSessionsType : ClassObject
	{
		internal CadWorkSessionsType(CadWorkSessionsTypes owner) : base(owner)
		{
		}

		public new CadWorkSessionsTypes Classes
		{
			get
			{
				return (CadWorkSessionsTypes)base.Classes;
			}
		}

		public bool IsWorkSessionElementReferenceObject
		{
			get
			{
				return IsInherit( CadWorkSessionsTypes.Keys.WorkSessionElementReferenceObject );
			}
		}

		public bool IsWorkSessionReferenceObject
		{
			get
			{
				return IsInherit( CadWorkSessionsTypes.Keys.WorkSessionReferenceObject );
			}
		}
	}

	public class CadWorkSessionsTypes : SpecialClassTree<CadWorkSessionsType>
	{
		public static class Keys
		{
			public static readonly Guid WorkSessionElementReferenceObject = new Guid( "550a4b2b-7b35-4e6f-9d10-e1ae530ee395" );
			public static readonly Guid WorkSessionReferenceObject = new Guid( "dfe6644f-db30-4e08-9655-747915a703f9" );
		}

		internal CadWorkSessionsTypes(Model.Structure.ParameterGroup group) : base(group)
		{
		}

		public CadWorkSessionsType WorkSessionElementReferenceObject
		{
			get
			{
				return Find( Keys.WorkSessionElementReferenceObject );
			}
		}

		public CadWorkSessionsType WorkSessionReferenceObject
		{
			get
			{
				return Find( Keys.WorkSessionReferenceObject );
			}
		}

		/// <summary>
		/// Ignores classGuid; elements and sessions share one class object type and are told apart
		/// by the Is properties above.
		/// </summary>
		protected override CadWorkSessionsType CreateClassObject( Guid classGuid )
		{
			return new CadWorkSessionsType( this );
		}
	}

	public class WorkSessionElementReferenceObject : SpecialReferenceObject<CadWorkSessionsReference>
	{
		/// <summary>
		/// Keys for both element and session fields; only Name is read at this level, and the rest
		/// are read by WorkSessionReferenceObject.
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Name = new Guid( "881f2e16-2d4f-42f5-bbe8-79fd2ece6a3d" );
			public static readonly Guid StructureSettings = new Guid( "19cda405-5fd6-4fa4-bb8a-f59fff68549e" );
			public static readonly Guid CadSettings = new Guid( "9566aaed-8b6d-42c2-ac7d-61ba7d954d35" );
			public static readonly Guid ActionCloseInCAD = new Guid( "34ed215c-1092-454f-8cde-797c9cdd9908" );
			public static readonly Guid SessionOpenParameters = new Guid( "6c13e3a5-3685-4338-9735-cdaf40cc73fc" );
			public static readonly Guid MethodBeforeGetStructure = new Guid( "18e7ac3e-4623-4b69-9d30-29f090013bbe" );
		}

		public static class RelationKeys
		{
			/// <summary>
			/// AnyReferenceLink is resolved through the class relations in GetAnyReferenceLink; the
			/// other keys are single links used by the session object.
			/// </summary>
			public static readonly Guid AnyReferenceLink = new Guid( "2831f9ee-a488-4851-8fe5-cb20212c8c36" );
			public static readonly Guid SessionFile = new Guid( "287a43d7-866e-42bf-af64-8b1714f85016" );
			public static readonly Guid Context = new Guid( "31ff5824-14c3-4af5-9565-ffe97fc4797f" );
			public static readonly Guid DataModel = new Guid( "a700a6e3-e52e-43c0-a617-5c9f4732af20" );
			public static readonly Guid Macro = new Guid( "6ee2ced2-a036-4a8b-9cc5-eff0582df5b2" );
		}

		internal WorkSessionElementReferenceObject(CadWorkSessionsReference reference) : base(reference)
		{
		}

		public new CadWorkSessionsType Class
		{
			get
			{
				return (CadWorkSessionsType)base.Class;
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		/// <summary>
		/// Reads the name through the base async getter and passes the token on.
		/// </summary>
		public ValueTask<StringParameter> GetNameAsync(CancellationToken token = default (CancellationToken))
		{
			return GetAsync<StringParameter>( FieldKeys.Name, token );
		}

		/// <summary>
		/// Adds to the any-reference link; GetAnyReferenceLink throws ArgumentException first if
		/// the class has no such link.
		/// </summary>
		public ReferenceObject AddReferenceObject(ReferenceObject newLinkedObject)
		{
			return GetAnyReferenceLink().AddLinkedObject(newLinkedObject);
		}

		public ValueTask<ReferenceObject> AddReferenceObjectAsync(ReferenceObject newLinkedObject, CancellationToken token = default (CancellationToken))
		{
			return GetAnyReferenceLink().AddLinkedObjectAsync(newLinkedObject, token);
		}

		public bool RemoveReferenceObject(ReferenceObject linkedObject)
		{
			return GetAnyReferenceLink().RemoveLinkedObject(linkedObject);
		}

		public ValueTask<bool> RemoveReferenceObjectAsync(ReferenceObject linkedObject, CancellationToken token = default (CancellationToken))
		{
			return GetAnyReferenceLink().RemoveLinkedObjectAsync(linkedObject, token);
		}

		/// <summary>
		/// Looks up the reference Id first and then the object Id, so an object with the same Id in
		/// another reference does not match. For example, object 42 of reference 7 counts only if
		/// the id map has key 7 whose collection holds 42.
		/// </summary>
		public bool ReferenceObjectIsContains(ReferenceObject linkedObject)
		{
			if ( linkedObject == null )
				throw new ArgumentNullException(nameof(linkedObject));
			return GetAnyReferenceLink().GetLinkedObjectsId().TryGetValue(linkedObject.Reference.Id, out var objectId) && objectId.Contains(linkedObject.Id);
		}

		/// <summary>
		/// Same test as the sync version, run over the async id map; ConfigureAwait(false) lets the
		/// rest of the method run without the captured context.
		/// </summary>
		public async ValueTask<bool> ReferenceObjectIsContainsAsync(ReferenceObject linkedObject, CancellationToken token = default (CancellationToken))
		{
			if ( linkedObject == null )
				throw new ArgumentNullException(nameof(linkedObject));
			return (await GetAnyReferenceLink().GetLinkedObjectsIdAsync(token)
				.ConfigureAwait(false)).TryGetValue(linkedObject.Reference.Id, out var objectId) && objectId.Contains(linkedObject.Id);
		}

		/// <summary>
		/// Two-step lookup: the relation must exist in the class, and it must be found among the
		/// object's any-reference links. Each step throws an ArgumentException that names the
		/// relation key.
		/// </summary>
		private Model.References.Links.AnyReferenceLink GetAnyReferenceLink()
		{
			Model.Structure.ParameterGroup parameterGroup = Class.FindRelation(RelationKeys.AnyReferenceLink) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, RelationKeys.AnyReferenceLink), nameof (RelationKeys.AnyReferenceLink));
			return Links.AnyReference.Find(parameterGroup) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, RelationKeys.AnyReferenceLink), nameof (RelationKeys.AnyReferenceLink));
		}
	}

	/// <summary>
	/// Session object that reads the fields keyed in the inherited FieldKeys and the single links
	/// keyed in RelationKeys.
	/// </summary>
	public class WorkSessionReferenceObject : WorkSessionElementReferenceObject
	{
		internal WorkSessionReferenceObject(CadWorkSessionsReference reference) : base(reference)
		{
		}

		public ByteArrayParameter StructureSettings
		{
			get
			{
				return (ByteArrayParameter)this[FieldKeys.StructureSettings];
			}
		}

		public ByteArrayParameter CadSettings
		{
			get
			{
				return (ByteArrayParameter)this[FieldKeys.CadSettings];
			}
		}

		public Int32Parameter ActionCloseInCAD
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.ActionCloseInCAD];
			}
		}

		public StringParameter MethodBeforeGetStructure
		{
			get
			{
				return (StringParameter)this[FieldKeys.MethodBeforeGetStructure];
			}
		}

		public ReferenceObject SessionFile
		{
			get
			{
				return GetObject(RelationKeys.SessionFile);
			}
			set
			{
				SetLinkedObject(RelationKeys.SessionFile, value);
			}
		}

		public ReferenceObject Context
		{
			get
			{
				return GetObject(RelationKeys.Context);
			}
			set
			{
				SetLinkedObject(RelationKeys.Context, value);
			}
		}

		/// <summary>
		/// Hard cast, so a linked object of another type throws InvalidCastException, whereas the
		/// Macro getter below yields null.
		/// </summary>
		public Model.References.DataModels.DataModelReferenceObject DataModel
		{
			get
			{
				return (Model.References.DataModels.DataModelReferenceObject)GetObject(RelationKeys.DataModel);
			}
			set
			{
				SetLinkedObject(RelationKeys.DataModel, value);
			}
		}

		public Macro Macro
		{
			get
			{
				return GetObject(RelationKeys.Macro) as Macro;
			}
			set
			{
				SetLinkedObject(RelationKeys.Macro, value);
			}
		}
		
		/// <summary>
		/// Получение параметров открытия сессии.
		/// Если объект ещё не сохранён, то значения параметра могут быть неактуальны.
		/// </summary>
		public WorkSessionOpenParameters GetSessionOpenParameters()
		{
			// The ?. on the cast gives null when the parameter is missing, and null and empty
			// bytes both mean no parameters.
			var parameterValue = ( (ByteArrayParameter)this[ FieldKeys.SessionOpenParameters ] )?.GetByteArray();
			
			return 
				( parameterValue == null ) || ( parameterValue.Length == 0 )
					? null
					: System.Text.Json.JsonSerializer.Deserialize<WorkSessionOpenParameters>(parameterValue);
		}

		/// <summary>
		/// Установка параметров открытия сессии.
		/// Параметры сохраняются непосредственно в параметр.
		/// </summary>
		public void SetSessionOpenParameters(WorkSessionOpenParameters value)
		{
			// For example, one path with ObjectId 5 and PathToParent [1, 2] is stored as
			// {"ParentPaths":[{"ObjectId":5,"PathToParent":[1,2]}]}. Passing null clears the
			// stored value.
			var parameterValue =
				value == null
					? null
					: System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value);
			
			( (ByteArrayParameter)this[ FieldKeys.SessionOpenParameters ] ).Value = parameterValue;
		}
	}

	//класс, задающий параметры открывания сессии
	public class WorkSessionOpenParameters
	{
		//кроме основной сессии(Session<>Context),создаются полные копии сессий, но в параметрах структурирования-только ID объекта 
		//+ путь к родителям(Session<>Context)
		//по нему сессию найдём в defaultsession
		public List<WorkSessionObjectPath> ParentPaths { get; set; } = new List<WorkSessionObjectPath>();
	}


	/// <summary>
	/// One entry of ParentPaths: an object id with a list of ids. The list starts empty, so JSON
	/// without PathToParent reads back as an empty list, not null.
	/// </summary>
	public class WorkSessionObjectPath
	{
		public int ObjectId { get; set; }

		public List<int> PathToParent { get; set; } = new List<int>();
	}
}
