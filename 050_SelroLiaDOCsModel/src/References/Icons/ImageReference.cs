/*
 * Defines the classes, objects and system reference that are bound to the Icons parameter group.
 * The Factory builds the reference and its class tree from a master group. The reference makes
 * objects only for classes of its own tree, and each object reads its name, icon and image through
 * fixed field keys.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Icons
{
	/// <summary>
	/// Класс объектов справочника "Иконки".
	/// </summary>
	public class ImageReferenceType : ClassObject
	{
		internal ImageReferenceType(ImageReferenceTypes owner) : base(owner)
		{
		}

		public new ImageReferenceTypes Classes => (ImageReferenceTypes)base.Classes;
	}

	public class ImageReferenceTypes : SpecialClassTree<ImageReferenceType>
	{
		internal ImageReferenceTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// The class guid is not used, so every class in this tree becomes an ImageReferenceType.
		/// </summary>
		protected override ImageReferenceType CreateClassObject(Guid classGuid)
		{
			return new ImageReferenceType(this);
		}
	}

	/// <summary>
	/// Объект справочника "Иконки": иконка или изображение под именем.
	/// </summary>
	public class ImageReferenceObject : SpecialReferenceObject<ImageReference>
	{
		/// <summary>
		/// Keys of this build (no stored structure of this reference gives them): name-based
		/// identifiers.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Name = new Guid("be7cd896-e6a4-5bc7-96a7-8241dedab077");
			public static readonly Guid Icon = new Guid("897cd5a0-b40d-513e-b38e-116e6304359f");
			public static readonly Guid Image = new Guid("56f9808b-3a8e-5aa5-ab4f-5ab1d466ff50");
		}

		internal ImageReferenceObject(ImageReference reference) : base(reference)
		{
		}

		public new ImageReferenceType Class => (ImageReferenceType)base.Class;

		/// <summary>
		/// The indexer result is cast directly, so a field that holds another parameter type throws
		/// InvalidCastException rather than giving null.
		/// </summary>
		public StringParameter Name => (StringParameter)this[Fields.Name];

		public IconParameter Icon => (IconParameter)this[Fields.Icon];

		public ImageParameter Image => (ImageParameter)this[Fields.Image];

		/// <summary>
		/// The object holds an image.
		/// </summary>
		public bool IsImage => !Image.IsEmpty;

		/// <summary>
		/// The object holds an icon.
		/// </summary>
		public bool IsIcon => !Icon.IsEmpty;

		protected override string ToStringBase()
		{
			return Name.Value;
		}
	}

	/// <summary>
	/// Системный справочник "Иконки".
	/// </summary>
	public class ImageReference : SpecialReference<ImageReferenceObject>
	{
		public class Factory : SpecialReferenceFactory<ImageReference, ImageReferenceTypes>
		{
			/// <summary>
			/// The factory type is public, but only code in this assembly can create one.
			/// </summary>
			internal Factory()
			{
			}

			public override ImageReference CreateReference(ParameterGroup masterGroup)
			{
				return new ImageReference(masterGroup);
			}

			public override ImageReferenceTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ImageReferenceTypes(masterGroup);
			}
		}

		/// <summary>
		/// This public constructor ties the reference to the Icons group through a server
		/// connection.
		/// </summary>
		public ImageReference(ServerConnection connection) : base(connection, SystemParameterGroups.Icons)
		{
		}

		/// <summary>
		/// The Factory uses this constructor to build the reference on a master group it already
		/// has.
		/// </summary>
		private ImageReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ImageReferenceTypes Classes => (ImageReferenceTypes)base.Classes;

		protected override ImageReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// A class from any other tree gives null, so objects are created only for this
			// reference's own classes.
			return classObject is ImageReferenceType ? new ImageReferenceObject(this) : null;
		}
	}
}
