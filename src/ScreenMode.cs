/// <summary>
/// Display modes, numbered 0 to 3 from normal to mobile.
/// </summary>
public enum ScreenMode
{
    Normal = 0,
    Min = 1,
    FullScreen = 2,
    Mobile = 3,
}
