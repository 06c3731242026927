/// <summary>
/// Four hit-effect options: Auto, Enhance, Standard and Off.
/// </summary>
public enum HitEffectMode
{
    Auto,
    Enhance,
    Standard,
    Off
}
