using System;
using System.IO;
using System.IO.Compression;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace sldxps
{
    /// <summary>
    /// Base of the handlers that hook one open document's events for the add-in.
    /// </summary>
    public class DocumentEventHandler
    {
        protected ModelDoc2 document;
        protected SwAddin userAddin;

        public DocumentEventHandler(ModelDoc2 modDoc, SwAddin addin)
        {
            this.document = modDoc;
            this.userAddin = addin;
        }

        /// <summary>
        /// Hooks a DocView on each of the document's model views.
        /// </summary>
        /// <returns></returns>
        public virtual bool AttachEventHandlers()
        {
            ModelView mView = (ModelView)this.document.GetFirstModelView();
            while (mView != null)
            {
                DocView dView = new DocView(this.userAddin, mView, this);
                mView.DestroyNotify2 += dView.OnDestroy;
                mView.RepaintNotify += dView.OnRepaint;
                mView = (ModelView)mView.GetNext();
            }
            return true;
        }

        /// <summary>
        /// Removes the document from the add-in's table of open documents.
        /// </summary>
        /// <returns></returns>
        public virtual bool DetachEventHandlers()
        {
            this.userAddin.DetachModelEventHandler(this.document);
            return true;
        }

        /// <summary>
        /// After a save under the lightweight (XPS) extension, exports the classic file beside it, packs
        /// that file into the saved package and deletes it.
        /// </summary>
        /// <param name="docType"></param>
        /// <param name="docFilename"></param>
        /// <param name="lightweightExt"></param>
        /// <param name="classicExt"></param>
        public void FileSavePost(int docType, string docFilename, string lightweightExt, string classicExt)
        {
            if (!docFilename.EndsWith(lightweightExt, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            string classicFilename = Path.ChangeExtension(docFilename, classicExt);
            this.document.SaveAs3(classicFilename, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)(swSaveAsOptions_e.swSaveAsOptions_Silent | swSaveAsOptions_e.swSaveAsOptions_Copy));
            using (ZipArchive package = ZipFile.Open(docFilename, ZipArchiveMode.Update))
            {
                package.CreateEntryFromFile(classicFilename, Path.GetFileName(classicFilename));
            }
            File.Delete(classicFilename);
        }
    }
}
