using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace sldxps
{
    /// <summary>
    /// Summary description for DocView.
    /// </summary>
    public class DocView
    {
        /// <summary>
        /// Cached from the add-in at construction, so this view keeps the same application
        /// reference the add-in held then.
        /// </summary>
        ISldWorks iSwApp;
        SwAddin userAddin;
        ModelView mView;
        /// <summary>
        /// Owning document handler, kept so this view can be tied back to the document it belongs
        /// to.
        /// </summary>
        DocumentEventHandler parent;

        /// <summary>
        /// DocView constructor.
        /// </summary>
        /// <param name="addin"></param>
        public DocView(SwAddin addin, IModelView mv, DocumentEventHandler doc)
        {
            this.userAddin = addin;
            this.mView = (ModelView)mv;
            this.iSwApp = userAddin.SwApp;
            this.parent = doc;
        }

        /// <summary>
        /// Event method for when a view is detached.
        /// </summary>
        /// <param name="destroyType"></param>
        /// <returns></returns>
        public int OnDestroy(int destroyType)
        {
            // Returning 0 lets the view close without any tracking to clean up here.
            return 0;
        }

        /// <summary>
        /// Event method when a view is redisplayed
        /// </summary>
        /// <param name="repaintType"></param>
        /// <returns></returns>
        public int OnRepaint(int repaintType)
        {
            // Nothing is redrawn by the add-in, so repaints are acknowledged with 0.
            return 0;
        }
    }
}
