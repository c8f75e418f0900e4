using UnityEngine;

public struct User
{
    public string username;
    public Color color;
    public UserType userType;
    public int room; // room the user chats in: 0 is the lobby
    public bool isTyping;

    /// <summary>
    /// Room starts at 0, the lobby, and isTyping starts false.
    /// </summary>
    public User(string username, Color color, UserType userType)
    {
        this.username = username;
        this.color = color;
        this.userType = userType;
    }
}
