/*
 * Maps parameter metadata to an integer id: system parameters use their negated system type, so
 * system type 3 gives -3, and others keep their own Id.
 */
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Expressions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities
{
	internal static class EntityParameterManager
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetParameterId(this ParameterInfo parameterInfo)
		{
			return parameterInfo.IsSystem ? -(int)parameterInfo.SystemType : parameterInfo.Id;
		}
	}
}
