/*
 * Base for factories that build special Reference and ClassTree subclasses for a master
 * ParameterGroup and adjust how they load and filter. The internal constructor limits subclasses
 * to this assembly. Virtual hooks supply defaults: not static, load master-group parameters unless
 * the link is one-to-one, no special filter, no events, and no reserved types.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model
{
	public abstract class SpecialReferenceFactory
	{
		public abstract Type ReferenceType { get; }

		public abstract Type ClassTreeType { get; }

		internal SpecialReferenceFactory()
		{
		}

		internal abstract Reference CreateReferenceInstance(ParameterGroup masterGroup);

		internal abstract ClassTree CreateClassTreeInstance(ParameterGroup masterGroup);

		public virtual Boolean IsStatic => false;

		public virtual void LoadRequiredParameters(LoadSettings settings, Boolean oneToOneLink)
		{
			// For a one-to-one link the master-group parameters are not added.
			if (!oneToOneLink)
				settings.AddMasterGroupParameters();
		}

		public virtual Filter GetSpecialFilter(SpecialFilterArgs args)
		{
			// Null means the reference applies no special filter.
			return null;
		}

		protected internal virtual IEnumerable<SpecialReferenceEvent> GetSpecialEvents() => Array.Empty<SpecialReferenceEvent>();

		/// <summary>
		/// Возвращает список зарезервированных типов объектов (определяемых Guid), для которых специальная ссылки может быть созданна, но для которых создание должно быть запрещено (скрыто). 
		/// </summary>
		protected internal virtual HashSet<Guid> GetReservedTypesOfSpecialReferenceObjects() => new HashSet<Guid>();
	}
}
