/// <summary>
/// A page URL and whether the page is shown; the default IFrameSettings has a null url and Closed
/// mode.
/// </summary>
public enum IFrameMode
{
    Closed,
    Open
}

public struct IFrameSettings
{
    public string url;
    public IFrameMode mode;

    public IFrameSettings(string url, IFrameMode mode)
    {
        this.url = url;
        this.mode = mode;
    }
}
