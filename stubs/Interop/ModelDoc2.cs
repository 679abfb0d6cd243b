// Stand-in for the CAD host's documents, their kinds and their views. A model is any file; printing writes
// what the XPS printer would, in its plainest form, and the classic export is a copy of the model's file.
using System;
using System.IO;
using System.IO.Compression;
using System.Security;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// An open document.
    /// </summary>
    public class ModelDoc2
    {
        internal SldWorks host;
        internal string path;
        internal int type;
        private readonly ModelView view = new ModelView();

        public event Func<int> DestroyNotify;
        public event Func<int, string, int> FileSavePostNotify;

        public string Printer { get; set; }

        public ModelDocExtension Extension
        {
            get { return new ModelDocExtension { document = this }; }
        }

        public new int GetType()
        {
            return this.type;
        }

        public string GetTitle()
        {
            return Path.GetFileName(this.path);
        }

        public object GetNext()
        {
            int next = this.host.documents.IndexOf(this) + 1;
            return next < this.host.documents.Count ? this.host.documents[next] : null;
        }

        public object GetFirstModelView()
        {
            return this.view;
        }

        public int SaveAs3(string NewName, int Version, int Options)
        {
            File.Copy(this.path, NewName, true);
            return 0;
        }

        internal void SavePost(string fileName)
        {
            this.FileSavePostNotify?.Invoke(this.type, fileName);
        }

        internal void Close()
        {
            this.view.Destroy();
            this.DestroyNotify?.Invoke();
        }
    }

    public class PartDoc : ModelDoc2
    {
    }

    public class AssemblyDoc : ModelDoc2
    {
    }

    public class DrawingDoc : ModelDoc2
    {
    }

    /// <summary>
    /// A document's further calls: printing.
    /// </summary>
    public class ModelDocExtension
    {
        internal ModelDoc2 document;

        /// <summary>
        /// Prints the document to a file: an XPS package with one page that names the document.
        /// </summary>
        public void PrintOut2(object PageArray, int Copies, bool Collate, string Printer, string PrintFileName)
        {
            using (ZipArchive package = new ZipArchive(File.Create(PrintFileName), ZipArchiveMode.Create))
            using (StreamWriter page = new StreamWriter(package.CreateEntry("Documents/1/Pages/1.fpage").Open()))
            {
                page.Write("<FixedPage><Glyphs UnicodeString=\"" + SecurityElement.Escape(this.document.GetTitle()) + "\" /></FixedPage>");
            }
        }
    }

    public interface IModelView
    {
    }

    /// <summary>
    /// A document's view; each document has one.
    /// </summary>
    public class ModelView : IModelView
    {
        public event Func<int, int> DestroyNotify2;
        public event Func<int, int> RepaintNotify;

        public object GetNext()
        {
            return null;
        }

        internal void Destroy()
        {
            this.DestroyNotify2?.Invoke(0);
        }
    }
}
