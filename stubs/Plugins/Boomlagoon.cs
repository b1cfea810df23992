// Stand-in for the Boomlagoon.JSON namespace: the game only imports it, so it holds a placeholder.
namespace Boomlagoon.JSON
{
    internal static class Placeholder { }
}
