// The host: does the part of the Unity scene and of Mirror's host mode, then runs the lines it reads, a frame after each.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Mirror;
using UnityEngine;

// Runs each line read from standard input and then one frame, and stops when ReadLine returns null
// at the end of input.
var host = new Host();
string line;
while ((line = Console.ReadLine()) != null)
{
    host.Run(line);
    host.Frame();
}

public class Host
{
    /// <summary>
    /// Set as the synchronization context in the constructor, so continuations posted by awaits in
    /// game code are queued here and run only when Frame calls Run.
    /// </summary>
    private readonly MainThread mainThread = new MainThread();
    private readonly GameStateInterface state;
    /// <summary>
    /// Incremented before use, so the first client gets ID 1 and the second gets ID 2.
    /// </summary>
    private int lastConnectionID;
    /// <summary>
    /// How many entries of chatLogHistory Frame has already printed.
    /// </summary>
    private int chatsShown;

    public Host(string databasePath = "hyperchat.db")
    {
        // The scene and the connections are static, so a second Host in the same process, as in
        // each test, would otherwise start with the objects of the previous one.
        GameObject.scene.Clear();
        NetworkServer.connections.Clear();
        // This must come before the Start calls, so continuations of awaits started there are
        // posted to mainThread.
        SynchronizationContext.SetSynchronizationContext(mainThread);
        // The path is set right after AddComponent and before Start is sent, because
        // DatabaseAccessor's Start opens the file at databasePath.
        new GameObject("DatabaseAccessor(Clone)").AddComponent<DatabaseAccessor>().databasePath = databasePath;
        var gameState = new GameObject("GameStateInterface");
        gameState.AddComponent<NetworkIdentity>();
        state = gameState.AddComponent<GameStateInterface>();
        new GameObject("IFrameController").AddComponent<IFrameController>();
        new GameObject("HyperChatController").AddComponent<HyperChatController>();
        // Set before Start runs, so isServer is already true inside the Start methods.
        NetworkServer.active = true;
        // Iterates over a copy, so objects created during Start neither disturb the loop nor get
        // Start themselves.
        foreach (var g in GameObject.scene.ToList()) g.SendMessage("Start");
        Frame();
    }

    // One frame: Update on every object, then the SyncVar hooks, then what awaits resumed on the main thread; new chats are shown
    public void Frame()
    {
        foreach (var g in GameObject.scene.ToList()) g.SendMessage("Update");
        foreach (var b in GameObject.FindObjectsOfType<NetworkBehaviour>()) b.CallSyncVarHooks();
        mainThread.Run();
        // If the history has shrunk, for example cleared by ResetServer, printing restarts from
        // its first entry instead of skipping past its end.
        if (chatsShown > state.chatLogHistory.Count) chatsShown = 0;
        foreach (var c in state.chatLogHistory.Skip(chatsShown)) Console.WriteLine($"[room {c.room}] {c}");
        chatsShown = state.chatLogHistory.Count;
    }

    /// <summary>
    /// First throws if no user has that name, and Run catches the exception and prints it.
    /// </summary>
    private int IdOf(string username) => state.userLookup.First(u => u.Value.username == username).Key;

    public void Run(string line)
    {
        // Splits only at the first space, so "say alice hi there" gives "say" and "alice hi
        // there", which the say case splits again into "alice" and "hi there".
        var words = line.Split(' ', 2);
        var rest = words.Length > 1 ? words[1] : "";
        try
        {
            switch (words[0])
            {
                case "connect": Connect(rest.Split(' ')); break;
                case "disconnect": Disconnect(IdOf(rest)); break;
                case "say": var said = rest.Split(' ', 2); state.AddChatEntry(said[1], IdOf(said[0])); break;
                case "wait": Wait(double.Parse(rest)); break;
                default: Call(words[0], rest); break;
            }
        }
        catch (Exception e)
        {
            // Invoke wraps an exception thrown by the called method in a
            // TargetInvocationException, so the inner message is printed when there is one.
            Console.WriteLine($"Cannot run '{line}': {(e.InnerException ?? e).Message}");
        }
    }

