/*
 * Logs users joining and leaving; Start sets instance, so instance is null until Start has run.
 */
using UnityEngine;

public class HyperChatController : MonoBehaviour
{
    public static HyperChatController instance;

    private void Start()
    {
        instance = this;
    }

    public void OnUserConnect(User u) => Debug.Log($"{u.username} joined the chat");

    public void OnUserDisconnect(User u) => Debug.Log($"{u.username} left the chat");
}
