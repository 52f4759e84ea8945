/*
 * Defines the conversion format reference. A nested factory builds the reference and its
 * ConversionFormatTypes class tree from a parameter group. The public constructor opens the
 * reference on a server connection under ReferenceId, and CreateReferenceObjectForClass maps
 * classes to ConversionFormatReferenceObject.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat
{
	/// <summary>
	/// Справочник "Форматы для конвертации"
	/// </summary>
	public class ConversionFormatReference : SpecialReference<ConversionFormatReferenceObject>
	{
        /// <summary>
        /// Мини-фабрика справочника "Форматы для конвертации".
        /// </summary>
		public class Factory : SpecialReferenceFactory<ConversionFormatReference, ConversionFormatTypes>
        {
			/// <summary>
			/// Internal, so only this assembly can create the factory.
			/// </summary>
			internal Factory()
            {
            }

            /// <summary>
            /// Создает новый объект ConversionFormatReference
            /// </summary>
            /// <param name="masterGroup">Группа, содержащая ссылку</param>
            /// <returns></returns>
			public override ConversionFormatReference CreateReference(ParameterGroup masterGroup)
			{
				return new ConversionFormatReference(masterGroup);
			}

            /// <summary>
            /// Создает новый объект ConversionFormatTypes
            /// </summary>
            /// <param name="masterGroup">Группа, содержащая ссылку</param>
            /// <returns></returns>
			public override ConversionFormatTypes CreateClassTree(ParameterGroup masterGroup)
            {
			    return new ConversionFormatTypes(masterGroup);
            }
        }

		public ConversionFormatReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ConversionFormatReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Fixed Guid that the connection constructor passes to the base class.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("e22c48f1-0823-4567-9280-b705e7572645");

		/// <summary>
		/// Классификатор справочника.
		/// </summary>
		public new ConversionFormatTypes Classes
		{
			// Hides the base property with the narrower tree type; the cast throws
			// InvalidCastException if the base classifier is another tree.
			get { return (ConversionFormatTypes) base.Classes; }
		}
		
        protected override ConversionFormatReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Any class other than ConversionFormatType yields null, and every
            // ConversionFormatType gets the same plain object type.
            if (!(classObject is ConversionFormatType))
            {
                return null;
            }
		    return new ConversionFormatReferenceObject(this);
        }
	}
}
