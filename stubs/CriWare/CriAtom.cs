// Stand-in for CRI ADX2 (CriAtom, CriAtomSource, CriAtomEx, CriAtomCueSheet, CriAtomExAcb, CriAtomExLatencyEstimator).
// A cue sheet is a plain text file (StreamingAssets/<name>.acb, or an absolute path): one cue a line, name, tab,
// length in ms. A name not in StreamingAssets is a downloaded song's, read from persistentDataPath/SongAcb where the
// download scene writes it (the Android build reads all its cue sheets there: AssetBundleManager.UseObb; this host
// keeps the package's own in place). A missing file gives a registered sheet whose acb is null, as CRI does. No
// sound is made.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CriFsBinder { }

public class CriAtomExAcb
{
    readonly Dictionary<string, long> cues = new Dictionary<string, long>();

    internal static CriAtomExAcb Load(string path)
    {
        if (!File.Exists(path)) return null;
        var acb = new CriAtomExAcb();
        foreach (var line in File.ReadAllLines(path))
        {
            var f = line.Split('\t');
            if (f.Length >= 2 && long.TryParse(f[1], out var ms)) acb.cues[f[0]] = ms;
        }
        return acb;
    }

    public bool GetCueInfo(string cueName, out CriAtomEx.CueInfo info)
    {
        info = new CriAtomEx.CueInfo();
        if (!cues.TryGetValue(cueName, out var ms)) return false;
        info.name = cueName;
        info.length = ms;
        return true;
    }
}

public class CriAtomEx
{
    public struct CueInfo
    {
        public string name;
        public long length;
    }
}

public class CriAtomCueSheet
{
    public string name;
    public string acbFile;
    public CriAtomExAcb acb;
}

public class CriAtom : MonoBehaviour
{
    static readonly Dictionary<string, CriAtomCueSheet> sheets = new Dictionary<string, CriAtomCueSheet>();

    public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, CriFsBinder binder = null, bool loadAwbOnMemory = false)
    {
        var path = Path.IsPathRooted(acbFile) ? acbFile : Path.Combine(Application.streamingAssetsPath, acbFile);
        var downloaded = Path.Combine(Application.persistentDataPath, "SongAcb", acbFile);
        if (!File.Exists(path) && File.Exists(downloaded)) path = downloaded;
        var sheet = new CriAtomCueSheet { name = name, acbFile = path, acb = CriAtomExAcb.Load(path) };
        sheets[name] = sheet;
        return sheet;
    }

    public static CriAtomCueSheet GetCueSheet(string name)
    {
        return sheets.TryGetValue(name, out var sheet) ? sheet : null;
    }

    /// <summary>An unknown (or null) name removes nothing, as CRI does.</summary>
    public static void RemoveCueSheet(string name) { if (name != null) sheets.Remove(name); }
}

public static class CriAtomExLatencyEstimator
{
    public static void InitializeModule() { }
}

public class CriAtomSource : MonoBehaviour
{
    public enum Status { Stop, Prep, Playing, PlayEnd, Error }
    public string cueName { get; set; } = "";
    public string cueSheet { get; set; } = "";
    public float volume { get; set; } = 1;
    public long startTime { get; set; }
    public bool use3dPositioning { get; set; }
    public bool androidUseLowLatencyVoicePool { get; set; }
    public bool paused { get; private set; }
    public Status status { get; private set; }

    public void Play() { status = Status.Playing; paused = false; }
    public void Play(string cueName) { this.cueName = cueName; Play(); }
    public void Stop() { status = Status.Stop; }
    public void Pause(bool sw) { paused = sw; }
}
