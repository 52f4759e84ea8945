/*
 * Defines the classifier of the IncompleteConfiguration table: IncompleteConfigurationTypes is the
 * class tree that builds an IncompleteConfigurationType for each class it is asked for and exposes
 * the root type through its fixed key, and each IncompleteConfigurationType can check whether it
 * inherits from that root.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	/// <summary>Класс для объекта классификатора IncompleteConfiguration</summary>
	public class IncompleteConfigurationType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal IncompleteConfigurationType(IncompleteConfigurationTypes owner)
			: base(owner)
		{
		}

		/// <summary>Классификатор</summary>
		public new IncompleteConfigurationTypes Classes
		{
			get { return (IncompleteConfigurationTypes)base.Classes; }
		}

		/// <summary>Является ли тип типом IncompleteConfiguration</summary>
		public bool IsIncompleteConfiguration
		{
			// Delegates to IsInherit with the root key from IncompleteConfigurationTypes.Keys.
			get { return IsInherit(IncompleteConfigurationTypes.Keys.IncompleteConfiguration); }
		}
	}

	/// <summary>Базовый класс для классификатора IncompleteConfiguration</summary>
	public class IncompleteConfigurationTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<IncompleteConfigurationType>
	{
		public class Keys
		{
			/// <summary>
			/// Root class key, used both by the IncompleteConfiguration property lookup and by
			/// IsIncompleteConfiguration.
			/// </summary>
			public static readonly Guid IncompleteConfiguration = new Guid("be99dc18-2e7a-49e0-8493-78e392477489"); // IncompleteConfiguration
		}

		internal IncompleteConfigurationTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>Тип IncompleteConfiguration</summary>
		public IncompleteConfigurationType IncompleteConfiguration
		{
			get { return Find(Keys.IncompleteConfiguration); }
		}

		/// <summary>
		/// classGuid is ignored: every class in the tree becomes a plain
		/// IncompleteConfigurationType.
		/// </summary>
		protected override IncompleteConfigurationType CreateClassObject(Guid classGuid)
		{
			return new IncompleteConfigurationType(this);
		}
	}
}
