/*
 * Loops a sprite animation and raises a line sprite during a chain of ToiletRollLine notes. The
 * frame animation advances one sprite every 1/7 s, regardless of the song. RaseRollLineAdd links a
 * line to the tail of the chain through nextRollLine, and RaseRollLineAb makes a line current at
 * once and computes its rise window. Update slides the current line from local y -0.32 up to 0.32
 * across that window, then moves on to the next link or clears the chain.
 */
using BMSLib;
using UnityEngine;

/// <summary>卫生纸</summary>
public class ALVOVIO_ToiletRollScript : MonoBehaviour
{
    public ALVOVIO_SongPlayer songPlayer;
    public SpriteRenderer toiletRollRenderer, toiletRollLineRenderer;
    private Transform toiletRollLineTrans;

    public Sprite[] toiletRollSprites;
    int frameIndex;
    /// <summary>
    /// Seconds per animation frame, so about seven sprites per second.
    /// </summary>
    float frameTime = 1 / 7f;
    float frameShift;

    long beatIndex;

    void Start()
    {
        toiletRollLineTrans = toiletRollLineRenderer.transform;
        toiletRollLineRenderer.enabled = false;
    }

    bool rollLineRaseing;
    long startRaseTime;
    long raseTime;
    ToiletRollLine toiletRollLine;
    void Update()
    {
        // The line is hidden before its rise window opens and after the chain runs out.
        if (toiletRollLine != null && startRaseTime < songPlayer.PlayTicks)
        {
            var remainderTime = startRaseTime + raseTime - songPlayer.PlayTicks;
            if (remainderTime > 0)
            {
                // time runs from 1 down to 0 over the window. For example, raseTime 1000 with 250
                // left gives 0.25, so y = 0.32 - 0.16 = 0.16.
                var time = (float)remainderTime / raseTime;
                toiletRollLineRenderer.enabled = true;
                toiletRollLineTrans.localPosition = new Vector3(0, 0.32f - time * 0.64f, 0);
            }
            else
            {
                startRaseTime = 0;
                if (toiletRollLine.nextRollLine != null)
                {
                    // The next link starts right away with its own window; if that window has
                    // already passed, it finishes on the next frame.
                    RaseRollLineAb(toiletRollLine.nextRollLine);
                }
                else
                {
                    toiletRollLine = null;
                }
            }
        }
        else
        {
            toiletRollLineRenderer.enabled = false;
        }

        frameShift -= Time.deltaTime;
        if (frameShift < 0)
        {
            // Wraps back to the first sprite after the last one.
            frameIndex = (frameIndex + 1) >= toiletRollSprites.Length ? 0 : frameIndex + 1;
            toiletRollRenderer.sprite = toiletRollSprites[frameIndex];
            frameShift = frameTime;
        }
    }

    /// <summary>
    /// Walks to the tail so that lines play in the order they were added; with no current line, the
    /// new one starts immediately.
    /// </summary>
    internal void RaseRollLineAdd(ToiletRollLine toiletRollLine)
    {
        if (this.toiletRollLine != null)
        {
            var rollLine = this.toiletRollLine;
            while (rollLine.nextRollLine != null)
            {
                rollLine = rollLine.nextRollLine;
            }
            rollLine.nextRollLine = toiletRollLine;
        }
        else
        {
            RaseRollLineAb(toiletRollLine);
        }
    }

    internal void RaseRollLineAb(ToiletRollLine toiletRollLine)
    {
        this.toiletRollLine = toiletRollLine;
        // The rise starts 2/5 of the way through the note's span and lasts half of it. Example:
        // insert 0, end 1000 gives a start of 400 and a length of 500, so the rise ends at 900.
        // Integer division truncates.
        startRaseTime = toiletRollLine.InsertTime + (toiletRollLine.EndTime - toiletRollLine.InsertTime) * 2 / 5;
        raseTime = (toiletRollLine.EndTime - toiletRollLine.InsertTime) / 2;
        // Parks the line at the bottom until Update begins moving it.
        toiletRollLineTrans.localPosition = new Vector3(0, -0.32f, 0);
    }

    /// <summary>
    /// Note type that carries only an end time and the chain link. It is built already knocked, its
    /// Knock always succeeds after recording the time, and its Play does nothing.
    /// </summary>
    public class ToiletRollLine : NoteEntity
    {
        internal ToiletRollLine nextRollLine;
        public ToiletRollLine(long insertTime, int track, long endTime, IBMSPlayer bmsPlayer) : base(insertTime, track, "ToiletRollLine", bmsPlayer)
        {
            Type = NoteType.BeatLine;
            EndTime = endTime;
            Knocked = true;
        }
        public long EndTime { get; private set; }

        public override bool Knock(long knockTime)
        {
            KnockTime = knockTime;
            return true;
        }

        public override void Play()
        {
        }
    }
}
