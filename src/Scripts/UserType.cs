/// <summary>
/// Standard is 0, the default value of a UserType.
/// </summary>
public enum UserType
{
    Standard, // a participant: a client that has just connected is one
    Mod,
    System
}
