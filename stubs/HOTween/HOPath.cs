// Stand-in for the HOTween tween library: only its namespaces and the path component the game names.
namespace Holoville.HOTween.Core { }

namespace Holoville.HOTween.Path
{
    public class HOPath : UnityEngine.MonoBehaviour { }
}
