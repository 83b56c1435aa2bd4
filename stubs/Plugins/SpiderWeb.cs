// Stand-in for the SpiderWeb plug-in namespace: src names it in using directives only, so it holds nothing the game uses.
namespace SpiderWeb
{
    // A namespace with no types is not written into the assembly, and a using directive in
    // another assembly cannot find it; this unused type keeps the name there.
    internal static class NamespaceMarker
    {
    }
}
