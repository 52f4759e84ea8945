/*
 * Seeds the conversion defaults for the BomSections group. CreateDefaults first adds one group
 * record. Then, depending on the Created flags of the inherited legacyParameters and legacyClasses
 * tables, it adds parameter and class mappings tied to that group. Finally it loads a
 * LegacyObjects list for the destination database and appends a fixed set of object rows to it.
 * Every record uses SystemParameterGroups.BomSections as its group key, so the group, parameter,
 * class and object entries line up through that shared value and through the group's PK. The group
 * must be inserted first, because the parameter rows need its PK.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DB = SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Relies entirely on the inherited LegacyGroups machinery: it declares no fields of its own
    /// and only supplies the BomSections defaults by overriding CreateDefaults.
    /// </summary>
    class LD_BomSections : LegacyGroups
    {
        /// <summary>
        /// Builds the converter against a DatabaseGateway; all setup is left to the LegacyGroups
        /// base constructor.
        /// </summary>
        public LD_BomSections(SelroLia.DOCs.Database.DatabaseGateway database) : base(database)
        { }

        /// <summary>
        /// Same as the gateway constructor but takes an existing DatabaseSession, again handled
        /// wholly by the base constructor.
        /// </summary>
        public LD_BomSections(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession)
        { }
        
        /// <summary>
        /// Перевод старого инсталла на 15.0. \ Таблица: BomSections.\
        /// </summary>
        public override void CreateDefaults()
        {
            //
            // Создаем группу: Разделы спецификации
            //
            LegacyGroups.LegacyGroup group = Insert(new LegacyGroups.LegacyGroup(SystemParameterGroups.BomSections, SystemParameterGroups.BomSections, SystemParameterGroups.BomSections, 0, SourceImport.intoExisting));

            // Parameter and class mappings are written only when legacyParameters reports Created;
            // otherwise the method skips straight to the object rows. group.PK, returned by the
            // group Insert just above, is what ties each parameter row to the group, so that
            // Insert must stay before this block.
            if (legacyParameters.Created)
            {
                //
                // Настройки перевода
                //
                legacyParameters.Insert(SystemParameterGroups.BomSections, new Guid("BB292C4A-AE05-4C71-9C48-BFA3ED0DBDED"), new Guid("BB292C4A-AE05-4C71-9C48-BFA3ED0DBDED"), SystemParameterGroups.BomSections, group.PK, SourceImport.intoExisting, 0, 0);
                // As in the row above, the same Guid fills both the second and third arguments,
                // and the three parameter rows differ only in that Guid; the trailing zeros and
                // intoExisting are identical across all three.
                legacyParameters.Insert(SystemParameterGroups.BomSections, new Guid("F769BBBE-9B88-4224-A2C5-2A55D0B9570F"), new Guid("F769BBBE-9B88-4224-A2C5-2A55D0B9570F"), SystemParameterGroups.BomSections, group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(SystemParameterGroups.BomSections, new Guid("69F9952E-5458-4368-B700-2818B3A2F896"), new Guid("69F9952E-5458-4368-B700-2818B3A2F896"), SystemParameterGroups.BomSections, group.PK, SourceImport.intoExisting, 0, 0);
                
                // The class mapping sits inside the parameter check, so it is written only when
                // both legacyParameters and legacyClasses report Created. It uses
                // SourceImport.auto, unlike the intoExisting passed by the group, parameter and
                // object rows.
                if (legacyClasses.Created)
                {
                    //
                    // Данные группы соответсвуют классу "Разделы спецификации"
                    //
                    legacyClasses.Insert(SystemParameterGroups.BomSections, SystemParameterGroups.BomSections, new Guid("4A4E030D-D0C5-45E4-B802-BAA4E30FCFD9"), SystemParameterGroups.BomSections, SourceImport.auto, 0);
                }
            }

            //
            // Создаем объекты группы: Разделы спецификации
            //
            LegacyObjects legacyObjectsData = new LegacyObjects(Destinationdatabase, SystemParameterGroups.BomSections, SystemParameterGroups.BomSections);
            // The list is loaded once, before the first Insert. Any new object rows should be
            // added after this call, so that every Insert works on the loaded list rather than an
            // empty one.
            legacyObjectsData.Load();            
            // Each row passes a fixed first Guid, the group key twice, a number, a second Guid,
            // SourceImport.intoExisting and a final number. In every row but one, the final number
            // repeats the third argument, as with 1 and 1 here, so a new row should follow that
            // pattern unless it is meant to differ like the 56/8603 entry further down.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("30A3B977-D764-454C-A40F-F7EC70F710A6"), SystemParameterGroups.BomSections, 1, SystemParameterGroups.BomSections, new Guid("E3C7435A-8AA1-4C20-B54C-C2243A973177"), SourceImport.intoExisting, 1));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("9C1BA89B-FFD4-42D6-928B-527E8487A390"), SystemParameterGroups.BomSections, 2, SystemParameterGroups.BomSections, new Guid("4BB283D7-9F54-43BD-9066-CCCAE295A00F"), SourceImport.intoExisting, 2));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("3CB73D0C-0FED-4138-969D-A26A5C31FA21"), SystemParameterGroups.BomSections, 3, SystemParameterGroups.BomSections, new Guid("E7CC4C75-099A-4FE0-81A3-7B4B81AFFF54"), SourceImport.intoExisting, 3));
            // The numbers are not contiguous. After 1 to 3 the list jumps to 50 to 57, then to 100
            // and 101, 500 to 503, 701 to 710, and 800 to 809 with 802 absent. Rows are kept in
            // ascending number order.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("D17C1E84-1E50-474A-9E14-646CF8825B03"), SystemParameterGroups.BomSections, 50, SystemParameterGroups.BomSections, new Guid("9DE4D137-277A-40B2-A078-D0085AA40613"), SourceImport.intoExisting, 50));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("4EE6F79C-4E5E-4B08-A75E-F095D9ED73A0"), SystemParameterGroups.BomSections, 51, SystemParameterGroups.BomSections, new Guid("974A7553-D981-4B5B-9F58-2A8682B11DB6"), SourceImport.intoExisting, 51));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("A3D82DC1-C07A-425F-B7A5-9A2605DB7101"), SystemParameterGroups.BomSections, 52, SystemParameterGroups.BomSections, new Guid("14FA2C15-400C-4F0A-B0F6-8CB40D61ECEE"), SourceImport.intoExisting, 52));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("9070FB8B-1A0C-4C3B-8357-FF9F420A64CB"), SystemParameterGroups.BomSections, 53, SystemParameterGroups.BomSections, new Guid("32C798C5-A3E4-47B5-9DCD-1011CCACEAF7"), SourceImport.intoExisting, 53));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("4F00218F-4914-4EA2-8834-86EE80A95F3A"), SystemParameterGroups.BomSections, 54, SystemParameterGroups.BomSections, new Guid("DA319607-9862-474B-BFD7-44523FBE7ABA"), SourceImport.intoExisting, 54));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("DA9525C8-7475-41BD-A4DB-506C29C9FC61"), SystemParameterGroups.BomSections, 55, SystemParameterGroups.BomSections, new Guid("05261D67-E7BE-48C4-B492-52EE98EBFD54"), SourceImport.intoExisting, 55));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("D67DE639-DD93-47FC-A6D8-95E3038AD671"), SystemParameterGroups.BomSections, 56, SystemParameterGroups.BomSections, new Guid("0E0A4239-859C-4B3B-9CB5-852A140BA090"), SourceImport.intoExisting, 56));
            // Repeats the first Guid and the number 56 of the row above, differing only in its
            // second Guid and in a final argument of 8603 instead of 56. Number 56 therefore
            // appears with two different second Guids.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("D67DE639-DD93-47FC-A6D8-95E3038AD671"), SystemParameterGroups.BomSections, 56, SystemParameterGroups.BomSections, new Guid("5132D628-E4D0-44F9-B0EB-C2ACDBAE4356"), SourceImport.intoExisting, 8603));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("4B7FAAD4-477B-4793-8B92-F96AA3F703A3"), SystemParameterGroups.BomSections, 57, SystemParameterGroups.BomSections, new Guid("65541D65-F2B1-431E-9333-968CA5E21E99"), SourceImport.intoExisting, 57));
            // The 100 block holds just two rows, 100 and 101, both following the usual pattern of
            // a final argument equal to the number.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("C9FFDF8F-67F9-48A0-94C9-B07E5AB5E6AF"), SystemParameterGroups.BomSections, 100, SystemParameterGroups.BomSections, new Guid("54B0356C-F93E-4385-9BA1-AFB14FBA4520"), SourceImport.intoExisting, 100));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("DD08E971-F5DB-4DE2-9FA8-A735BDB2CFD7"), SystemParameterGroups.BomSections, 101, SystemParameterGroups.BomSections, new Guid("B228D770-009F-43A6-B20C-DE34752B6782"), SourceImport.intoExisting, 101));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("CFF0F3EA-CF1C-40A9-93FA-9E7119C5A28D"), SystemParameterGroups.BomSections, 500, SystemParameterGroups.BomSections, new Guid("47BCA001-9458-4D27-B8A6-0AF9953B20A9"), SourceImport.intoExisting, 500));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("1BB73DB2-71B5-4585-BD67-6185C0BB86E0"), SystemParameterGroups.BomSections, 501, SystemParameterGroups.BomSections, new Guid("4BF527CE-01FF-4544-B46C-187EFB9BD37F"), SourceImport.intoExisting, 501));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("EA2C5D1C-08F7-4CB4-9D2F-8F674FFDB70E"), SystemParameterGroups.BomSections, 502, SystemParameterGroups.BomSections, new Guid("B4371BB8-0D61-48CB-92B3-C403DF586D85"), SourceImport.intoExisting, 502));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("CAC90454-C9E9-4796-8F88-79D27B9A2A75"), SystemParameterGroups.BomSections, 503, SystemParameterGroups.BomSections, new Guid("B866D405-0E6E-41A4-94AD-AC3B4C088FD6"), SourceImport.intoExisting, 503));
            // The 700 block runs without gaps from 701 to 710, ten rows in all, and has no row for
            // 700 itself.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("3392DCCB-015E-4CC0-AFC1-345226D0F000"), SystemParameterGroups.BomSections, 701, SystemParameterGroups.BomSections, new Guid("A1650824-792E-478D-A275-539E08441AF8"), SourceImport.intoExisting, 701));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("6DF0E448-CA93-435D-A4A0-94D6057D9EB9"), SystemParameterGroups.BomSections, 702, SystemParameterGroups.BomSections, new Guid("FDE6EF6F-B248-49DF-920B-B0A7C36B69E4"), SourceImport.intoExisting, 702));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("F66DAA91-632B-494A-BE66-354B727F3A23"), SystemParameterGroups.BomSections, 703, SystemParameterGroups.BomSections, new Guid("34161664-1B0F-4F16-B4C5-0C87881D2E8B"), SourceImport.intoExisting, 703));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("E99EE13F-E638-4E1F-B942-65BBE114C6AD"), SystemParameterGroups.BomSections, 704, SystemParameterGroups.BomSections, new Guid("A3869198-FDFD-4FDD-AE27-461E10F58661"), SourceImport.intoExisting, 704));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("9C041CA6-9C5C-4905-AC6F-53A287D1B334"), SystemParameterGroups.BomSections, 705, SystemParameterGroups.BomSections, new Guid("BA201B05-6923-4358-9F7D-378D9621BE97"), SourceImport.intoExisting, 705));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("7485EBE5-905C-45DB-B651-E77F2F89C6F4"), SystemParameterGroups.BomSections, 706, SystemParameterGroups.BomSections, new Guid("C898FBDE-C178-45EA-A2B2-C931CC20DB0E"), SourceImport.intoExisting, 706));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("9DFEF121-8D8D-4727-AD34-110487377CA5"), SystemParameterGroups.BomSections, 707, SystemParameterGroups.BomSections, new Guid("8E6BD135-EE6F-4A3D-9F76-3BC2E3DD706E"), SourceImport.intoExisting, 707));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("58C57EA9-6B85-4685-A472-576B49AA8F91"), SystemParameterGroups.BomSections, 708, SystemParameterGroups.BomSections, new Guid("240A823D-A54F-4B99-99F2-A365A2A148AD"), SourceImport.intoExisting, 708));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("AA73712F-975A-4CDC-8E5F-A126938E4F1E"), SystemParameterGroups.BomSections, 709, SystemParameterGroups.BomSections, new Guid("C32C6702-7737-4A79-AF83-8200FDAF0209"), SourceImport.intoExisting, 709));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("3E930C36-E5FF-4B60-BA8F-171BAB608AE0"), SystemParameterGroups.BomSections, 710, SystemParameterGroups.BomSections, new Guid("59F0E08B-D0D1-4C6D-A79C-FB265C8D88E8"), SourceImport.intoExisting, 710));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("BAF01568-B781-4DAA-BD07-4D85925C1524"), SystemParameterGroups.BomSections, 800, SystemParameterGroups.BomSections, new Guid("5A7AA83E-DAFE-48A5-B85C-D5F254E931EB"), SourceImport.intoExisting, 800));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("93C08734-3CA7-4ED5-A87A-20EFAB295A15"), SystemParameterGroups.BomSections, 801, SystemParameterGroups.BomSections, new Guid("80449D21-2AE8-41F3-BB6A-F2BEEB3D67FA"), SourceImport.intoExisting, 801));
            // There is no row for 802; the sequence goes from 801 straight to 803.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("EA7EE320-024E-47D1-A37E-22E055E3D4E0"), SystemParameterGroups.BomSections, 803, SystemParameterGroups.BomSections, new Guid("4DC036FB-7085-4A01-A594-929B2B922E99"), SourceImport.intoExisting, 803));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("D7F5613D-6C06-4562-89A5-B34E530670EF"), SystemParameterGroups.BomSections, 804, SystemParameterGroups.BomSections, new Guid("0991BEEE-53A0-43FF-BA5C-D7EC5767F892"), SourceImport.intoExisting, 804));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("A18208F6-81A7-4AC2-A74E-5C105B92FF9F"), SystemParameterGroups.BomSections, 805, SystemParameterGroups.BomSections, new Guid("FB67F024-1CB0-46C6-87AF-142022249537"), SourceImport.intoExisting, 805));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("1F4B5AA5-9B9A-48D0-9054-76B374CC195D"), SystemParameterGroups.BomSections, 806, SystemParameterGroups.BomSections, new Guid("D435B000-3562-4660-A78A-6C3246440B81"), SourceImport.intoExisting, 806));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("5DA5EC52-2B51-448E-B138-48F27CD148E2"), SystemParameterGroups.BomSections, 807, SystemParameterGroups.BomSections, new Guid("C3BF4587-90A3-4DA8-9A48-A0F0CA13A6F9"), SourceImport.intoExisting, 807));
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("820A89AB-5445-4348-907C-D537F40E1B3D"), SystemParameterGroups.BomSections, 808, SystemParameterGroups.BomSections, new Guid("45AA1630-238B-4F63-AC18-3ECDD6816737"), SourceImport.intoExisting, 808));
            // Last of the 37 object rows. Two of them share number 56, so 36 distinct numbers are
            // covered in all.
            legacyObjectsData.Insert(new LegacyObjects.LegacyObject(new Guid("5AACF074-F30F-4A5E-8012-AECAF63865C4"), SystemParameterGroups.BomSections, 809, SystemParameterGroups.BomSections, new Guid("0E430B21-7E11-4899-B12C-C3983B2C0F94"), SourceImport.intoExisting, 809));
        }
    }
}
