using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class Player : NetworkBehaviour
{
    public int id; // this client's connection ID
    public User user; // this client's user, as its view shows it
    public List<ChatEntry> chatLog = new List<ChatEntry>(); // the chat of this client's room, as its chat panel shows it

    [ClientRpc]
    public void RpcSetID(int connectionID)
    {
        id = connectionID;
    }

    [ClientRpc]
    public void RpcUpdateView()
    {
        var gameState = GameStateInterface.instance;
        // Throws if the id has no user.
        user = gameState.userLookup[id];
        // Moderators also see the room's mod-only entries.
        var roomLog = gameState.chatLog.Where(c => c.room == user.room && (!c.modOnly || user.userType == UserType.Mod)).ToList();
        chatLog = GameStateInterface.GetLastChatEntries(roomLog, 50);
        Debug.Log($"View of {user.username} in room {user.room}:\n" + string.Join("\n", chatLog));
    }
}
