/*
 * Supplies callbacks, each handed an IDataSerializerPrepareManager to call Prepare on.
 */
using System;
using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.Common.Communication
{
	public interface IClientDataRegistrator
	{
		Action<IDataSerializerPrepareManager>[] Register();
	}
}
