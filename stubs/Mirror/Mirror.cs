// Stand-in for the Mirror networking library, which cannot run here: one process is the host, server and local client
// at once, so Rpc and Command methods run where they are called. Only the members that this project calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public class SyncVarAttribute : Attribute
    {
        public string hook; // method called with (old, new) on the clients when the value changes
    }

    public class ClientRpcAttribute : Attribute { }

    public class TargetRpcAttribute : Attribute { }

    public class CommandAttribute : Attribute { }

    /// <summary>
    /// A plain Dictionary here: changes raise no events and reach no client, unlike Mirror's
    /// SyncDictionary.
    /// </summary>
    public class SyncDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }

    public class NetworkIdentity : MonoBehaviour { }

    public class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity; // the connection's player object
    }

    public static class NetworkServer
    {
        public static bool active; // true once the host has started the server
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private readonly Dictionary<string, object> syncedValues = new Dictionary<string, object>();

        public bool isServer => NetworkServer.active;

        // Once a frame: calls hook(old, new) for each [SyncVar] field with a hook whose value changed since the last frame
        public void CallSyncVarHooks()
        {
            foreach (var field in GetType().GetFields())
            {
                var hook = field.GetCustomAttribute<SyncVarAttribute>()?.hook;
                if (hook == null) continue;
                var value = field.GetValue(this);
                if (syncedValues.TryGetValue(field.Name, out var old) && !Equals(old, value))
                {
                    GetType().GetMethod(hook).Invoke(this, new[] { old, value });
                }
                syncedValues[field.Name] = value;
            }
        }
    }
}
