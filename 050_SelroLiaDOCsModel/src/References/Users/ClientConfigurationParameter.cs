/*
 * Gives a GUID parameter that, when unset, takes the value of the nearest ancestor whose
 * ClientConfiguration parameter is set, searching parents level by level and falling back to
 * Guid.Empty.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Users
{
	class ClientConfigurationParameter : GuidParameter
	{
		public ClientConfigurationParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		protected override Object GetValue()
		{
			if (!this.IsNull)
				return base.GetValue();

			return GetParentValue();
		}

		private Object GetParentValue()
		{
			var parents = Owner.GetReferenceObject().Parents.ToList();

			while (parents.Count != 0)
			{
				foreach (var item in parents)
				{
					var parameter = item[UserReferenceObject.Fields.ClientConfiguration] as ClientConfigurationParameter;
					if (parameter?.IsNull == false)
						return parameter.GetValue();
				}

				// Steps up one generation, so a nearer ancestor's value wins over a farther one's.
				parents = parents.SelectMany(p => p.Parents).ToList();
			}

			return Guid.Empty;
		}
	}
}
