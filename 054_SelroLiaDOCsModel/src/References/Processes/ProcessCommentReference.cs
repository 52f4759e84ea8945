/*
 * Models process comments as a nested reference. The nested Factory builds the
 * ProcessCommentReference and its ProcessCommentTypes tree from one master parameter group, and
 * the reference makes a ProcessCommentReferenceObject for each ProcessCommentType class. Each item
 * carries its text in a field and its author in a stored link. The private reference constructor
 * leaves the factory as the only creator of the reference.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Комментарии процесса (связь ProcessReferenceObject.Relations.Comments).
	/// </summary>
	public class ProcessCommentReference : SpecialReference<ProcessCommentReferenceObject>
	{
		private ProcessCommentReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// The cast throws InvalidCastException if the base class tree is not a
		/// ProcessCommentTypes.
		/// </summary>
		public new ProcessCommentTypes Classes => (ProcessCommentTypes)base.Classes;

		protected override ProcessCommentReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any other class gives null, so no item is made for it.
			return classObject is ProcessCommentType ? new ProcessCommentReferenceObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<ProcessCommentReference, ProcessCommentTypes>
		{
			internal Factory()
			{
			}

			public override ProcessCommentReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProcessCommentReference( masterGroup );
			}

			public override ProcessCommentTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProcessCommentTypes( masterGroup );
			}
		}
	}

	/// <summary>
	/// Комментарий процесса: текст и его автор.
	/// </summary>
	public class ProcessCommentReferenceObject : SpecialReferenceObject<ProcessCommentReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Текст комментария.
			/// </summary>
			public static readonly Guid Text = new Guid( "b5b5b0fa-c385-54f4-aa14-75101c217204" );
		}

		public static class RelationKeys
		{
			/// <summary>
			/// Автор комментария.
			/// </summary>
			public static readonly Guid User = new Guid( "ca11f0dd-ba9f-5e7f-8220-6fb1a6a2f6c4" );
		}

		internal ProcessCommentReferenceObject( ProcessCommentReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// Casts the parameter stored under FieldKeys.Text; the cast throws InvalidCastException if
		/// that parameter is not a StringParameter.
		/// </summary>
		public StringParameter Text => (StringParameter)ParameterValues[ FieldKeys.Text ];

		/// <summary>
		/// Author of the comment, kept in the stored link keyed by RelationKeys.User; reading and
		/// writing both go through the link extension methods.
		/// </summary>
		public User StorageUser
		{
			get { return this.GetStorageLinkedObject<User>( RelationKeys.User ); }
			set { this.SetStorageLinkedObject( RelationKeys.User, value, true ); }
		}
	}

	/// <summary>
	/// Класс комментария процесса.
	/// </summary>
	public class ProcessCommentType : ClassObject
	{
		internal ProcessCommentType( ProcessCommentTypes owner )
			: base( owner )
		{
		}
	}

	/// <summary>
	/// Дерево классов комментариев процесса.
	/// </summary>
	public class ProcessCommentTypes : SpecialClassTree<ProcessCommentType>
	{
		internal ProcessCommentTypes( ParameterGroup group )
			: base( group )
		{
		}

		protected override ProcessCommentType CreateClassObject( Guid classGuid )
		{
			// classGuid is ignored, so every class GUID yields a plain ProcessCommentType.
			return new ProcessCommentType( this );
		}
	}
}
