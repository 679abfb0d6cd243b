// Stand-in for the Xceed zip library, which no registry serves: SldXceedZip imports these namespaces and
// calls nothing in them.
namespace Xceed.FileSystem
{
}

namespace Xceed.Zip
{
}
