/*
 * Models executor comments as a nested reference. The nested Factory builds the CommentsReference
 * and its CommentTypes tree from one master parameter group, the reference turns CommentType
 * classes into CommentReferenceObject items, and each item reads its text through the Text field
 * key. The private reference constructor leaves the factory as the only way to create the
 * reference, and the internal constructors keep item and class creation inside the assembly.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
	/// <summary>
	/// Комментарии исполнителя действия процесса (связь ExecutorReferenceObject.RelationKeys.Comments).
	/// </summary>
	public class CommentsReference : SpecialReference<CommentReferenceObject>
	{
		private CommentsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// The cast throws InvalidCastException if the base class tree is not a CommentTypes.
		/// </summary>
		public new CommentTypes Classes => (CommentTypes)base.Classes;

		protected override CommentReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Classes of any other type give null, so no comment item is made for them.
			return classObject is CommentType ? new CommentReferenceObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<CommentsReference, CommentTypes>
		{
			internal Factory()
			{
			}

			public override CommentsReference CreateReference( ParameterGroup masterGroup )
			{
				return new CommentsReference( masterGroup );
			}

			public override CommentTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new CommentTypes( masterGroup );
			}
		}
	}

	/// <summary>
	/// Комментарий исполнителя.
	/// </summary>
	public class CommentReferenceObject : SpecialReferenceObject<CommentsReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Текст комментария.
			/// </summary>
			public static readonly Guid Text = new Guid( "c67f7e5d-4f12-5565-859e-c17f12408a77" );
		}

		internal CommentReferenceObject( CommentsReference reference )
			: base( reference )
		{
		}

		public StringParameter Text => (StringParameter)ParameterValues[ FieldKeys.Text ];
	}

	/// <summary>
	/// Класс комментария.
	/// </summary>
	public class CommentType : ClassObject
	{
		internal CommentType( CommentTypes owner )
			: base( owner )
		{
		}
	}

	/// <summary>
	/// Дерево классов комментариев.
	/// </summary>
	public class CommentTypes : SpecialClassTree<CommentType>
	{
		public static class Keys
		{
			/// <summary>
			/// Класс "Комментарий".
			/// </summary>
			public static readonly Guid CommentType = new Guid( "a6a251bf-0817-5ffd-b10d-471d4b1e905d" );
		}

		internal CommentTypes( ParameterGroup group )
			: base( group )
		{
		}

		protected override CommentType CreateClassObject( Guid classGuid )
		{
			// classGuid is not used, so every class, the Comment class key included, becomes a
			// plain CommentType.
			return new CommentType( this );
		}
	}
}
