/*
 * Represents one table record, with a name and HTML markup stored as string parameters, and makes
 * the name unique before saving. OnSaving loads the reference's objects and collects every other
 * table's name. It gets the next name from UniqueNameService with '_' as separator, replaces
 * spaces with underscores and writes the result back into Name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;


using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.Common.Services;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyElements.Tables
{
    public class TablesReferenceObject : SpecialReferenceObject<TablesReference>
    {
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("a4ab75ba-8cc3-4120-bb25-ad17594b3a63");  //Имя объекта
            public static readonly Guid HtmlMarkup = new Guid("83505e85-fa4e-4f24-b8d4-31031feb4c5d");
        }

        internal TablesReferenceObject(TablesReference reference) : base(reference)
        {
            
        }

        public new TablesType Class
        {
            get
            {
                return (TablesType)base.Class;
            }
        }

        public new StringParameter Name
        {
            get
            {
                return (StringParameter)base[FieldKeys.Name];
            }
        }

        public StringParameter HtmlMarkup
        {
            get
            {
                return (StringParameter)base[FieldKeys.HtmlMarkup];
            }
        }

        protected override bool OnSaving()
        {
            // Load runs before the change check, so it happens on every save.
            Reference.Objects.Load();

            // Unchanged records keep their name and go straight to the base save.
            if (!IsAdded && !IsModified)
            {
                return base.OnSaving();
            }

            var name = Name.Value;

            if (String.IsNullOrEmpty(name))
            {
                // A null or empty name falls back to a localized resource text.
                name = Strings.Texts.TechnologyTable;
            }

            var tables = Reference.Objects.OfType<TablesReferenceObject>();
            var uniqueNameService = new UniqueNameService();
            var занятыеИмена = new List<String>();

            foreach (var table in tables)
            {
                // Skips this record by Guid so that its own stored name is not counted as taken.
                if (table.Guid == Guid)
                {
                    continue;
                }

                занятыеИмена.Add(table.Name.GetString());
            }

            name = uniqueNameService.GetNext(занятыеИмена, name, '_');
            // For example, a returned "Table 2" is stored as "Table_2". Uniqueness was checked
            // before this replacement.
            name = name.Replace(' ', '_');

            Name.Value = name;

            return base.OnSaving();
        }
    }
}
