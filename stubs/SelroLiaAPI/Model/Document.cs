// Stand-in for SelroLiaAPI (the CAD program's API): documents, pages and regeneration.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model
{
    public class Document
    {
        public Document(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public List<Page> Pages { get; } = new List<Page>();

        public List<Body> Bodies { get; } = new List<Body>();

        public bool IsClosed { get; private set; }

        public IEnumerable<Page> GetPages() => Pages;

        public void Regenerate(RegenerateOptions options)
        {
        }

        public void BeginChanges(string name)
        {
        }

        public void EndChanges()
        {
        }

        public void DeleteObjects(ObjectArray objects, DeleteOptions options)
        {
        }

        public void SaveAs(string fileName)
        {
            System.IO.File.WriteAllText(fileName, "grb " + FileName);
            FileName = fileName;
        }

        public void Close()
        {
            IsClosed = true;
        }
    }

    public enum PageType
    {
        Normal,
        WorkPlane,
        Dialog,
        Auxiliary,
        Text,
        BillOfMaterials,
        Circuit,
        Projection
    }

    public class Page
    {
        public Page(string name, PageType pageType)
        {
            Name = name;
            PageType = pageType;
        }

        public string Name { get; }

        public PageType PageType { get; }
    }

    public class Body
    {
    }

    public class RegenerateOptions
    {
        public bool Full { get; set; }
        public bool UpdateAllLinks { get; set; }
        public bool Projections { get; set; }
        public bool UpdateBillOfMaterials { get; set; }
        public bool UpdateDrawingViews { get; set; }
        public bool UpdateProductStructures { get; set; }
    }

    public enum ObjectType
    {
        Unknown,
        ModelImportedOper
    }

    public class ObjectArray : List<object>
    {
    }

    public class DeleteOptions
    {
    }
}
