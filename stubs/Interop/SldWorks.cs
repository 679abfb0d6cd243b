// Stand-in for the CAD host's application object: the calls that the add-in makes, and the user's part
// (open, Save As, close) that the example and the tests play. The host program itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// The application as the add-in sees it.
    /// </summary>
    public interface ISldWorks
    {
        object ActiveDoc { get; }
        object GetFirstDocument();
        bool SetAddinCallbackInfo(int ModuleHandle, object AddinCallbacks, int Cookie);
        bool AddFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType);
        bool RemoveFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType);
        void SendMsgToUser(string Message);
    }

    /// <summary>
    /// The application with its events and the open documents.
    /// </summary>
    public class SldWorks : ISldWorks
    {
        /// <summary>
        /// The Save As entries that add-ins offer, as the host's dialog lists them.
        /// </summary>
        public readonly List<(string Method, string Description, string Extension, int DocType)> SaveAsItems = new List<(string, string, string, int)>();

        internal readonly List<ModelDoc2> documents = new List<ModelDoc2>();
        private object callbacks;

        public event Func<int> ActiveDocChangeNotify;
        public event Func<string, string, int> DocumentLoadNotify2;
        public event Func<object, int, string, int> FileNewNotify2;
        public event Func<int> ActiveModelDocChangeNotify;

        public object ActiveDoc { get; private set; }

        public object GetFirstDocument()
        {
            return this.documents.Count > 0 ? this.documents[0] : null;
        }

        public bool SetAddinCallbackInfo(int ModuleHandle, object AddinCallbacks, int Cookie)
        {
            this.callbacks = AddinCallbacks;
            return true;
        }

        public bool AddFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType)
        {
            this.SaveAsItems.Add((MethodName, Description, Extension, DocumentType));
            return true;
        }

        public bool RemoveFileSaveAsItem2(int Cookie, string MethodName, string Description, string Extension, int DocumentType)
        {
            return this.SaveAsItems.Remove((MethodName, Description, Extension, DocumentType));
        }

        public void SendMsgToUser(string Message)
        {
            Console.WriteLine(Message);
        }

        /// <summary>
        /// Opens a model file, its type from the extension, and makes it the active document.
        /// </summary>
        public ModelDoc2 OpenDoc(string path)
        {
            int type = Array.IndexOf(new[] { ".sldprt", ".sldasm", ".slddrw" }, Path.GetExtension(path).ToLowerInvariant()) + 1;
            ModelDoc2 doc = type == 1 ? new PartDoc() : type == 2 ? new AssemblyDoc() : type == 3 ? (ModelDoc2)new DrawingDoc() : new ModelDoc2();
            doc.host = this;
            doc.path = path;
            doc.type = type;
            this.documents.Add(doc);
            this.DocumentLoadNotify2?.Invoke(doc.GetTitle(), path);
            this.ActiveDoc = doc;
            this.ActiveDocChangeNotify?.Invoke();
            return doc;
        }

        /// <summary>
        /// Saves the active document as the Save As dialog does: through the entry offered for its type
        /// whose extension the name has. False where there is no such entry.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            ModelDoc2 doc = (ModelDoc2)this.ActiveDoc;
            foreach ((string Method, string Description, string Extension, int DocType) item in this.SaveAsItems)
            {
                if (item.DocType == doc.GetType() && fileName.EndsWith("." + item.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    this.callbacks.GetType().GetMethod(item.Method).Invoke(this.callbacks, new object[] { fileName });
                    if (File.Exists(fileName))
                    {
                        doc.SavePost(fileName);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Closes a document; where it was active, another open one becomes active.
        /// </summary>
        public void CloseDoc(ModelDoc2 doc)
        {
            doc.Close();
            this.documents.Remove(doc);
            if (this.ActiveDoc == doc)
            {
                this.ActiveDoc = this.documents.Count > 0 ? this.documents[this.documents.Count - 1] : null;
                if (this.ActiveDoc != null)
                {
                    this.ActiveDocChangeNotify?.Invoke();
                }
            }
        }
    }
}
