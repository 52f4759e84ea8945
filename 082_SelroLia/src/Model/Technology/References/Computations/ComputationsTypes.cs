using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.References.Computations
{
    /// <summary> Описывает библиотеку вычислений.
    /// <para> Cодержит ссылки
    /// <see cref="Keys">
    /// на системные группы
    /// </see>
    /// библиотеки вычислений
    /// </para>  </summary>
	public class ComputationsTypes : SpecialClassTree<ComputationsType>
	{
        ///<summary> Ключи классов </summary>
		public class Keys
		{
            /// <summary> Группа "Папка" </summary>
            public static readonly Guid Folder = new Guid("fe411bc1-f664-4d18-b3c0-9ce581a8ef8c");
            /// <summary> Группа "Вычисления" </summary>
            public static readonly Guid Computation = new Guid("bca97582-7b31-497d-be17-b64eb8f9de1d");

            /// <summary> Группа "Вычисления для технологических шагов" </summary>
            public static readonly Guid StepComputation = new Guid("e5a2377f-0a9a-4aca-b72b-fa39c160abaa");
            /// <summary> Группа "Вычисления для технологических процессов" </summary>
            public static readonly Guid ProcessComputation = new Guid("bed7cb77-2b9d-4ddb-bf9f-a7fe47529c3f");

            /// <summary> Группа "Вычисления для операций" </summary>
            public static readonly Guid OperationComputation = new Guid("510D5C20-2F89-47D0-BCCD-9EAC770F4081");
            /// <summary> Группа "Расчет для обработки" </summary>
            public static readonly Guid CommonComputation = new Guid("43c4bdc6-515c-4ce3-94e9-cf1dc12b9189");
            /// <summary> Группа "Подбор оборудования" </summary>
            public static readonly Guid EquipmentSelection = new Guid("5666c555-644a-4979-bd0d-51dc907bf8a8");
            /// <summary> Группа "Расчет припуска" </summary>
            public static readonly Guid AllowanceComputation = new Guid("9face7c1-1c67-4f09-b208-f43ffeadf04c");
            /// <summary> Группа "Перерасчет" </summary>
            public static readonly Guid Recomputation = new Guid("955f16dd-cd4e-4736-957c-494d7b8c5b16");
            /// <summary> Группа "Подбор нового оборудования" </summary>
            public static readonly Guid NewEquipmentComputation = new Guid("EDB6CCB4-1E6A-49BE-BB65-56F588EB6C29");
            /// <summary> Группа "Подбор оборудования для детали" </summary>
            public static readonly Guid PieceSelectComputation = new Guid("77291ca9-9af6-4af9-b909-89ca312139fb");

			/// <summary>
			/// The keys must match the group Guids in the scheme; the properties below find classes
			/// by them.
			/// </summary>
			public Keys()
			{
			}
		}

		internal ComputationsTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// Each property returns the group for its key, or nothing when the scheme lacks that
		/// group.
		/// </summary>
		public ComputationsType Folder { get { return Find( Keys.Folder ); } }
		public ComputationsType Computation { get { return Find( Keys.Computation ); } }
		public ComputationsType StepComputation { get { return Find( Keys.StepComputation ); } }
		public ComputationsType ProcessComputation { get { return Find( Keys.ProcessComputation ); } }
		public ComputationsType OperationComputation { get { return Find( Keys.OperationComputation ); } }
		public ComputationsType CommonComputation { get { return Find( Keys.CommonComputation ); } }
		public ComputationsType EquipmentSelection { get { return Find( Keys.EquipmentSelection ); } }
		public ComputationsType AllowanceComputation { get { return Find( Keys.AllowanceComputation ); } }
		public ComputationsType Recomputation { get { return Find( Keys.Recomputation ); } }
		public ComputationsType NewEquipmentComputation { get { return Find( Keys.NewEquipmentComputation ); } }
		public ComputationsType PieceSelectComputation { get { return Find( Keys.PieceSelectComputation ); } }

		/// <summary>
		/// One type is created for every class, with the group told apart by the Is flags.
		/// </summary>
		protected override ComputationsType CreateClassObject( Guid classGuid )
		{
			return new ComputationsType( this );
		}
	}
}
