/*
 * Drives the timed changes of the gameplay scene's look during a song, such as backgrounds, track,
 * touch area, beat light, beat lines, clouds and planks, plus camera and colour effects. The
 * caller queues WeatherEntity objects through the Add methods, each with a start and end time, and
 * calls StartPlay. From then on Update moves every queued entry whose start time the song has
 * passed into a running list. It then steps each running entry by the frame time until the entry
 * clears NeedRunning. The UIB_ entity classes below fade renderers that the controller owns and
 * shares with them by reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Musync.Scripts.UIB;
using Musync.Scripts.Weather;

/// <summary>
/// The colour tables and the sprite arrays are all indexed by the season index from GetSeasonIndex
/// (0 to 6), so each inspector sprite array needs an entry for every index that is used.
/// </summary>
public class UIB_WeatherController : MonoBehaviour
{

    /// <summary>
    /// Its PlayTicks is compared with each entry's InsertTime in Update; that is the only link
    /// between song time and when an effect starts.
    /// </summary>
    public UIB_SongPlayer songPlayer;
    public SpriteRenderer bgSpriteRenderer, bgInvSpriteRenderer;
    /// <summary>
    /// Read in two ways: by season index in DefaultSeason and AddWeatherUIB, and by sprite name
    /// through bgIndices in AddWeatherBg.
    /// </summary>
    public Sprite[] bgStore;
    public SpriteRenderer trackSpriteRenderer;
    public SpriteRenderer touchAreaSpriteRenderer, touchAreaInvSpriteRenderer;   //最下面的触摸区
    public Sprite[] touchAreaSpriteStore;  //存放四季对应的sprite
    /// <summary>
    /// The first two get the season's A sprite; the two Inv renderers are used by
    /// UIB_WeatherBeatLight to crossfade to the B sprite.
    /// </summary>
    public SpriteRenderer beatLightSpriteRenderer, beatLightUIBSpriteRenderer, beatLightInvSpriteRenderer, beatLightInvInvSpriteRenderer;    //最中的节奏灯
    public Sprite[] beatLightASeasonSpriteStore;  //存放四季的A个节奏Sprite
    public Sprite[] beatLightBSeasonSpriteStore;   //存放四季的B个节奏Sprite
    public FastBloom fastBloomScript;
    
    /// <summary>
    /// Maps each bgStore sprite name to its array index; it is filled once by Init.
    /// </summary>
    private Dictionary<string, int> bgIndices = new Dictionary<string, int>();
    private List<SpriteRenderer> cloudList = new List<SpriteRenderer>();
    /// <summary>
    /// In each pair, SpriteRenderer takes the front colour tables and InvSpriteRenderer the top
    /// colour tables.
    /// </summary>
    private List<ReplaceRenderer> beatLineList = new List<ReplaceRenderer>();
    /// <summary>
    /// These three lists run in parallel: the same index is one plank in all three.
    /// AddUIBPlankRendder is the only method that appends, and it adds one to each, so they stay
    /// the same length, which the index loops rely on.
    /// </summary>
    private List<SpriteRenderer> plankDisplayList = new List<SpriteRenderer>();
    private List<SpriteRenderer> plankTopList = new List<SpriteRenderer>();
    private List<SpriteRenderer> plankDownList = new List<SpriteRenderer>();
    /// <summary>
    /// Kept in the order the Add methods are called. Update assumes ascending InsertTime, because
    /// an entry that is not yet due stops the scan, and so later entries wait behind it.
    /// </summary>
    private List<WeatherEntity> weatherList = new List<WeatherEntity>();
    /// <summary>
    /// These entries are stepped every frame until their NeedRunning turns false.
    /// </summary>
    private List<WeatherEntity> runningWeathers = new List<WeatherEntity>();
    /// <summary>
    /// This points to the next entry in weatherList that has not started. It only moves forward, so
    /// each entry is started once.
    /// </summary>
    private int weatherIndex;   //变速用
    /// <summary>
    /// Until StartPlay sets this, Update does nothing, so queued entries neither start nor advance.
    /// </summary>
    private bool startPlay;   //变速用
    /// <summary>
    /// Lets Init run its body only once, whichever of Start, DefaultSeason or AddWeatherBg calls it
    /// first.
    /// </summary>
    private bool inited;   //变速相关

    /// <summary>
    /// The default of 2 is the "night" index. DefaultSeason sets it directly, and UIB_WeatherTrack
    /// sets it on its first frame. AddUIBPlankRendder and the getters read it, so planks added
    /// during a fade already take the new season's colours.
    /// </summary>
    public int currentSeasonIndex = 2;

    /// <summary>
    /// There are seven entries, one per season index. Indices 2 to 6 are the same dark colour, and
    /// only the alpha differs between this table and the other front/top tables.
    /// </summary>
    Color[]seasonTrackColors = {
		new Color (0.88f,0.87f,0.89f,0.54f),
		new Color (0.37f,0.32f,0.28f,0.75f),
		new Color (0.012f,0.012f,0.012f,0.62f),
		new Color (0.012f,0.012f,0.012f,0.62f),
		new Color (0.012f,0.012f,0.012f,0.62f),
		new Color (0.012f,0.012f,0.012f,0.62f),
		new Color (0.012f,0.012f,0.012f,0.62f)
    };

    Color[]seasonBeatLineFrontColors = {
		new Color (0.88f,0.87f,0.89f,0.835f),
		new Color (0.37f,0.32f,0.28f,0.835f),
		new Color (0.012f,0.012f,0.012f,0.835f),
		new Color (0.012f,0.012f,0.012f,0.835f),
		new Color (0.012f,0.012f,0.012f,0.835f),
		new Color (0.012f,0.012f,0.012f,0.835f),
		new Color (0.012f,0.012f,0.012f,0.835f)
    };

    Color[]seasonBeatLineTopColors = {
		new Color (0.88f,0.87f,0.89f,0.667f),
		new Color (0.37f,0.32f,0.28f,0.667f),
		new Color (0.012f,0.012f,0.012f,0.667f),
		new Color (0.012f,0.012f,0.012f,0.667f),
		new Color (0.012f,0.012f,0.012f,0.667f),
		new Color (0.012f,0.012f,0.012f,0.667f),
		new Color (0.012f,0.012f,0.012f,0.667f)
    };

    Color[]plankDisplayColor = {
		new Color (0.88f,0.87f,0.89f,0.77f),
		new Color (0.37f,0.32f,0.28f,0.77f),
		new Color (0.012f,0.012f,0.012f,0.77f),
		new Color (0.012f,0.012f,0.012f,0.77f),
		new Color (0.012f,0.012f,0.012f,0.77f),
		new Color (0.012f,0.012f,0.012f,0.77f),
		new Color (0.012f,0.012f,0.012f,0.77f)
    };

    /// <summary>
    /// The top and down plank tables differ only for index 0; for index 1 and above the two tables
    /// match.
    /// </summary>
    Color[]plankTopColor = {
		new Color (0.42f,0.67f,0.89f,0.77f),
		new Color (0.2f,0.21f,0.26f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f)
    };

    Color[]plankDownColor = {
		new Color (0.19f,0.36f,0.71f,0.77f),
		new Color (0.2f,0.21f,0.26f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f),
		new Color (0.0f,0.0f,0.0f,0.77f)
    };

    /// <summary>
    /// Only index 4 (thriller) and index 6 (yozora) tint the clouds; all other seasons use white.
    /// </summary>
    Color[]seasonCloudColor = {
		Color.white,
		Color.white,
		Color.white,
		Color.white,
        new Color(1.0f, 0.49f, 0.49f, 1.0f),
        Color.white,
        new Color(0.4f, 0.4f, 0.4f, 1.0f)
    };

    // Use this for initialization
    void Start()
    {
        // Builds bgIndices before any AddWeatherBg call, unless an earlier caller has already done
        // so.
        Init();
    }

    /// <summary>
    /// Applies a season at once, with no fade. An unknown name falls back to index 0 in
    /// GetSeasonIndex, and the current index is updated first so that later planks match.
    /// </summary>
    public void DefaultSeason(string seasonName)
    {
        Init();
        currentSeasonIndex = GetSeasonIndex(seasonName);
        bgSpriteRenderer.sprite = bgStore[currentSeasonIndex];
        trackSpriteRenderer.color = seasonTrackColors[currentSeasonIndex];
        touchAreaSpriteRenderer.sprite = touchAreaSpriteStore[currentSeasonIndex];
        beatLightSpriteRenderer.sprite = beatLightASeasonSpriteStore[currentSeasonIndex];
        beatLightUIBSpriteRenderer.sprite = beatLightASeasonSpriteStore[currentSeasonIndex];
        beatLightInvSpriteRenderer.sprite = beatLightBSeasonSpriteStore[currentSeasonIndex];
        // Only the renderers registered so far are recoloured; clouds, lines or planks added later
        // take colours elsewhere.
        for (int i = 0; i < cloudList.Count; i++)
        {
            cloudList[i].color = GetCloudColor(currentSeasonIndex);
        }
        for (int i = 0; i < beatLineList.Count; i++)
        {
            beatLineList[i].SpriteRenderer.color = seasonBeatLineFrontColors[currentSeasonIndex];
            beatLineList[i].InvSpriteRenderer.color = seasonBeatLineTopColors[currentSeasonIndex];
        }
        // The count comes from plankDisplayList, and the top and down lists are indexed with it,
        // which relies on the three lists having the same length.
        for (int i = 0; i < plankDisplayList.Count; i++)
        {
            plankDisplayList[i].color = plankDisplayColor[currentSeasonIndex];
            plankTopList[i].color = plankTopColor[currentSeasonIndex];
            plankDownList[i].color = plankDownColor[currentSeasonIndex];
        }
    }

    /// <summary>
    /// This method and the Add methods below only append an entity built from their arguments.
    /// Whether the entry plays in time depends on calls being made in InsertTime order.
    /// </summary>
    public void AddMoveCamera(long insertTime, string Vector2, Material rever)
    {
        weatherList.Add(new MoveCamera(insertTime, Vector2, rever));
    }

    public void AddReverseColor(long insertTime, float reversecolor, long endTime, Material reverseMat)
    {
        weatherList.Add(new ReverseColor(insertTime, reversecolor, endTime, reverseMat));
    }

    public void AddChangeColorR(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorR(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddChangeColorB(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorB(insertTime, reversecolor, endTime, glowEffect));
    }

    public void AddChangeColorG(long insertTime, string reversecolor, long endTime, GlowEffect glowEffect)
    {
        weatherList.Add(new ChangeColorG(insertTime, reversecolor, endTime, glowEffect));
    }


    public void AddShowBg(long insertTime, string BgName, long endTime, SpriteRenderer bg)
    {
        weatherList.Add(new ShowBg(insertTime, BgName, endTime, bg));
    }

    /// <summary>
    /// Init is called here too, because this can run before Start, and the name lookup needs
    /// bgIndices.
    /// </summary>
    public void AddWeatherBg(long insertTime, string bgName, long endTime)
    {
        Init();
        if (bgIndices.ContainsKey(bgName))
        {
            int index = bgIndices[bgName];
            weatherList.Add(new WeatherSpriteReplace(insertTime, bgStore[index], endTime, new ReplaceRenderer(bgSpriteRenderer, bgInvSpriteRenderer)));
        }
        else
        {
            // A background name that matches no bgStore sprite fails at queue time instead of
            // during play.
            throw new Exception("no Bg Name Indices");
        }
    }

    /// <summary>
    /// Queues seven entries that share the same start and end. Update therefore starts them in the
    /// same frame, and all the scene parts fade to the new season together. An unknown name gives
    /// index 0.
    /// </summary>
    public void AddWeatherUIB(long insertTime, string seasonName, long endTime)
    {
        int index = GetSeasonIndex(seasonName);
        weatherList.Add(new WeatherSpriteReplace(insertTime, bgStore[index], endTime, new ReplaceRenderer(bgSpriteRenderer, bgInvSpriteRenderer)));
        weatherList.Add(new UIB_WeatherTrack(insertTime, seasonTrackColors[index], endTime, trackSpriteRenderer, index, this));
        weatherList.Add(new WeatherSpriteReplace(insertTime, touchAreaSpriteStore[index], endTime, new ReplaceRenderer(touchAreaSpriteRenderer, touchAreaInvSpriteRenderer)));
        weatherList.Add(new UIB_WeatherCloud(insertTime, seasonCloudColor[index], endTime, cloudList));
        weatherList.Add(new UIB_WeatherBeatLight(insertTime, beatLightASeasonSpriteStore[index], beatLightBSeasonSpriteStore[index], endTime, beatLightSpriteRenderer, beatLightUIBSpriteRenderer, beatLightInvSpriteRenderer, beatLightInvInvSpriteRenderer));
        weatherList.Add(new UIB_WeatherBeatLine(insertTime, seasonBeatLineFrontColors[index], seasonBeatLineTopColors[index], endTime, beatLineList));
        weatherList.Add(new UIB_WeatherPlank(insertTime, plankDisplayColor[index], plankTopColor[index], plankDownColor[index], endTime, plankDisplayList, plankTopList, plankDownList));
    }

    /// <summary>
    /// One entry carries whole arrays of times and intensities, so InsertTime handling for it rests
    /// in WeatherCameraBloom.
    /// </summary>
    internal void AddCameraBloom(long[] times,float[] intensitys)
    {
        weatherList.Add(new WeatherCameraBloom(times, intensitys, fastBloomScript));
    }

    /// <summary>
    /// Must be called after the entries are queued; Update stays idle until then.
    /// </summary>
    public void StartPlay()
    { //变速
        startPlay = true;
    }

    // Update is called once per frame 
    void Update()
    {
        if (!startPlay)
        { //变速
            return;
        }
        // Strict less-than: an entry starts only on the first frame after PlayTicks passes its
        // InsertTime. Several can start in one frame.
        while (weatherIndex < weatherList.Count && weatherList[weatherIndex].InsertTime < songPlayer.PlayTicks)
        {
            runningWeathers.Add(weatherList[weatherIndex++]);
        }
        for (int i = 0; i < runningWeathers.Count; i++)
        {
            // Every running entry gets the same Time.deltaTime; each entity adds these up as
            // seconds against its own duration.
            runningWeathers[i].Update(Time.deltaTime);
            if (!runningWeathers[i].NeedRunning)
            {
                // The decrement revisits the slot that the next entry has just shifted into, so no
                // entry is skipped in this frame.
                runningWeathers.RemoveAt(i--);
            }
        }
    }

    /// <summary>
    /// Registers a cloud for later season fades; no colour is applied here.
    /// </summary>
    internal void AddCloudSpriteRenderer(SpriteRenderer spriteRenderer)
    {
        cloudList.Add(spriteRenderer);
    }

    /// <summary>
    /// The pair is stored by value; UIB_WeatherBeatLine reads the colour of the first pair as the
    /// fade's start.
    /// </summary>
    internal void AddBeatLineRenderer(SpriteRenderer topRenderer, SpriteRenderer frontRenderer)
    {
        beatLineList.Add(new ReplaceRenderer(topRenderer, frontRenderer));
    }
    
    /// <summary>
    /// Colours the new plank for the current season before it is stored, so planks made in the
    /// middle of a song match the scene.
    /// </summary>
    internal void AddUIBPlankRendder(SpriteRenderer plankDisplayRenderer,SpriteRenderer plankTopRenderer, SpriteRenderer plankDownRenderer)
    {
        plankDisplayRenderer.color = plankDisplayColor[currentSeasonIndex];
        plankTopRenderer.color = plankTopColor[currentSeasonIndex];
        plankDownRenderer.color = plankDownColor[currentSeasonIndex];
        plankDisplayList.Add(plankDisplayRenderer);
        plankTopList.Add(plankTopRenderer);
        plankDownList.Add(plankDownRenderer);
    }

    /// <summary>
    /// Exact, case-sensitive matching; any other string, including null, returns 0.
    /// </summary>
    private int GetSeasonIndex(string seasonName)
    {
        int index = 0;
        if (seasonName == "dawn")
        {
            index = 1;
        }
        else if (seasonName == "night")
        {
            index = 2;
        }
        else if (seasonName == "star")
        {
            index = 3;
        }
        else if (seasonName == "thriller")
        {
            index = 4;
        }
        else if (seasonName == "aurora")
        {
            index = 5;
        }
        else if (seasonName == "yozora")
        {
            index = 6;
        }
        return index;
    }

    internal Color GetCurrentSeasonBeatLineFrontColor()
    {
        return seasonBeatLineFrontColors[currentSeasonIndex];
    }

    internal Color GetCurrentSeasonBeatLineTopColor()
    {
        return seasonBeatLineTopColors[currentSeasonIndex];
    }

    /// <summary>
    /// Takes any index; an index outside 0 to 6 throws from the array access.
    /// </summary>
    internal Color GetCloudColor(int seasonIndex)
    {
        return seasonCloudColor[seasonIndex];
    }

    internal Color GetCurrentCloudColor()
    {
        return seasonCloudColor[currentSeasonIndex];
    }

    /// <summary>
    /// Duplicate sprite names are not rejected: the later index overwrites the earlier one, so for
    /// example two sprites named the same at 1 and 4 map to 4.
    /// </summary>
    private void Init()
    {
        if (inited)
        {
            return;
        }
        inited = true;
        bgIndices.Clear();
        for (int i = 0; i < bgStore.Length; i++) bgIndices[bgStore[i].name] = i;
    }
}

namespace Musync.Scripts.Weather
{
    /// <summary>
    /// Pairs a main renderer with its "Inv" partner so that a sprite or colour fade can handle
    /// both. The no value is 0 unless the three-argument constructor is used.
    /// </summary>
    public struct ReplaceRenderer
    {
        private int no;
        private SpriteRenderer spriteRenderer;
        private SpriteRenderer invSpriteRenderer;

        public ReplaceRenderer(SpriteRenderer spriteRenderer, SpriteRenderer invSpriteRenderer)
        {
            this.no = 0;
            this.spriteRenderer = spriteRenderer;
            this.invSpriteRenderer = invSpriteRenderer;
        }

        public ReplaceRenderer(int no, SpriteRenderer spriteRenderer, SpriteRenderer invSpriteRenderer)
        {
            this.no = no;
            this.spriteRenderer = spriteRenderer;
            this.invSpriteRenderer = invSpriteRenderer;
        }

        public ReplaceRenderer(ReplaceRenderer replaceRenderer)
        {
            // Copies all three fields at once, because a struct constructor may assign this.
            this = replaceRenderer;
        }

        public int No { get { return no; } }
        public SpriteRenderer SpriteRenderer { get { return spriteRenderer; } }
        public SpriteRenderer InvSpriteRenderer { get { return invSpriteRenderer; } }

    }
}
namespace Musync.Scripts.UIB
{

    /// <summary>
    /// Runs two steps at once. It crossfades the Inv renderer's old sprite into sprite B on the
    /// InvInv renderer over the entry's duration. It also waits until the main beat light's alpha
    /// falls below 0.1 to swap in sprite A, so the swap is hidden. It stays running until both
    /// steps are done.
    /// </summary>
    public class UIB_WeatherBeatLight : WeatherEntity
    {
        private Sprite spriteA, spriteB;
        private SpriteRenderer beatLightSpriteRenderer, beatLightUIBSpriteRenderer, beatLightInvSpriteRenderer, beatLightInvInvSpriteRenderer;
        private float changeTime, changeShift;
        private bool step1, step2;

        public UIB_WeatherBeatLight(long insertTime, Sprite spriteA, Sprite spriteB, long endTime,
            SpriteRenderer beatLightSpriteRenderer, SpriteRenderer beatLightUIBSpriteRenderer, SpriteRenderer beatLightInvSpriteRenderer
            , SpriteRenderer beatLightInvInvSpriteRenderer)
        {
            this.InsertTime = insertTime;
            this.spriteA = spriteA;
            this.spriteB = spriteB;
            this.beatLightSpriteRenderer = beatLightSpriteRenderer;
            this.beatLightUIBSpriteRenderer = beatLightUIBSpriteRenderer;
            this.beatLightInvSpriteRenderer = beatLightInvSpriteRenderer;
            this.beatLightInvInvSpriteRenderer = beatLightInvInvSpriteRenderer;
            NeedRunning = true;

            // Dividing by 10,000,000 turns the time span into seconds, to match Time.deltaTime; a
            // span of 5,000,000 gives 0.5 s.
            changeTime = (endTime - insertTime) / 10000000.0f;
            // Counts down from the full duration; the equality test below uses this to find the
            // first frame.
            changeShift = changeTime;
        }

        public override void Update(float deltaTime)
        {
            if (!step2)
            {
                // This holds only before the first subtraction, so sprite B is placed on the
                // fade-in renderer once.
                if (changeShift == changeTime)
                {
                    beatLightInvInvSpriteRenderer.sprite = spriteB;
                }
                changeShift -= deltaTime;
                // For a 2 s change after 0.5 s, change is 0.75: the Inv alpha is 0.75 and the
                // InvInv alpha is 0.25.
                float change = (changeShift / changeTime);
                //计算inv的透明度
                beatLightInvSpriteRenderer.color = new Color(1, 1, 1, change);
                beatLightInvInvSpriteRenderer.color = new Color(1, 1, 1, 1.0f - change);
                // At the end sprite B moves onto the Inv renderer at full opacity and the InvInv
                // renderer is emptied, so one renderer holds the result for the next fade.
                if (changeShift < 0)
                {
                    step2 = true;
                    beatLightInvSpriteRenderer.color = Color.white;
                    beatLightInvSpriteRenderer.sprite = spriteB;
                    beatLightInvInvSpriteRenderer.sprite = null;
                }
            }
            if (!step1)
            {
                // This alpha is set by other code; the entry does not finish until it drops below
                // 0.1.
                if (beatLightSpriteRenderer.color.a < 0.1f)
                {
                    step1 = true;
                    beatLightSpriteRenderer.sprite = spriteA;
                    beatLightUIBSpriteRenderer.sprite = spriteA;
                }
            }
            if (step1 && step2)
            {
                NeedRunning = false;
            }
        }
    }

    /// <summary>
    /// Fades every registered beat line pair from the current colours of the first pair to the
    /// season's front and top colours over the entry's duration.
    /// </summary>
    public class UIB_WeatherBeatLine : WeatherEntity
    {
        private Color frontSeasonColor, topSeasonColor, frontStartColor, topStartColor;
        private List<ReplaceRenderer> beatLineList;
        private float changeTime, changeShift;

        public UIB_WeatherBeatLine(long insertTime, Color frontSeasonColor, Color topSeasonColor, long endTime, List<ReplaceRenderer> beatLineList)
        {
            this.InsertTime = insertTime;
            this.beatLineList = beatLineList;
            this.frontSeasonColor = frontSeasonColor;
            this.topSeasonColor = topSeasonColor;
            this.NeedRunning = true;

            changeTime = (endTime - insertTime) / 10000000.0f;
            changeShift = 0.0f;
        }

        public override void Update(float deltaTime)
        {
            // A changeShift of zero marks the first frame, when the start colours are sampled.
            // With no beat lines the entry ends at once.
            if (changeShift == 0.0f)
            {
                if (beatLineList.Count < 1)
                {
                    NeedRunning = false;
                    return;
                }
                frontStartColor = beatLineList[0].SpriteRenderer.color;
                topStartColor = beatLineList[0].InvSpriteRenderer.color;
            }
            changeShift += deltaTime;
            float change = (changeShift / changeTime);
            // Color.Lerp clamps t to the range 0 to 1, so a large frame time cannot overshoot the
            // target.
            Color c1 = Color.Lerp(frontStartColor, frontSeasonColor, change);
            Color c2 = Color.Lerp(topStartColor, topSeasonColor, change);
            for (var i = 0; i < beatLineList.Count; i++)
            {
                beatLineList[i].SpriteRenderer.color = c1;
                beatLineList[i].InvSpriteRenderer.color = c2;
            }
            // The final frame sets the exact target colours, so rounding in the last step leaves
            // nothing behind.
            if (changeShift >= changeTime)
            {
                NeedRunning = false;
                for (int i = 0; i < beatLineList.Count; i++)
                {
                    beatLineList[i].SpriteRenderer.color = frontSeasonColor;
                    beatLineList[i].InvSpriteRenderer.color = topSeasonColor;
                }
            }
        }
    }

    /// <summary>
    /// Fades all clouds toward the season colour, starting from the first cloud's colour and
    /// keeping each cloud's own alpha while the fade runs.
    /// </summary>
    public class UIB_WeatherCloud : WeatherEntity
    {
        private Color startColor, seasonColor;
        private List<SpriteRenderer> cloudRendererList;
        private float changeTime, changeShift;

        public UIB_WeatherCloud(long insertTime, Color seasonColor, long endTime, List<SpriteRenderer> cloudList)
        {
            this.InsertTime = insertTime;
            this.seasonColor = seasonColor;
            this.cloudRendererList = cloudList;
            this.NeedRunning = true;

            changeTime = (endTime - insertTime) / 10000000.0f;
            changeShift = 0.0f;
        }

        public override void Update(float deltaTime)
        {
            if (changeShift == 0.0f)
            {
                if (cloudRendererList.Count < 1)
                {
                    NeedRunning = false;
                    return;
                }
                startColor = cloudRendererList[0].color;
            }
            changeShift += deltaTime;

            for (int i = 0; i < cloudRendererList.Count; i++)
            {
                Color c = Color.Lerp(startColor, seasonColor, changeShift / changeTime);
                // The alpha is restored per cloud, so only the RGB channels fade.
                c.a = cloudRendererList[i].color.a;
                cloudRendererList[i].color = c;
            }
            // Strict greater-than, unlike the other fades. The final assignment uses seasonColor
            // whole, its alpha included.
            if (changeShift > changeTime)
            {
                NeedRunning = false;
                for (int i = 0; i < cloudRendererList.Count; i++)
                {
                    cloudRendererList[i].color = seasonColor;
                }
            }
        }
    }

    /// <summary>
    /// Fades the three parallel plank lists to the season's display, top and down colours, keeping
    /// each renderer's alpha both during the fade and at the end.
    /// </summary>
    public class UIB_WeatherPlank : WeatherEntity
    {
        private Color displaySeasonColor, topSeasonColor, downSeasonColor, displayStartColor, topStartColor, downStartColor;
        private List<SpriteRenderer> plankDisplayList, plankTopList, plankDownList;
        private float changeTime, changeShift;

        public UIB_WeatherPlank(long insertTime, Color displayColor, Color topColor, Color downColor, long endTime, List<SpriteRenderer> plankDisplayList, List<SpriteRenderer> plankTopList, List<SpriteRenderer> plankDownList)
        {
            this.InsertTime = insertTime;
            this.displaySeasonColor = displayColor;
            this.topSeasonColor = topColor;
            this.downSeasonColor = downColor;
            this.plankDisplayList = plankDisplayList;
            this.plankTopList = plankTopList;
            this.plankDownList = plankDownList;
            this.NeedRunning = true;

            changeTime = (endTime - insertTime) / 10000000.0f;
            changeShift = 0.0f;
        }

        public override void Update(float deltaTime)
        {
            if (changeShift == 0.0f)
            {
                if (plankDisplayList.Count < 1)
                {
                    NeedRunning = false;
                    return;
                }
                displayStartColor = plankDisplayList[0].color;
                topStartColor = plankTopList[0].color;
                downStartColor = plankDownList[0].color;
            }
            changeShift += deltaTime;
            float change = (changeShift / changeTime);
            Color displayCharge = Color.Lerp(displayStartColor, displaySeasonColor, change);
            Color topCharge = Color.Lerp(topStartColor, topSeasonColor, change);
            Color downCharge = Color.Lerp(downStartColor, downSeasonColor, change);

            // Indexes the top and down lists with the display list's count, which relies on all
            // three having the same length.
            for (int i = 0; i < plankDisplayList.Count; i++)
            {
                displayCharge.a = plankDisplayList[i].color.a;
                plankDisplayList[i].color = displayCharge;

                topCharge.a = plankTopList[i].color.a;
                plankTopList[i].color = topCharge;

                downCharge.a = plankDownList[i].color.a;
                plankDownList[i].color = downCharge;
            }
            // The season colour fields take each renderer's alpha before assignment, so the final
            // colour keeps that plank's transparency.
            if (changeShift >= changeTime)
            {
                NeedRunning = false;
                for (int i = 0; i < plankDisplayList.Count; i++)
                {
                    displaySeasonColor.a = plankDisplayList[i].color.a;
                    plankDisplayList[i].color = displaySeasonColor;
                    topSeasonColor.a = plankTopList[i].color.a;
                    plankTopList[i].color = topSeasonColor;
                    downSeasonColor.a = plankDownList[i].color.a;
                    plankDownList[i].color = downSeasonColor;
                }
            }
        }

    }

    /// <summary>
    /// Fades the track renderer, all four channels including alpha, to the season colour. On its
    /// first frame it also makes its season the controller's current season.
    /// </summary>
    public class UIB_WeatherTrack : WeatherEntity
    {
        private UIB_WeatherController weatherController;
        private Color seasonColor, startColor;
        private int seasonIndex;
        private SpriteRenderer trackSpriteRenderer;
        private float changeTime, changeShift;
        public UIB_WeatherTrack(long insertTime, Color seasonColor, long endTime, SpriteRenderer trackSpriteRenderer, int seasonIndex, UIB_WeatherController weatherController)
        {
            this.weatherController = weatherController;
            this.InsertTime = insertTime;
            this.seasonColor = seasonColor;
            this.trackSpriteRenderer = trackSpriteRenderer;
            this.seasonIndex = seasonIndex;
            this.NeedRunning = true;

            changeTime = (endTime - insertTime) / 10000000.0f;
            changeShift = 0.0f;
        }

        public override void Update(float deltaTime)
        {
            if (changeShift == 0.0f)
            {
                startColor = trackSpriteRenderer.color;
                // From this frame on, planks registered through AddUIBPlankRendder take the new
                // season's colours.
                weatherController.currentSeasonIndex = seasonIndex;
            }
            changeShift += deltaTime;
            // For a 1 s fade 0.25 s in, the colour is a quarter of the way from the start colour
            // to the season colour.
            trackSpriteRenderer.color = Color.Lerp(startColor, seasonColor, changeShift / changeTime);

            if (changeShift >= changeTime)
            {
                NeedRunning = false;
                trackSpriteRenderer.color = seasonColor;
            }
        }

    }

}
