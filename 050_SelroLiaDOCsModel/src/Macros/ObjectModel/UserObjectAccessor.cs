using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Объект-обёртка над пользователем для макросов.
	/// </summary>
	public abstract class UserObjectAccessor : ObjectAccessor
	{
		protected UserObjectAccessor(User user, MacroContext context)
			: base(user, context)
		{
		}

		/// <summary>
		/// Hides the base property with the user it wraps.
		/// </summary>
		internal new User Object => base.Object as User;

		internal delegate T CreateUserObjectInstanceDelegate<T>(User user, MacroContext context) where T : UserObjectAccessor;
	}

	[TypeInfo(Language.EN, "User")]
	public class UserRefObj : UserObjectAccessor
	{
		private UserRefObj(User user, MacroContext context)
			: base(user, context)
		{
		}

		/// <summary>
		/// Returns null for a null user. A wrapper already held by the context is returned as is.
		/// </summary>
		public static UserRefObj CreateInstance(User user, MacroContext context)
		{
			if (user == null)
				return null;

			return context.GetObjectFromContext<UserRefObj>(user) ?? new UserRefObj(user, context);
		}

		/// <summary>
		/// Going to the record wrapper is implicit; null maps to null.
		/// </summary>
		public static implicit operator RefObj(UserRefObj @object)
		{
			return @object?.CastFrom<RefObj>(RefObj.CreateInstance);
		}
	}

	[TypeInfo(Language.RU, "Пользователь", Key = "UserRefObj")]
	public class Пользователь : UserObjectAccessor
	{
		private Пользователь(User user, MacroContext context)
			: base(user, context)
		{
		}

		/// <summary>
		/// Russian-named twin of UserRefObj with the same null and caching rule.
		/// </summary>
		public static Пользователь CreateInstance(User user, MacroContext context)
		{
			if (user == null)
				return null;

			return context.GetObjectFromContext<Пользователь>(user) ?? new Пользователь(user, context);
		}

		public static implicit operator Объект(Пользователь @object)
		{
			return @object?.CastFrom<Объект>(Объект.CreateInstance);
		}
	}
}
