// Stands in for the namespaces UnityEngine.UI and UnityEngine.SceneManagement: the game imports them but
// uses none of their types.
namespace UnityEngine.UI
{
    internal sealed class Placeholder
    {
    }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class Placeholder
    {
    }
}
