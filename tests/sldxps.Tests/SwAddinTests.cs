using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swpublished;
using Xunit;

namespace sldxps.Tests
{
    /// <summary>
    /// The add-in's jobs, run through the stand-in host as it loads the add-in, under stubs/xps-printer.
    /// </summary>
    public class SwAddinTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary folder,
        /// host and add-in.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly SldWorks swApp = new SldWorks();
        private readonly SwAddin addin = new SwAddin();

        public SwAddinTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        /// <summary>
        /// Each model's content names the model, so the packed classic copy can be matched to its
        /// source by content.
        /// </summary>
        private string Model(string name)
        {
            string path = Path.Combine(this.folder, name);
            File.WriteAllText(path, "model " + name);
            return path;
        }

        /// <summary>
        /// GetEntry returns null for a missing entry, so an absent page or classic file fails the
        /// test here.
        /// </summary>
        private static string Read(ZipArchive package, string entry)
        {
            using (StreamReader reader = new StreamReader(package.GetEntry(entry).Open()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void RegisterWritesTheAddinKeyAndUnregisterRemovesIt()
        {
            SwAddinAttribute attribute = (SwAddinAttribute)Attribute.GetCustomAttribute(typeof(SwAddin), typeof(SwAddinAttribute));
            string keypath = @"SOFTWARE\SolidWorks\SolidWorks 2026\Addins\{" + typeof(SwAddin).GUID.ToString().ToUpper() + "}";
            SwAddin.RegisterFunction(typeof(SwAddin));
            // Reads the registry's backing file on disk, with the key path lowercased and
            // backslashes turned to slashes.
            Assert.Contains(attribute.Title, File.ReadAllText(Path.Combine("/etc/mono/registry/LocalMachine", keypath.ToLower().Replace('\\', '/'), "values.xml")));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keypath))
            {
                Assert.Equal(0, key.GetValue(null));
                Assert.Equal(attribute.Description, key.GetValue("Description"));
                Assert.Equal(attribute.Title, key.GetValue("Title"));
            }
            SwAddin.UnregisterFunction(typeof(SwAddin));
            // The second call runs on a key that is already removed and must not throw.
            SwAddin.UnregisterFunction(typeof(SwAddin));
            Assert.Null(Registry.LocalMachine.OpenSubKey(keypath));
        }

        [Fact]
        public void TheSaveAsEntryFollowsTheActiveDocumentType()
        {
            this.addin.ConnectToSW(this.swApp, 1);
            this.swApp.OpenDoc(this.Model("a.sldprt"));
            Assert.Equal(new[] { "eprtx" }, this.swApp.SaveAsItems.Select(item => item.Extension));
            // Opening a second part must leave the single entry as it is rather than add another.
            this.swApp.OpenDoc(this.Model("b.sldprt"));
            Assert.Equal(new[] { "eprtx" }, this.swApp.SaveAsItems.Select(item => item.Extension));
            // Making a drawing active swaps the part entry for the drawing one. Disconnecting then
            // removes whatever is left.
            this.swApp.OpenDoc(this.Model("c.slddrw"));
            Assert.Equal(new[] { "edrwx" }, this.swApp.SaveAsItems.Select(item => item.Extension));
            this.addin.DisconnectFromSW();
            Assert.Empty(this.swApp.SaveAsItems);
        }

        [Theory]
        [InlineData("x.sldprt", "x.eprtx", "x.eprt")]
        [InlineData("x.sldasm", "x.easmx", "x.easm")]
        [InlineData("x.slddrw", "x.edrwx", "x.edrw")]
        public void SaveAsXpsPrintsThePageAndPacksTheClassicFile(string model, string output, string classic)
        {
            this.addin.ConnectToSW(this.swApp, 1);
            ModelDoc2 doc = this.swApp.OpenDoc(this.Model(model));
            // True means an entry matched both the type and the extension.
            Assert.True(this.swApp.SaveAs(Path.Combine(this.folder, output)));
            using (ZipArchive package = ZipFile.OpenRead(Path.Combine(this.folder, output)))
            {
                Assert.Contains(model, Read(package, "Documents/1/Pages/1.fpage"));
                Assert.Equal("model " + model, Read(package, classic));
            }
            Assert.False(File.Exists(Path.Combine(this.folder, classic)));
            Assert.Equal("Office", doc.Printer);
            // Calls the Save As method directly with a trailing .tmp. For x.eprtx, the name
            // y.eprtx.tmp is passed, and y.eprtx must then exist.
            this.addin.SaveAsXPS(Path.Combine(this.folder, "y" + output.Substring(1) + ".tmp"));
            Assert.True(File.Exists(Path.Combine(this.folder, "y" + output.Substring(1))));
        }

        [Fact]
        public void WithoutTheXpsPrinterTheUserIsToldAndNothingIsWritten()
        {
            string output = Path.Combine(this.folder, "x.eprtx");
            ProcessStartInfo start = new ProcessStartInfo("mono", "SwHost.exe " + this.Model("x.sldprt") + " " + output)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // Points CUPS at a socket path that does not exist, so the child host finds no
            // printer.
            start.EnvironmentVariables["CUPS_SERVER"] = Path.Combine(this.folder, "no.sock");
            using (Process host = Process.Start(start))
            {
                Assert.Contains("XPS Viewer is not installed", host.StandardOutput.ReadToEnd());
                host.WaitForExit();
            }
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ADocumentOpenBeforeConnectingIsTracked()
        {
            // This is opened before ConnectToSW, so the add-in must pick it up among the documents
            // already open.
            this.swApp.OpenDoc(this.Model("early.sldprt"));
            this.addin.ConnectToSW(this.swApp, 1);
            // Closing the later document makes early active again, as it is the last one left
            // open.
            this.swApp.CloseDoc(this.swApp.OpenDoc(this.Model("late.sldprt")));
            this.swApp.SaveAs(Path.Combine(this.folder, "early.eprtx"));
            using (ZipArchive package = ZipFile.OpenRead(Path.Combine(this.folder, "early.eprtx")))
            {
                // The classic entry shows that the save-post handler was hooked on the early
                // document.
                Assert.NotNull(package.GetEntry("early.eprt"));
            }
        }
    }
}
