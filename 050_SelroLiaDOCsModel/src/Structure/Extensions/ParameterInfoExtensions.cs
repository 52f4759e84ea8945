/*
 * Works out which types stand for a parameter, based on its SystemType. The check runs along three
 * paths: the client-side .NET type, the server-side .NET type, and the model ParameterType. The
 * same eleven system types are special-cased in each method. Any other SystemType value falls
 * through to the parameter's own Type. The three methods share no state and can be called in any
 * order.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.ViewModels;

namespace SelroLia.DOCs.Model.Structure.Extensions
{
	public static class ParameterInfoExtensions
	{
		public static Type GetRealType(this ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			// On the client, each system parameter is presented as a model object rather than a
			// raw value. The seven people- and link-like kinds share ReferenceObject, while
			// ClientView, Class, Stage and ConflictWithOriginal each get their own type.
			switch (parameterInfo.SystemType)
			{
				case SystemParameterType.ClientView:
					return typeof(ClientView);

				case SystemParameterType.Author:
				case SystemParameterType.Editor:
				case SystemParameterType.Parent:
				case SystemParameterType.Owner:
				case SystemParameterType.OnBehalfOf:
				case SystemParameterType.CredentialId:
				case SystemParameterType.MasterServer:
					return typeof(ReferenceObject);

				case SystemParameterType.Class:
					return typeof(ClassObject);

				case SystemParameterType.Stage:
					return typeof(Stage);

				case SystemParameterType.ConflictWithOriginal:
					return typeof(Common.ConflictWithOriginal);
			}

			// Reached for every SystemType not listed above, so ordinary parameters report the
			// language type of their declared ParameterType.
			return parameterInfo.Type.LanguageType;
		}

		public static Type GetRealServerType(this ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			// On the server side the same eleven system kinds are all plain ints. For example, an
			// Author parameter is ReferenceObject in GetRealType but int here.
			switch (parameterInfo.SystemType)
			{
				case SystemParameterType.ClientView:
				case SystemParameterType.Author:
				case SystemParameterType.Editor:
				case SystemParameterType.Class:
				case SystemParameterType.Parent:
				case SystemParameterType.Stage:
				case SystemParameterType.Owner:
				case SystemParameterType.OnBehalfOf:
				case SystemParameterType.CredentialId:
				case SystemParameterType.ConflictWithOriginal:
				case SystemParameterType.MasterServer:
					return typeof(int);
			}

			return parameterInfo.Type.LanguageType;
		}

		public static ParameterType GetRealParameterType(this ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			// For the same eleven system kinds there is no model ParameterType, so callers get
			// null and must handle it. Other parameters return their Type unchanged.
			switch (parameterInfo.SystemType)
			{
				case SystemParameterType.ClientView:
				case SystemParameterType.Author:
				case SystemParameterType.Editor:
				case SystemParameterType.Class:
				case SystemParameterType.Parent:
				case SystemParameterType.Stage:
				case SystemParameterType.Owner:
				case SystemParameterType.OnBehalfOf:
				case SystemParameterType.CredentialId:
				case SystemParameterType.ConflictWithOriginal:
				case SystemParameterType.MasterServer:
					return null;
			}

			return parameterInfo.Type;
		}
	}
}
