// Stand-in for the CAD host's tools library: the add-in imports the namespace and uses nothing in it. An empty
// namespace only counts in the compilation that declares it, so sldxps compiles this file too.
namespace SolidWorksTools
{
}
