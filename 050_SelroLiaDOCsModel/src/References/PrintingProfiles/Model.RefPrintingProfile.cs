/*
 * Gives typed access to the printing-profile reference. It is opened over a server connection with
 * the fixed ReferenceId, or built from a parameter group by the nested Factory, which also builds
 * the PrintingProfileTypes class tree. Objects are created as TimeChartPrintingProfile, and only
 * for classes of type PrintingProfileType.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.BlockEditor;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
	/// <summary>
	/// Описывает ссылку на справочник 'Профили печати'.
	/// </summary>
	public class PrintingProfileReference : SpecialReference<TimeChartPrintingProfile>
	{
		#region Fields

		/// <summary>
		/// Identifier passed to the base class by the connection constructor to select this
		/// reference.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("fb851e71-1fef-45f6-9090-c4efcbacda42");

		#endregion

		#region Constructors

		public PrintingProfileReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Reached only through Factory.CreateReference, for the parameter-group path.
		/// </summary>
		private PrintingProfileReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Если указанный класс не соответствует назначению типизированной ссылки, метод должен вернуть null
		/// </summary>
		/// <param name="classObject">Класс, для объекта которого создается справочный объект</param>
		protected override TimeChartPrintingProfile CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any class that is not a PrintingProfileType yields null instead of an object.
			PrintingProfileType tclass = classObject as PrintingProfileType;
			if (tclass == null)
				return null;

			return new TimeChartPrintingProfile(this);
		}

		#endregion

		#region Properties

		public new PrintingProfileTypes Classes
		{
			// Direct cast: throws InvalidCastException if the base tree is not a
			// PrintingProfileTypes.
			get { return (PrintingProfileTypes)base.Classes; }
		}

		#endregion

		#region ReferenceFactory

		public class Factory : SpecialReferenceFactory<PrintingProfileReference, PrintingProfileTypes>
		{
			internal Factory()
			{
			}

			public override PrintingProfileReference CreateReference(ParameterGroup masterGroup)
			{
				return new PrintingProfileReference(masterGroup);
			}

			public override PrintingProfileTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new PrintingProfileTypes(masterGroup);
			}
		} 

		#endregion
	}
}
