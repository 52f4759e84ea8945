/*
 * Represents one illustration record, with typed access to its name, height and image parameters,
 * and gives the record a unique name before it is saved. OnSaving loads the owning reference's
 * objects and collects the names of every other illustration. UniqueNameService then picks the
 * next name against that list, and the result is written back into Name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Text;


using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.Common.Services;

namespace SelroLia.Model.Technology.References.TechnologyElements.Illustrations
{
    public class IllustrationsReferenceObject : SpecialReferenceObject<IllustrationsReference>
    {
        /// <summary>
        /// Holds the GUIDs of the record's parameters. Each property getter below passes one of
        /// them to the base indexer and casts the result, so a stored parameter of another type
        /// throws InvalidCastException.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("87a1cd1c-6722-42d5-9646-618b83398c12");   // имя объекта справочника
            public static readonly Guid Height = new Guid("f2af5fa0-55ce-43ac-91e5-5e8f78fe7622"); // высота объекта в миллиметрах
            public static readonly Guid Image = new Guid("c6da625d-7803-4535-953b-a9c4aaf88c34");    // поле имя файла и сам файл с именем
        }

        internal IllustrationsReferenceObject(IllustrationsReference reference) : base(reference)
        {
        }

        public new IllustrationsType Class
        {
            get
            {
                return (IllustrationsType)base.Class;
            }
        }

        public new StringParameter Name
        {
            get
            {
                return (StringParameter)base[FieldKeys.Name];
            }
        }

        public Int32Parameter Height
        {
            get
            {
                return (Int32Parameter)base[FieldKeys.Height];
            }
        }

        public ImageParameter Image
        {
            get
            {
                return (ImageParameter)base[FieldKeys.Image];
            }
        }

        protected override bool OnSaving()
        {
            // Load runs before the change check, so it happens on every save, including saves of
            // unchanged records.
            Reference.Objects.Load();

            // Only added or modified records are renamed; any other record goes straight to the
            // base save.
            if (!IsAdded && !IsModified)
            {
                return base.OnSaving();
            }

            var name = Name.Value;

            // A null or empty name falls back to a fixed default before uniquing.
            if (String.IsNullOrEmpty(name))
            {
                name = "Изображение";
            }

            var illustrations = Reference.Objects.OfType<IllustrationsReferenceObject>();
            var uniqueNameService = new UniqueNameService();
            var занятыеИмена = new List<String>();

            foreach (var illustration in illustrations)
            {
                // The record's own entry is skipped by Guid, so its current stored name is not
                // counted as taken when it is saved again.
                if (illustration.Guid == Guid)
                {
                    continue;
                }

                занятыеИмена.Add(illustration.Name.GetString());
            }

            name = uniqueNameService.GetNext(занятыеИмена, name, '_');
            // Spaces are replaced after GetNext, so a returned "Wing view" is stored as
            // "Wing_view". The clash check compared the form that still had spaces.
            name = name.Replace(' ', '_');

            Name.Value = name;

            return base.OnSaving();
        }
    }
}
