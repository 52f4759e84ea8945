using System;
using SelroLia.DOCs.Model.Structure;

#nullable enable

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Load settings of a link of the objects being loaded (a to-one or to-many link, a hierarchy
	/// or an objects-instances group): which parameters of the linked objects to load, their own
	/// links, and how the hierarchy is followed.
	/// </summary>
	public class RelationLoadSettings : LoadSettings
	{
		/// <summary>
		/// How a hierarchy is followed when objects are loaded recursively. The directions are flags:
		/// a direction that follows children and parents holds both.
		/// </summary>
		[Flags]
		public enum RecursiveLoadDirection
		{
			/// <summary>The hierarchy is not followed.</summary>
			NotLoad = 0,
			/// <summary>All children, level by level.</summary>
			Children = 1,
			/// <summary>All parents, level by level.</summary>
			Parents = 2,
			/// <summary>All children and all parents.</summary>
			ChildrenParents = Children | Parents,
			/// <summary>The children of the first level only.</summary>
			ChildrenOneLevel = 4,
			/// <summary>The parents of the first level only.</summary>
			ParentsOneLevel = 8,

			// The same directions under the names other callers give them.
			None = NotLoad,
			Unknow = NotLoad,
			Disabled = NotLoad,
			Down = Children,
			ToChildren = Children,
			Descendant = Children,
			Backward = Children,
			Up = Parents,
			UpOnly = Parents,
			Parent = Parents,
			ToParents = Parents,
			MasterRelations = Parents,
			ChildrenAndParents = ChildrenParents,
			All = ChildrenParents,
			ToDirectChildren = ChildrenOneLevel,
		}

		private Reference? _staticReference;

		internal RelationLoadSettings(LoadSettings owner, ParameterGroup masterGroup, ParameterGroup relation, Func<int, Reference>? staticReferenceFunc)
			: base(masterGroup, false)
		{
			Owner = owner ?? throw new ArgumentNullException(nameof(owner));
			Relation = relation ?? throw new ArgumentNullException(nameof(relation));
			StaticReferenceFunc = staticReferenceFunc;
			UseConfigurationSettings = owner.UseConfigurationSettings;
			LoadBinaryParameters = owner.LoadBinaryParameters;
			// The default parameters depend on the link's kind, so they are added once the link is set.
			AddDefaultParameters();
		}

		internal override LoadSettingsType Type => LoadSettingsType.Relation;

		internal override bool IsLinkToOne => Relation.IsLinkToOne;

		/// <summary>
		/// The settings this link belongs to.
		/// </summary>
		public LoadSettings Owner { get; }

		/// <summary>
		/// The link group whose linked objects these settings load.
		/// </summary>
		public ParameterGroup Relation { get; private set; }

		/// <summary>
		/// Whether the linked objects are loaded with the owner's objects; false keeps the settings
		/// without loading them.
		/// </summary>
		public bool Load { get; set; } = true;

		/// <summary>
		/// Whether the server reports for each linked object whether it has children.
		/// </summary>
		public bool LoadHasChildren { get; set; }

		/// <summary>
		/// How the hierarchy of the linked objects is followed.
		/// </summary>
		public RecursiveLoadDirection RecursiveLoadHierarchy { get; set; }

		/// <summary>
		/// The configuration settings the linked objects are loaded with; null takes the linked
		/// reference's own.
		/// </summary>
		public ConfigurationSettings? ConfigurationSettings { get; set; }

		/// <summary>
		/// The reference the linked objects are taken from instead of a reference of their own.
		/// </summary>
		public Reference? StaticReference
		{
			get => _staticReference;
			set => _staticReference = value;
		}

		/// <summary>
		/// Gives the reference the linked objects of a reference (by its number) are taken from,
		/// where the link may lead to any reference.
		/// </summary>
		public Func<int, Reference>? StaticReferenceFunc { get; set; }

		/// <summary>
		/// Restricts the linked objects loaded to those the filter passes (a partial load of the
		/// link); null loads them all.
		/// </summary>
		public SelroLia.DOCs.Model.Search.Filter? Filter { get; set; }

		/// <summary>
		/// Whether the linked objects are loaded together with their hierarchy.
		/// </summary>
		public bool LoadHierarchy { get; set; }

		/// <summary>
		/// How the static reference is used.
		/// </summary>
		public StaticReferenceLoadSettings StaticReferenceSettings { get; set; }

		/// <summary>
		/// The static reference for the linked reference with the given number: the fixed one, or
		/// the one <see cref="StaticReferenceFunc"/> gives.
		/// </summary>
		internal Reference? GetStaticReference(int referenceId) => _staticReference ?? StaticReferenceFunc?.Invoke(referenceId);

		/// <summary>
		/// The reference <see cref="StaticReferenceFunc"/> gives for the linked reference with the
		/// given number.
		/// </summary>
		internal Reference? GetStaticReferenceByFunc(int referenceId) => StaticReferenceFunc?.Invoke(referenceId);

		/// <summary>
		/// Binds the settings to the same link of another master group (the owner's group changed).
		/// </summary>
		internal void ResetRelation(ParameterGroup relation)
		{
			Relation = relation ?? throw new ArgumentNullException(nameof(relation));

			ParameterGroup? masterGroup = relation.SlaveGroup ?? MasterGroup;
			if (masterGroup != null && masterGroup != MasterGroup)
				Reset(masterGroup);
		}

		public override string ToString() => Relation.Name + (MasterGroup != null ? " [" + MasterGroup.Name + "]" : string.Empty);
	}
}
