/*
 * Defines an assignment's comment list as a reference, and its comment object with Caption and
 * Text fields. The assignment's Comments relation key is this reference's id. The reference has no
 * public constructor, so instances come only from the nested factory, built from a master
 * parameter group.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Список комментариев задания. Коды свои для этой сборки (UUID версии 5 от имени поля).
	/// </summary>
	public class CommentLinkReference : SpecialReference<CommentLinkReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("cc95fc4e-c7fe-51b9-a913-ffd758052ba6");

		private CommentLinkReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// The class is ignored, so every object of any class is a comment with Caption and Text.
		/// </summary>
		protected override CommentLinkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new CommentLinkReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<CommentLinkReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override CommentLinkReference CreateReference(ParameterGroup masterGroup)
			{
				return new CommentLinkReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// This list has no class tree of its own.
				return null;
			}
		}
	}

	/// <summary>
	/// Комментарий задания.
	/// </summary>
	public class CommentLinkReferenceObject : SpecialReferenceObject<CommentLinkReference>
	{
		public static class FieldKeys
		{
			public static readonly Guid Caption = new Guid("eb54d1ed-9ebc-5601-af14-f1b573c89309");
			public static readonly Guid Text = new Guid("77947252-b4ba-566f-872b-8617aa956652");
		}

		internal CommentLinkReferenceObject(CommentLinkReference reference) : base(reference)
		{
		}

		/// <summary>
		/// The cast needs the Caption field to be a string parameter; any other parameter type
		/// throws InvalidCastException.
		/// </summary>
		public StringParameter Caption => (StringParameter)this[FieldKeys.Caption];

		public StringParameter Text => (StringParameter)this[FieldKeys.Text];
	}
}
