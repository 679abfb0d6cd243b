/*
 * Ties one open part's events to the add-in. Attaching hooks its destroy and save-post events,
 * then each view through the base class. A destroy notice unhooks them and removes the document
 * from the add-in's table.
 */
using SolidWorks.Interop.sldworks;

namespace sldxps
{
    /// <summary>
    /// Hooks part events for the add-in.
    /// </summary>
    public class PartEventHandler : DocumentEventHandler
    {
        private PartDoc doc;

        public PartEventHandler(ModelDoc2 modDoc, SwAddin addin) : base(modDoc, addin)
        {
            this.doc = (PartDoc)document;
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

        public int OnDestroy()
        {
            this.DetachEventHandlers();
            return 0;
        }

        public int OnFileSavePost(int docType, string docFilename)
        {
            // For x.eprtx this exports x.eprt beside it, packs it into x.eprtx and deletes it. Any
            // name with another extension is ignored.
            this.FileSavePost(docType, docFilename, ".eprtx", ".eprt");
            return 0;
        }
    }
}
