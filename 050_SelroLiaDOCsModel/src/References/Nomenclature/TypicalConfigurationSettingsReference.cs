/*
 * The typical configuration settings reference can be opened from a server connection by its fixed
 * group identifier, or built by its nested factory from a parameter group. Either way it makes a
 * TypicalConfigurationSettingsObject for each class, and the factory gives it no class tree.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Справочник типовых настроек конфигурации.
	/// </summary>
	public class TypicalConfigurationSettingsReference : SpecialReference<TypicalConfigurationSettingsObject>
	{
		/// <summary>
		/// Taken from the system parameter groups, so the public constructor always opens this one
		/// group.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.TypicalConfigurationSettings;

		public TypicalConfigurationSettingsReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private, so outside code builds the reference from a group only through the nested
		/// Factory.
		/// </summary>
		private TypicalConfigurationSettingsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		protected override TypicalConfigurationSettingsObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new TypicalConfigurationSettingsObject(this);
		}

		public class Factory : SpecialReferenceFactory<TypicalConfigurationSettingsReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override TypicalConfigurationSettingsReference CreateReference(ParameterGroup masterGroup)
			{
				return new TypicalConfigurationSettingsReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Типовая настройка конфигурации.
	/// </summary>
	public class TypicalConfigurationSettingsObject : SpecialReferenceObject<TypicalConfigurationSettingsReference>
	{
		internal TypicalConfigurationSettingsObject(TypicalConfigurationSettingsReference reference)
			: base(reference)
		{
		}
	}
}
