/// <summary>
/// Holds the user's chosen colour setting and call-bang state.
/// </summary>
public class UserSceneSetting
{
    public UIJ_ColorSetting ColorSetting;
    public UIJ_CallBangState StateSetting;
}