    // A client joins, as Mirror and the client's own scripts do it
    private void Connect(string[] nameAndRole)
    {
        // The role is an optional second word parsed by enum name, as in "connect mia Mod";
        // without it the client is Standard.
        var role = nameAndRole.Length > 1 ? Enum.Parse<UserType>(nameAndRole[1]) : UserType.Standard;
        var player = new GameObject($"Player {nameAndRole[0]}");
        player.AddComponent<Player>();
        var connection = new NetworkConnection { connectionId = ++lastConnectionID, identity = player.AddComponent<NetworkIdentity>() };
        // The connection is registered before ConnectUser is called and before the user is set and
        // announced.
        NetworkServer.connections[connection.connectionId] = connection;
        state.ConnectUser(connection);
        var user = new User(nameAndRole[0], Color.blue, role);
        state.SetUser(connection.connectionId, user);
        state.RpcOnUserConnect(user);
    }

    private void Disconnect(int id)
    {
        // The user is read from userLookup before DisconnectUser runs; after a disconnect, the
        // tests find the ID gone from userLookup.
        state.RpcOnUserDisconnect(state.userLookup[id]);
        state.DisconnectUser(id);
        GameObject.Destroy(NetworkServer.connections[id].identity.gameObject);
        NetworkServer.connections.Remove(id);
    }

    private void Wait(double seconds)
    {
        // Runs a frame about every 20 ms until the wall-clock time passes, so async replies can
        // resume meanwhile; "wait 0" runs no frame at all.
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            Thread.Sleep(20);
            Frame();
        }
    }

    // A public method of the game state, its arguments converted from the line; the last one takes the rest of it
    private void Call(string name, string rest)
    {
        // Overloads with the most parameters are tried first, and the first one whose arguments
        // all convert is invoked.
        foreach (var method in typeof(GameStateInterface).GetMethods().Where(m => m.Name == name).OrderByDescending(m => m.GetParameters().Length))
        {
            var parameters = method.GetParameters();
            // Splits into at most as many pieces as there are parameters, so the last piece keeps
            // its spaces: "SendToAllRooms Five minutes left" gives one argument. The minimum of 1
            // keeps the text in one piece for a method without parameters, so the word-count check
            // then skips that method.
            var words = rest == "" ? new string[0] : rest.Split(' ', Math.Max(1, parameters.Length));
            object[] args;
            try
            {
                // A missing argument takes the parameter's default value;
                // ParameterInfo.DefaultValue is DBNull.Value when a parameter has no default. A
                // word that fails to convert moves on to the next overload.
                args = parameters.Select((p, i) => i < words.Length ? Convert(words[i], p.ParameterType) : p.DefaultValue).ToArray();
            }
            catch (Exception)
            {
                continue;
            }
            if (words.Length > parameters.Length || args.Contains(DBNull.Value)) continue; // too many or too few
            var result = method.Invoke(state, args);
            // The return value of a non-void method is printed, and a null one prints nothing.
            if (result != null) Console.WriteLine(result);
            return;
        }
        throw new ArgumentException($"no method {name} takes '{rest}'");
    }

    /// <summary>
    /// A ChatEntry parameter is built from the whole word as a room-0 message by the system user,
    /// an enum parameter is parsed by name, and any other type goes through ChangeType, for example
    /// "2" to int or "true" to bool.
    /// </summary>
    private object Convert(string word, Type type) =>
        type == typeof(ChatEntry) ? new ChatEntry(word, state.systemUser, 0) :
        type.IsEnum ? Enum.Parse(type, word) :
        System.Convert.ChangeType(word, type);
}

// Runs what awaits resume on the main thread at the end of a frame, as the engine does; an exception is logged
public class MainThread : SynchronizationContext
{
    private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

    public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

    public void Run()
    {
        // Drains until the queue is empty, so work posted while a callback runs also runs in the
        // same frame.
        while (queue.TryDequeue(out var work))
        {
            try
            {
                work.Item1(work.Item2);
            }
            catch (Exception e)
            {
                // Logging the exception instead of letting it propagate lets the rest of the queue
                // still run.
                Debug.LogError(e);
            }
        }
    }
}
