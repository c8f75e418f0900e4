/// <summary>
/// Holds one chat message with its sender, room and flags; the constructor leaves topic, round and
/// timestamp at zero. ToString gives "username: message", for example "alice: hi".
/// </summary>
public class ChatEntry
{
    public string message;
    public User user;
    public int room;
    public int topic;
    public int round;
    public float timestamp; // seconds since the server started
    public bool modOnly; // shown to moderators only

    public ChatEntry(string message, User user, int room, bool modOnly = false)
    {
        this.message = message;
        this.user = user;
        this.room = room;
        this.modOnly = modOnly;
    }

    public override string ToString() => $"{user.username}: {message}";
}
