/*
 * Binds the navigation panel system reference to its parameter group and picks the object type for
 * each class: shortcut classes get a ShortcutObject, other panel classes a plain panel object.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	/// <summary>
	/// Справочник "Навигационная панель": папки, группы и ярлыки навигационной панели.
	/// </summary>
	public class NavigationPanelReference : SpecialReference<NavigationPanelReferenceObject>
	{
		/// <summary>
		/// Declared new because it hides a member named Factory inherited from the base reference;
		/// the internal constructor limits creation to this assembly.
		/// </summary>
		new public class Factory : SpecialReferenceFactory<NavigationPanelReference, NavigationPanelTypes>
		{
			internal Factory() { }

			public override NavigationPanelReference CreateReference(ParameterGroup masterGroup) => new NavigationPanelReference(masterGroup);

			public override NavigationPanelTypes CreateClassTree(ParameterGroup masterGroup) => new NavigationPanelTypes(masterGroup);
		}

		public static readonly Guid ReferenceId = SystemParameterGroups.NavigationPanel;

		public NavigationPanelReference(ServerConnection connection) : base(connection, ReferenceId) { }

		private NavigationPanelReference(ParameterGroup masterGroup) : base(masterGroup) { }

		public new NavigationPanelTypes Classes => (NavigationPanelTypes)base.Classes;

		/// <summary>
		/// Shortcuts get a <see cref="ShortcutObject"/>; folders and groups a plain object of the panel.
		/// </summary>
		protected override NavigationPanelReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// A class that is not a NavigationPanelType gives null, so no object is created for
			// it.
			if (!(classObject is NavigationPanelType type))
				return null;

			return type.IsShortcut
				? new ShortcutObject(this)
				: new NavigationPanelReferenceObject(this);
		}
	}
}
