/*
 * Declares status, colour and call-bang setting enums, the PlayInfo per-frame snapshot that
 * watchers receive in Tick, and a note interface whose Knock returns a bool and whose Lost takes a
 * loss time.
 */
using BMSLib;


public enum Status
{
    random,
    together
}
public enum UIJ_ColorSetting
{
    蓝,
    绿,
    红,
    黄,
    紫,
    青,
    默认,
    变化
}
public enum UIJ_CallBangState
{
    默认,
    强烈,
    欢呼,
    欢送,
    舒缓,
    静止,
    关,
    变化
}
public struct PlayInfo
{
    public float FBeatCount;
    public float OneBeatTime;
    public float BPM;
    public float StartOneBeatTime;
    public float PlayedTime;
    public float DeltaTime;
    public IBMSCommandRegister Register;
    public UserSceneSetting SceneSettings;

}

public interface INoteEntityScript
{
    bool Knock(long knockTime);
    void Lost(long lostTime);
}
