// Stand-in for the CAD host's add-in interface and attribute; the host program itself is not rebuilt.
using System;

namespace SolidWorks.Interop.swpublished
{
    /// <summary>
    /// Describes an add-in to the host.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SwAddinAttribute : Attribute
    {
        public string Description { get; set; }
        public string Title { get; set; }
        public bool LoadAtStartup { get; set; }
    }

    /// <summary>
    /// What the host calls on an add-in when it loads and unloads it.
    /// </summary>
    public interface ISwAddin
    {
        bool ConnectToSW(object ThisSW, int Cookie);
        bool DisconnectFromSW();
    }
}
