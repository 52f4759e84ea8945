/*
 * Registers the default mapping rows for one legacy group identified by the fixed GUID
 * 5759A3BA-11FA-418F-9407-78AF48BDFBB2. That GUID fills all three key slots of the group, the
 * group slots of each parameter row and both group slots of each class row. The group is inserted
 * first so its PK can be attached to the seven parameter rows. Those rows and the three class rows
 * are each written only when the corresponding Created flag is set.
 */
using SelroLia.DOCs.Common;
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.LegacyMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    class TechnologicalAddParameters : LegacyGroups
    {
        /// <summary>
        /// Both constructors only forward their argument to the base class.
        /// </summary>
        public TechnologicalAddParameters( DatabaseGateway database )
            : base( database )
        {

        }

        public TechnologicalAddParameters( DatabaseSession DestinationDatabaseSession )
            : base( DestinationDatabaseSession )
        {

        }

        public override void CreateDefaults()
        {
            // The local variable shares the class's name; its PK is passed to every parameter row
            // below.
            LegacyGroups.LegacyGroup TechnologicalAddParameters = this.Insert(new LegacyGroups.LegacyGroup(
                new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), 0, SourceImport.intoExisting));

            if (legacyParameters.Created)
            {
                // The first six parameter rows use intoExisting and the last uses skipAndHide; all
                // of them pass 0, 0 as the final integers.
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("C5182E81-DBBE-4E9C-9431-2D6667DB5E30"), new Guid("C5182E81-DBBE-4E9C-9431-2D6667DB5E30"), 
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("49ABEE0D-A9DE-4EB6-BD85-60749329190D"), new Guid("49ABEE0D-A9DE-4EB6-BD85-60749329190D"), 
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                // Guid parsing ignores case, so the upper- and lower-case strings here produce
                // equal values, just as in the rows that repeat one string.
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("58CC3724-4E21-4CF2-9AA1-EE7BB638CEAB"), new Guid("58cc3724-4e21-4cf2-9aa1-ee7bb638ceab"), 
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("86FB8D51-00B1-4640-B45D-67B6EA612DEF"), new Guid("86fb8d51-00b1-4640-b45d-67b6ea612def"), 
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                // The only parameter row in this group whose two GUIDs differ.
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("42FDC7CD-727B-45D8-99AA-5686CBE5E968"), new Guid("e267eeb6-f357-484c-82ea-4382cb99a00f"),
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("2BE9AD0F-F5F5-4DD1-9792-F10773704FFB"), new Guid("2BE9AD0F-F5F5-4DD1-9792-F10773704FFB"),
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("F39A3637-367F-401E-89E0-A1AF64C76AC0"), new Guid("F39A3637-367F-401E-89E0-A1AF64C76AC0"),
                    new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), TechnologicalAddParameters.PK, SourceImport.skipAndHide, 0, 0);
            }

            if (legacyClasses.Created)
            {
                // Class rows use SourceImport.auto with final values 1, 2 and 3. Their first GUIDs
                // are the same three values that open the class lists of the other groups in this
                // folder.
                legacyClasses.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("c2ec8ec1-836c-4720-b4c8-8b62b27f84ef"), new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), SourceImport.auto, 1);
                // This row and the next map different first GUIDs onto the same d9b76bd9 value.
                legacyClasses.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("d9b76bd9-fbc8-49c4-abfe-db1634ef8f41"), new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), SourceImport.auto, 2);
                legacyClasses.Insert(new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("d9b76bd9-fbc8-49c4-abfe-db1634ef8f41"), new Guid("5759A3BA-11FA-418F-9407-78AF48BDFBB2"), SourceImport.auto, 3);
            }
        }
    }
}
