using System;

namespace SelroLia.DOCs.Model.Internal.Classes
{
    /// <summary>
    /// Identifiers of built-in system classes, grouped by area. A top-level class with no access
    /// modifier is internal, so only this assembly can use it. Guid is a struct and cannot be
    /// const, so each value is a static readonly field that is parsed once, when the class is first
    /// used.
    /// </summary>
    static class SystemClasses
    {
        /// <summary>
        /// Class identifiers for user-structure items: groups, organizational units, users, roles
        /// and production units. Guid parsing ignores letter case, so the mix of upper- and
        /// lower-case literals has no effect on the values.
        /// </summary>
        public static class Users
        {
            /// <summary>
            /// Группа
            /// </summary>
            public static readonly Guid Group = new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669");

            /// <summary>
            /// Группа, представляющая отказоустойчивую группу в Active Directory
            /// </summary>
            public static readonly Guid ActiveDirectoryGroup = new Guid("bef4c01d-ff28-47d1-92c2-53d8e96a2287");

            /// <summary>
            /// Подразделение
            /// </summary>
            public static readonly Guid Subdivision = new Guid("9ED09A3B-8A54-403A-81A8-E9A182231DA2");

            /// <summary>
            /// Предприятие
            /// </summary>
            public static readonly Guid Enterprise = new Guid("7651339D-1B4D-4885-A8F4-8AD54D07236C");

            /// <summary>
            /// Отдел
            /// </summary>
            public static readonly Guid Division = new Guid("1DAD31C3-E89E-403F-9454-EE70FC1347C7");

            /// <summary>
            /// Пользователь
            /// </summary>
            public static readonly Guid User = new Guid("E280763E-CE5A-4754-9A18-DD17554B0FFD");

            /// <summary>
            /// Сотрудник
            /// </summary>
            public static readonly Guid Employee = new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8");

            /// <summary>
            /// Пользователь в изъятии (отключено право входа в систему)
            /// </summary>
            public static readonly Guid DisconnectedUser = new Guid("43BCAFC5-9F4F-48EF-ACB2-2C0177AD1A7C");

            /// <summary>
            /// Внешний пользователь
            /// </summary>
            public static readonly Guid OutsideUser = new Guid("0CD9D71D-E1E3-490A-87D4-526BAD216B21");

            /// <summary>
            /// Пользователь с объявленными правами и полномочиями администратора сервера
            /// </summary>
            public static readonly Guid Administrator = new Guid("0BC8A939-2914-4E79-9621-3E03C39B9C31");

            /// <summary>
            /// Этап производства
            /// </summary>
            public static readonly Guid Post = new Guid("EA7C8581-C329-48BC-9E54-9BECDCCC5AE7");

            /// <summary>
            /// Основные производство
            /// </summary>
            public static readonly Guid ProductionUnit = new Guid("C2FB14B6-58A5-43E2-953E-A41166BFF848");

            /// <summary>
            /// Цех
            /// </summary>
            public static readonly Guid Shop = new Guid("05ACA34A-0E80-4E38-8367-7D7BCBF66E69");

            /// <summary>
            /// Участок
            /// </summary>
            public static readonly Guid Area = new Guid("6F16140A-6BAA-4A11-B612-597DF1098094");

            /// <summary>
            /// Рабочее место
            /// </summary>
            public static readonly Guid Workplace = new Guid("D549DDF8-A900-4B76-9838-8B395089BC5B");

            /// <summary>
            /// Рабочий центр
            /// </summary>
            public static readonly Guid Workcenter = new Guid("497fe4ae-812a-4646-a10e-c22ddd3679f0");

            /// <summary>
            /// Class identifier for a workflow role. It is a separate value from Role below.
            /// </summary>
            public static readonly Guid WorkflowRole = new Guid("04491feb-d219-4ca1-8fb5-72982c9e0a47");

            /// <summary>
            /// Роль
            /// </summary>
            public static readonly Guid Role = new Guid("197ea2cb-9538-45b2-a639-8b8c9831a855");
        }

        /// <summary>
        /// Identifiers of workspace item classes: folders, shortcuts and the desktop. Unlike Users,
        /// this is not a static class, but it holds only static fields, so it is read through the
        /// type name.
        /// </summary>
        public class WorkingAreaClasses
        {
            /// <summary>
            /// Папка в рабочей области
            /// </summary>
            public static readonly Guid Folder = new Guid("c7ab1677-a601-49c8-8bb2-f921f2ef90c6");

            /// <summary>
            /// Ярлык в рабочей области
            /// </summary>
            public static readonly Guid Shortcut = new Guid("d31a3c5f-7356-4b62-93e7-177d47848fb5");

            /// <summary>
            /// Рабочий стол
            /// </summary>
            public static readonly Guid Desktop = new Guid("3d244db8-08db-40f9-9126-6d9a5de96551");
        }
    }
}
