/*
 * Makes a SolidWorks add-in that adds an XPS entry to Save As and prints the active document to
 * the XPS printer. COM registration writes or deletes a registry key for the add-in under the
 * SolidWorks version. ConnectToSW keeps the application handle and registers this object for
 * callbacks. It then hooks the application events, plus one handler per open document kept in
 * openDocs. OnDocChange keeps the Save As entry matched to the active document's type, recorded in
 * curdoctype. The entry's callback, SaveAsXPS, trims the file name, checks for the XPS printer and
 * prints to the file; DisconnectFromSW removes the entry and hooks and releases the application.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using SolidWorksTools;
using System.Drawing.Printing;

namespace sldxps
{
    [Guid("b5ad3cd9-179d-4054-82fe-d51e4cafa09a")]
    [ComVisible(true)]
    [SwAddin
    (
        Description = "SolidWorks XML Paper Specification Driver",
        Title = "SOLIDWORKS XPS Driver 2026",
        LoadAtStartup = true
    )]
    [ProgId("SwXPS.SwAddin.34")]
    public partial class SwAddin : ISwAddin
    {
        #region Private Members

        /// <summary>
        /// Set in ConnectToSW and cleared in DisconnectFromSW; every Save As, printing and
        /// document-walking call goes through it.
        /// </summary>
        private ISldWorks iSwApp;
        /// <summary>
        /// Cookie passed to ConnectToSW; the callback registration and every Save As entry are tied
        /// to it.
        /// </summary>
        private int addinID;
        /// <summary>
        /// Document type whose Save As entry is currently added; it starts at 0, which matches no
        /// case, so a removal before any change falls to the part entry.
        /// </summary>
        private int curdoctype;

        /// <summary>
        /// Maps each ModelDoc2 to the DocumentEventHandler attached to it, so no document gets a
        /// second handler.
        /// </summary>
        private Hashtable openDocs;

        /// <summary>
        /// Same application object as iSwApp, cast to the class type that exposes the application
        /// events.
        /// </summary>
        private SldWorks SwEventPtr = null;

        /// <summary>
        /// Default printer found by GetPrinterNames; PrintToXPS puts it back on the document after
        /// printing.
        /// </summary>
        private string defaultprinterName;
        /// <summary>
        /// Must equal an installed printer name exactly for GetPrinterNames to report the XPS
        /// printer as present.
        /// </summary>
        private const string xpsPrinterName = "Microsoft XPS Document Writer";
        /// <summary>
        /// Only ever set to true by GetPrinterNames and never cleared, so once found it stays true.
        /// </summary>
        private bool bXPSPresent;
        #endregion

        #region Properties

        public ISldWorks SwApp
        {
            get { return this.iSwApp; }
        }

        #endregion

        #region SolidWorks Registration

        /// <summary>
        /// Runs at COM registration. It takes the SwAddin attribute's description and title and
        /// writes them under a SolidWorks add-ins key named by this type's GUID, in upper case and
        /// braces.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            #region Get Custom Attribute: SwAddinAttribute
            SwAddinAttribute SWattr = null;
            foreach (Attribute attr in typeof(SwAddin).GetCustomAttributes(false))
            {
                if (attr is SwAddinAttribute)
                {
                    SWattr = attr as SwAddinAttribute;
                    break;
                }
            }

            #endregion

            var hklm = Registry.LocalMachine;

            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                // Maps the assembly major version to a SolidWorks year, e.g. a major version of 34
                // gives 34 - 20 + 2012 = 2026.
                int solidworksVersion = version.Major - 20 + 2012;
                string keypath = @"SOFTWARE\SolidWorks\SolidWorks " + solidworksVersion.ToString() + @"\Addins\{" + t.GUID.ToString().ToUpper() + @"}";
                using (RegistryKey rk = hklm.CreateSubKey(keypath))
                {
                    rk.SetValue(null, 0);

                    rk.SetValue("Description", SWattr.Description);
                    rk.SetValue("Title", SWattr.Title);
                }
            }
            catch (ArgumentException e)
            {
                // Only an ArgumentException is caught and written to the console; any other
                // exception leaves the registration call.
                Console.WriteLine("{0} Exception caught.", e);
            }
        }

        /// <summary>
        /// Builds the same key path as RegisterFunction and deletes the key only if it can be
        /// opened, so unregistering twice does nothing.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            var hklm = Registry.LocalMachine;
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                string guid = t.GUID.ToString().ToUpper();
                string solidworksVersion = "SolidWorks " + (version.Major - 20 + 2012).ToString();
                string keypath = @"SOFTWARE\SolidWorks\" + solidworksVersion + @"\Addins\{" + guid + @"}";
                RegistryKey rk = hklm.OpenSubKey(keypath);
                if (rk != null)
                {
                    // The key is opened only to test that it exists, and is closed before it is
                    // deleted.
                    rk.Close();
                    hklm.DeleteSubKey(keypath);
                }
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("{0} Exception caught.", e);
            }
        }

        #endregion

        #region ISwAddin Implementation

        PrintDocument printDoc = new PrintDocument();
        public SwAddin()
        {
        }

        /// <summary>
        /// Order matters: the application and cookie are stored, then this object is registered so
        /// callback names such as SaveAsXPS resolve to its methods, and openDocs is created before
        /// AttachEventHandlers reads it.
        /// </summary>
        public bool ConnectToSW(object ThisSW, int cookie)
        {
            iSwApp = (ISldWorks)ThisSW;
            addinID = cookie;

            //Setup callbacks
            iSwApp.SetAddinCallbackInfo(0, this, addinID);

            SwEventPtr = (SldWorks)iSwApp;

            openDocs = new Hashtable();

            AttachEventHandlers();

            return true;
        }

        public bool DisconnectFromSW()
        {

            // Removes the Save As entry for the last active document type while iSwApp and the
            // cookie are still valid.
            RemoveFileTypes(curdoctype);

            DetachEventHandlers();

            if (Marshal.IsComObject(iSwApp))
            {
                Marshal.ReleaseComObject(iSwApp);
            }
            iSwApp = null;
            //The addin _must_ call GC.Collect() here in order to retrieve all managed code pointers 
            GC.Collect();
            // Two collect-and-finalize passes let objects freed by finalizers in the first pass be
            // collected in the second.
            GC.WaitForPendingFinalizers();

            GC.Collect();
            GC.WaitForPendingFinalizers();


            return true;
        }

        /// <summary>
        /// Adds one Save As entry for the given type, each routed to the SaveAsXPS callback; a type
        /// with no case gets the part entry.
        /// </summary>
        public void AddFileType(int docfiletype)
        {
            switch (docfiletype)
            {
                case (int)swDocumentTypes_e.swDocPART:
                    //Add File Type To Top Level Of Save As... Menu
                    iSwApp.AddFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.eprtx)", "eprtx", (int)swDocumentTypes_e.swDocPART);
                    break;

                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    //Add File Type To Top Level Of Save As... Menu
                    iSwApp.AddFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.easmx)", "easmx", (int)swDocumentTypes_e.swDocASSEMBLY);
                    break;

                case (int)swDocumentTypes_e.swDocDRAWING:
                    //Add File Type To Top Level Of Save As... Menu
                    iSwApp.AddFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.edrwx)", "edrwx", (int)swDocumentTypes_e.swDocDRAWING);
                    break;

                default:
                    //Add File Type To Top Level Of Save As... Menu
                    iSwApp.AddFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.eprtx)", "eprtx", (int)swDocumentTypes_e.swDocPART);
                    break;
            }

        }

        /// <summary>
        /// Passes the same arguments AddFileType used for each type, so the matching entry is
        /// removed.
        /// </summary>
        public void RemoveFileTypes(int docfiletype)
        {
            switch (docfiletype)
            {
                case (int)swDocumentTypes_e.swDocPART:
                    //Remove File Type From Top Level Of Save As... Menu
                    iSwApp.RemoveFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.eprtx)", "eprtx", (int)swDocumentTypes_e.swDocPART);
                    break;

                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    //Remove File Type From Top Level Of Save As... Menu
                    iSwApp.RemoveFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.easmx)", "easmx", (int)swDocumentTypes_e.swDocASSEMBLY);
                    break;

                case (int)swDocumentTypes_e.swDocDRAWING:
                    //Remove File Type From Top Level Of Save As... Menu
                    iSwApp.RemoveFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.edrwx)", "edrwx", (int)swDocumentTypes_e.swDocDRAWING);
                    break;

                default:
                    //Remove File Type From Top Level Of Save As... Menu
                    iSwApp.RemoveFileSaveAsItem2(addinID, "SaveAsXPS", "Microsoft XML Paper Specification (*.eprtx)", "eprtx", (int)swDocumentTypes_e.swDocPART);
                    break;
            }
        }

        /// <summary>
        /// Walks the installed printers and marks the XPS printer present when its name compares
        /// equal. It records whichever printer reports itself as the default; if none does,
        /// defaultprinterName keeps its earlier value.
        /// </summary>
        public void GetPrinterNames()
        {
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; ++i)
            {
                if (xpsPrinterName.CompareTo(PrinterSettings.InstalledPrinters[i]) == 0)
                {
                    bXPSPresent = true;
                }
                // A new PrinterSettings is made for each printer only to ask whether that printer
                // is the default.
                if (new PrinterSettings { PrinterName = PrinterSettings.InstalledPrinters[i] }.IsDefaultPrinter)
                    defaultprinterName = PrinterSettings.InstalledPrinters[i];
            }
        }


        /// <summary>
        /// Callback for the Save As entry; filename is the path the user chose. It finds the
        /// extension for the active document's type, cuts off anything after it, and prints only if
        /// the XPS printer is installed.
        /// </summary>
        public void SaveAsXPS(string filename)
        {
            #region checking for file extensions
            int i;
            int docType = ((ModelDoc2)iSwApp.ActiveDoc).GetType();

            switch (docType)
            {
                case (int)swDocumentTypes_e.swDocPART:
                    // IndexOf ignores case and finds the first match, so "Part.EPRTX" matches too
                    // and keeps its own casing after the cut.
                    i = filename.IndexOf(".eprtx", StringComparison.OrdinalIgnoreCase);
                    break;
                case (int)swDocumentTypes_e.swDocASSEMBLY:
                    i = filename.IndexOf(".easmx", StringComparison.OrdinalIgnoreCase);
                    break;
                case (int)swDocumentTypes_e.swDocDRAWING:
                    i = filename.IndexOf(".edrwx", StringComparison.OrdinalIgnoreCase);
                    break;

                default:

                    i = filename.IndexOf(".eprtx", StringComparison.OrdinalIgnoreCase);
                    break;
            }


            // Cuts the name right after the 6-character extension, e.g. "a.eprtx.x" has i = 1, so
            // Substring(0, 7) gives "a.eprtx".
            filename = filename.Substring(0, i + 6);
            #endregion

            #region CHECKING IF PRINTER IS INSTALLED
            // Also refreshes defaultprinterName, which PrintToXPS needs in order to restore the
            // printer.
            GetPrinterNames();
            if (bXPSPresent == false)
            {
                iSwApp.SendMsgToUser("Microsoft XPS Viewer is not installed. Please download and install the XPS Viewer from Microsoft.");
                return;
            }
            #endregion
            PrintToXPS(filename);
        }

        /// <summary>
        /// Prints the active document to filename on the XPS printer, then gives it back the default printer.
        /// </summary>
        /// <param name="filename"></param>
        public void PrintToXPS(string filename)
        {
            // Works on the active document rather than one passed in; SaveAsXPS reads the type
            // from that same document.
            ModelDoc2 modDoc = (ModelDoc2)this.iSwApp.ActiveDoc;
            // The document's printer is switched to XPS only for this print, and set back to the
            // default afterwards so later prints go to the user's printer.
            modDoc.Printer = xpsPrinterName;
            modDoc.Extension.PrintOut2(null, 1, true, xpsPrinterName, filename);
            modDoc.Printer = this.defaultprinterName;
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Subscribes four application events; DetachSwEvents removes the same four, and both need
        /// SwEventPtr from ConnectToSW.
        /// </summary>
        public bool AttachSwEvents()
        {
            this.SwEventPtr.ActiveDocChangeNotify += this.OnDocChange;
            this.SwEventPtr.DocumentLoadNotify2 += this.OnDocLoad;
            this.SwEventPtr.FileNewNotify2 += this.OnFileNew;
            this.SwEventPtr.ActiveModelDocChangeNotify += this.OnModelChange;
            return true;
        }

        public bool DetachSwEvents()
        {
            this.SwEventPtr.ActiveDocChangeNotify -= this.OnDocChange;
            this.SwEventPtr.DocumentLoadNotify2 -= this.OnDocLoad;
            this.SwEventPtr.FileNewNotify2 -= this.OnFileNew;
            this.SwEventPtr.ActiveModelDocChangeNotify -= this.OnModelChange;
            return true;
        }

        /// <summary>
        /// Hooks the application events, then walks the open documents with GetFirstDocument and
        /// GetNext, so documents open before the add-in connected also get handlers.
        /// </summary>
        public bool AttachEventHandlers()
        {
            AttachSwEvents();
            ModelDoc2 modDoc = (ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                {
                    this.AttachModelDocEventHandler(modDoc);
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
            return true;
        }

        /// <summary>
        /// Returns false for null or for a type without a handler class. It returns true without
        /// change when the document is already tracked.
        /// </summary>
        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            if (modDoc == null)
            {
                return false;
            }
            DocumentEventHandler modDocHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                
                switch (modDoc.GetType())
                {
                    case (int)swDocumentTypes_e.swDocPART:
                        modDocHandler = new PartEventHandler(modDoc, this);
                        break;
                    case (int)swDocumentTypes_e.swDocASSEMBLY:
                        modDocHandler = new AssemblyEventHandler(modDoc, this);
                        break;
                    case (int)swDocumentTypes_e.swDocDRAWING:
                        modDocHandler = new DrawingEventHandler(modDoc, this);
                        break;

                    default:
                        return false;
                }
                
                // The handler's events are attached before it is stored, keyed by the document
                // object.
                modDocHandler.AttachEventHandlers();
                openDocs.Add(modDoc, modDocHandler);
            }

            return true;
        }

        /// <summary>
        /// Only drops the table entry; removing a key that is not there leaves the Hashtable
        /// unchanged.
        /// </summary>
        public bool DetachModelEventHandler(ModelDoc2 modDoc)
        {
            openDocs.Remove(modDoc);
            return true;
        }

        /// <summary>
        /// Keys are copied into an array first, so the loop does not enumerate openDocs while
        /// handlers may remove entries from it.
        /// </summary>
        public bool DetachEventHandlers()
        {
            DetachSwEvents();

            //Close events on all currently open docs
            DocumentEventHandler modDocHandler;
            int numKeys = openDocs.Count;
            object[] keys = new Object[numKeys];

            //Remove all document event handlers
            openDocs.Keys.CopyTo(keys, 0);
            foreach (ModelDoc2 key in keys)
            {
                modDocHandler = (DocumentEventHandler)openDocs[key];
                modDocHandler.DetachEventHandlers(); //This also removes the pair from the hash
            }
            return true;
        }

        /// <summary>
        /// Swaps the Save As entry when the active type differs from curdoctype. For example, going
        /// from a part to a drawing removes the eprtx entry and adds the edrwx one. The same type
        /// leaves the entry alone, so it is not added twice.
        /// </summary>
        public int OnDocChange()
        {
           int newDocType = ((ModelDoc2)iSwApp.ActiveDoc).GetType();
            if (curdoctype != newDocType)
            {
                RemoveFileTypes(curdoctype);
                curdoctype = newDocType;
                AddFileType(newDocType);
            }
            
            return 0;
        }

        /// <summary>
        /// Matches open documents by title against the loaded one and attaches a handler to each
        /// untracked match, so every document with that title gets one.
        /// </summary>
        public int OnDocLoad(string docTitle, string docPath)
        {
            ModelDoc2 modDoc = (ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (modDoc.GetTitle() == docTitle)
                {
                    if (!openDocs.Contains(modDoc))
                    {
                        this.AttachModelDocEventHandler(modDoc);
                    }
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 without acting; handlers are attached by OnDocLoad and AttachEventHandlers
        /// instead.
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            return 0;
        }

        public int OnModelChange()
        {
            return 0;
        }
        #endregion
    }
}
