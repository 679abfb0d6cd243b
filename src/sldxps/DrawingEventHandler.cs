/*
 * Handles the events of one SolidWorks drawing document. The constructor casts the base class's
 * document to DrawingDoc. AttachEventHandlers subscribes destroy and save-post events and then
 * chains to the base. On destroy it unhooks itself. After a save it hands the saved file name and
 * both drawing extensions to the base FileSavePost.
 */
using SldXceedZip;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO.Compression;


namespace sldxps
{
    /// <summary>
    /// Summary description for DrawingEventHandler.
    /// </summary>
    public class DrawingEventHandler : DocumentEventHandler
    {
        private DrawingDoc doc;
        
        public DrawingEventHandler(ModelDoc2 modDoc, SwAddin addin):base(modDoc, addin)
        {
            // The cast relies on the base constructor having set document first. AddFileType and
            // AttachModelDocEventHandler only create this class for drawing documents.
            this.doc = (DrawingDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            this.doc.DestroyNotify += this.OnDestroy;
            this.doc.FileSavePostNotify += this.OnFileSavePost;
            return base.AttachEventHandlers();
        }

        public override bool DetachEventHandlers()
        {
            this.doc.DestroyNotify -= this.OnDestroy;
            this.doc.FileSavePostNotify -= this.OnFileSavePost;
            return base.DetachEventHandlers();
        }
        

        // Drawing event methods
        public int OnDestroy()
        {
            // Detaching on destroy keeps the closing drawing from raising events into this
            // handler.
            this.DetachEventHandlers();
            return 0;
        }

        public int OnFileSavePost(int docType, string docFilename)
        {
            string file_ext_classic = ".edrw";
            string file_ext_lightweight = ".edrwx";
            // The lightweight extension goes before the classic one, so swapping the two arguments
            // swaps their roles in FileSavePost.
            this.FileSavePost(docType, docFilename, file_ext_lightweight, file_ext_classic);
            return 0;
        }

    }

}
