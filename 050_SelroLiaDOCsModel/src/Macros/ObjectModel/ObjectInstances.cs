/*
 * Wraps reference object instances for macros in an English-named type and a Russian-named twin
 * that share one base. Both ask the MacroContext for an existing wrapper before building a new
 * one. Each converts to and from the plain-object wrapper of its language. Each exposes the
 * instance's source object and hierarchy link as wrappers of that language.
 */
using System.Runtime.Remoting;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public class ObjectInstanceAccessor : ObjectAccessor, IProxyValue
	{
		/// <summary>
		/// Narrows with as, so this yields null when the wrapped object is not a
		/// ReferenceObjectInstance; the members below dereference it without checking.
		/// </summary>
		internal ReferenceObjectInstance Object => base.Object as ReferenceObjectInstance;

		protected ObjectInstanceAccessor(ReferenceObjectInstance objectInstance, MacroContext context)
			: base(objectInstance, context)
		{
		}

		protected ObjectInstanceAccessor(ObjectAccessor source)
			: base(source)
		{
		}

		[Info(Language.EN, "Source Object")]
		public RefObj SourceObject => RefObj.CreateInstance(Object.ReferenceObject, Context);

		[Info(Language.EN, "Source Hierarchy Link")]
		public HierarchyLink SourceHierarchyLink => ObjectModel.HierarchyLink.CreateInstance(Object.ComplexHierarchyLink, Context);

		/// <summary>
		/// Holds the same data as SourceObject, in the Russian-named wrapper; Key ties it to the
		/// English member.
		/// </summary>
		[Info(Language.RU, "Исходный объект", Key="SourceObject")]
		public Объект ИсходныйОбъект => Объект.CreateInstance(Object.ReferenceObject, Context);

		[Info(Language.RU, "Исходное подключение", Key = "SourceHierarchyLink")]
		public Подключение ИсходноеПодключение => Подключение.CreateInstance(Object.ComplexHierarchyLink, Context);

		public override string ToString()
		{
			return Object.ReferenceObject.ToString();
		}

		object IProxyValue.GetRealValue()
		{
			// Gives callers that unwrap proxy values the raw instance, not this accessor.
			return Object;
		}
		/// <summary>
		/// Under .NET Remoting, a null lifetime service gives an infinite lease, so a remote proxy
		/// does not lapse when a lease times out.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		internal delegate T CreateObjectInstanceDelegate<T>(ReferenceObjectInstance objectInstance, MacroContext context) where T : ObjectInstanceAccessor;
	}

	[TypeInfo(Language.EN)]
    public class RefObjInstance : ObjectInstanceAccessor
	{
		private RefObjInstance(ObjectAccessor source)
			: base(source)
		{
		}

		private RefObjInstance(ReferenceObjectInstance @object, MacroContext context)
			: base(@object, context)
		{
		}

		public static RefObjInstance CreateInstance(ReferenceObjectInstance @object, MacroContext context)
		{
			// A null instance gives a null wrapper without touching the context.
			if (@object == null)
				return null;

			// A wrapper the context already holds for this instance is returned first; a new one
			// is built only on a miss.
			return context.GetObjectFromContext<RefObjInstance>(@object) ?? new RefObjInstance(@object, context);
		}

		private static RefObjInstance CreateInstance(ObjectAccessor source, MacroContext context)
		{
			return context.GetObjectFromContext<RefObjInstance>(source) ?? new RefObjInstance(source);
		}

		/// <summary>
		/// Null stays null; otherwise CastTo gets a test that the wrapped object is a
		/// ReferenceObjectInstance and the private factory that builds from the source accessor.
		/// </summary>
		public static explicit operator RefObjInstance(RefObj @object)
		{
			return @object?.CastTo<RefObjInstance>(
					obj => obj is ReferenceObjectInstance,
					CreateInstance);
		}

		/// <summary>
		/// Converting back goes through RefObj.CreateInstance, so the context is consulted again.
		/// </summary>
		public static implicit operator RefObj(RefObjInstance @object)
		{
			return @object?.CastFrom<RefObj>(RefObj.CreateInstance);
		}
	}

	[TypeInfo(Language.RU, "Экземпляр объекта", Key = "RefObjInstance")]
    public class ЭкземплярОбъекта : ObjectInstanceAccessor
    {
		private ЭкземплярОбъекта(ObjectAccessor source)
			: base(source)
		{
		}

		private ЭкземплярОбъекта(ReferenceObjectInstance @object, MacroContext context)
			: base(@object, context)
		{
		}

		public static ЭкземплярОбъекта CreateInstance(ReferenceObjectInstance @object, MacroContext context)
		{
			if (@object == null)
				return null;

			return context.GetObjectFromContext<ЭкземплярОбъекта>(@object) ?? new ЭкземплярОбъекта(@object, context);
		}

		private static ЭкземплярОбъекта CreateInstance(ObjectAccessor source, MacroContext context)
		{
			return context.GetObjectFromContext<ЭкземплярОбъекта>(source) ?? new ЭкземплярОбъекта(source);
		}

		/// <summary>
		/// Mirrors the English cast, with the Russian-named types.
		/// </summary>
		public static explicit operator ЭкземплярОбъекта(Объект @object)
		{
			return @object?.CastTo<ЭкземплярОбъекта>(
					obj => obj is ReferenceObjectInstance,
					CreateInstance);
		}

		public static implicit operator Объект(ЭкземплярОбъекта @object)
		{
			return @object?.CastFrom<Объект>(Объект.CreateInstance);
		}
	}
}
