/*
 * Describes a stage scheme: a keyed, named set of stages and the transitions between them.
 * ReplaceImported registers the scheme key with the import context and clears its Id. It then
 * remaps each stage and transition through the same context, and those calls throw when a stage Id
 * maps to 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
	[DataContract]
	public class Scheme
	{
		/// <summary>
		/// Both lists start empty rather than null because ReplaceImported calls ForEach on them.
		/// </summary>
		public Scheme()
		{
			Name = String.Empty;
			Comment = String.Empty;
			Stages = new List<SchemeStage>();
			Transitions = new List<Transition>();
		}

		/// <summary>
		/// Идентификатор схемы.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		/// <summary>
		/// Имя схемы.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual String Name { get; set; }

		/// <summary>
		/// Комментарий к схеме.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual String Comment { get; set; }

		/// <summary>
		/// Стадии, входящие в схему.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual List<SchemeStage> Stages { get; set; }

		/// <summary>
		/// Схемы переходов.
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual List<Transition> Transitions { get; set; }

		public void ReplaceImported( IImportContext context )
		{
			// Registration comes first, while the key still carries the Id it arrived with.
			context.RegisterExistingImportedObject( Key, ImportedObjectType.Scheme );
			Key.Id = 0;
			Stages.ForEach( s => s.ReplaceImported( context ) );
			Transitions.ForEach( t => t.ReplaceImported( context ) );
		}
	}
}
