/*
 * Holds one public string constant in an otherwise empty class.
 */
namespace SldXceedZip
{
    using Xceed.FileSystem;
    using Xceed.Zip;

    public class XceedZip
    {
        public const string licenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
    }
}
