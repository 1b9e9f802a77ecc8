using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a coroutine on the given behaviour, or with none on a host that lives on its own.
/// </summary>
public class CoroutineTool : MonoBehaviour
{
    private static CoroutineTool host;

    public static void DoCoroutine(IEnumerator routine, MonoBehaviour runner)
    {
        if (runner == null)
        {
            if (host == null)
            {
                host = new GameObject("CoroutineTool").AddComponent<CoroutineTool>();
            }
            runner = host;
        }
        runner.StartCoroutine(routine);
    }
}
