// Stand-in for the engine (EcCore): not the real engine.
// A tree node of the engine; the program names it in a using alias only.
namespace EcCore
{
    public class TreeNode
    {
    }
}
