/// <summary>
/// Splits command lines on tabs and turns integer time strings into floats by dividing by ten
/// million, so "25000000" gives 2.5.
/// </summary>
public static class BMSCommandTools
{
    public static string[] SpliteWithTab(string line)
    {
        return line.Split('\t');
    }

    public static float LoneTimeStr2Float(string str)
    {
        return long.Parse(str) / 10000000f;
    }
}
