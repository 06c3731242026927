/*
 * Time span unit scales from days through ticks, plus MinMax set explicitly to 15.
 */
namespace ProtoBuf
{
    internal enum TimeSpanScale
    {
        Days,
        Hours,
        Minutes,
        Seconds,
        Milliseconds,
        Ticks,
        MinMax = 15
    }
}
