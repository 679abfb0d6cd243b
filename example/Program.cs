using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using sldxps;

namespace SwHost
{
    /// <summary>
    /// Plays the host: registers the add-in as the COM registration tool does, or loads it into the
    /// stand-in host and saves each model as its output through the Save As dialog.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// register | unregister | MODEL OUTPUT [MODEL OUTPUT ...]
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "register")
            {
                SwAddin.RegisterFunction(typeof(SwAddin));
                Console.WriteLine("registered " + typeof(SwAddin).FullName);
                return;
            }
            if (args.Length == 1 && args[0] == "unregister")
            {
                SwAddin.UnregisterFunction(typeof(SwAddin));
                Console.WriteLine("unregistered " + typeof(SwAddin).FullName);
                return;
            }
            SldWorks swApp = new SldWorks();
            SwAddin addin = new SwAddin();
            addin.ConnectToSW(swApp, 1);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                ModelDoc2 model = swApp.OpenDoc(args[i]);
                string output = args[i + 1];
                Console.WriteLine(output + ": " + (!swApp.SaveAs(output) ? "no Save As entry for it" : File.Exists(output) ? "saved" : "not written"));
                swApp.CloseDoc(model);
            }
            addin.DisconnectFromSW();
        }
    }
}
