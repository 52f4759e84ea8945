/*
 * Lets a technology element act as a parameters owner: it lists those of the element's parameters
 * that implement the provider interface, and adds new ones by copying a given
 * TechnologicalParameter into the element's parameters group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.References.ParametersProvider;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	internal class ParametersOwnerAdapter : IParametersOwnerParametersProvider
	{
		private readonly TechnologyElement _parameterOwner;

		public ParametersOwnerAdapter(ReferenceObject parameterOwner)
		{
			// The cast runs before the null check, so a null argument throws ArgumentNullException
			// and an object that is not a TechnologyElement throws InvalidCastException.
			_parameterOwner = (TechnologyElement)parameterOwner ?? throw new ArgumentNullException(nameof(parameterOwner));
		}

		public IEnumerable<ITechnologicalParameterParametersProvider> Parameters
		{
			get { return _parameterOwner.Parameters.Objects.OfType<ITechnologicalParameterParametersProvider>(); }
		}

		public ITechnologicalParameterParametersProvider CreateParameter(ITechnologicalParameterParametersProvider parameter)
		{
			TechnologicalParameter technologicalParameter = parameter as TechnologicalParameter;
			if (!(parameter is TechnologicalParameter))
			{
				throw new ArgumentException(Strings.Messages.TechnologyWrongTypeMethodParameter);
			}

			// The given parameter is not attached itself; a copy is created in this owner's
			// parameters relation and that copy is returned.
			OneToManyRelation operationParametersTable = _parameterOwner.TechnologicalParametersGroup;
			ReferenceObject parameterCopy = technologicalParameter.CreateCopy(operationParametersTable as OneToManyTable);

			return (ITechnologicalParameterParametersProvider)parameterCopy;
		}
	}
}
