// Stand-in for CRI Sofdec2 / Mana movies (CriMana.Player, MovieInfo, CriManaMovieController, ...ForUI,
// CriManaMovieMaterial): no picture. A prepared player is Ready the next frame; a started one plays for the
// length in seconds written in its movie file (a missing or empty file ends at once), then reports PlayEnd.
// A relative movie path is read under StreamingAssets, as CRI does; Pause holds its switch.
using System.IO;
using UnityEngine;

namespace CriMana
{
    public class MovieInfo { }

    public class Player
    {
        public enum Status { Stop, Dechead, WaitPrep, Prep, Ready, Playing, PlayEnd, Error }
        public enum SetMode { New, Append, AppendRepeatedly }
        public delegate Shader ShaderDispatchCallback(MovieInfo movieInfo, bool additiveMode);

        Status state = Status.Stop;
        int preparedFrame;
        float endTime;
        string file;

        public bool paused { get; private set; }

        public Status status
        {
            get
            {
                if (state == Status.Prep && Engine.FrameCount > preparedFrame) state = Status.Ready;
                if (state == Status.Playing && Time.time >= endTime) state = Status.PlayEnd;
                return state;
            }
        }

        public bool SetFile(CriFsBinder binder, string moviePath, SetMode setMode = SetMode.New) { file = moviePath; return true; }
        public void SetShaderDispatchCallback(ShaderDispatchCallback callback) { }
        public void SetSpeed(float speed) { }
        public void SetSeekPosition(int frameNumber) { }
        public void Prepare() { state = Status.Prep; preparedFrame = Engine.FrameCount; }

        public void Start()
        {
            float length = 0;
            var path = file == null ? null : Path.Combine(Application.streamingAssetsPath, file);
            if (path != null && File.Exists(path)) float.TryParse(File.ReadAllText(path).Trim(), out length);
            endTime = Time.time + length;
            state = Status.Playing;
        }

        public void Stop() { state = Status.Stop; }
        public void Pause(bool sw) { paused = sw; }
    }
}

public class CriManaMovieMaterial : MonoBehaviour
{
    public string moviePath;
    public bool loop;
    public Material material = new Material();
    public CriMana.Player player { get; } = new CriMana.Player();
}

public class CriManaMovieController : CriManaMovieMaterial { }
public class CriManaMovieControllerForUI : CriManaMovieMaterial { }
