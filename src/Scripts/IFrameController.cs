/*
 * Keeps the shared page's settings and logs each change; instance is set in Start. A Closed mode
 * logs only that the page closed.
 */
using UnityEngine;

public class IFrameController : MonoBehaviour
{
    public static IFrameController instance;

    public IFrameSettings settings; // the page shown, and how

    private void Start()
    {
        instance = this;
    }

    public void SetIFrameSettings(IFrameSettings s)
    {
        settings = s;
        Debug.Log(s.mode == IFrameMode.Closed ? "Shared page closed" : $"Showing shared page: {s.url} ({s.mode})");
    }
}
