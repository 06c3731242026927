/*
 * Controls one pooled plain long note. Reset positions the note and sizes its body, and each
 * Update keeps it at the chart distance, plays the hit sound, and judges an unhit head as a miss
 * once it is late. After a hit the hold lasts while Holding finds a finger or button on that
 * track; releasing before checkEndTime ends the hold, and holding pays combos every ComboInterval.
 * At EndTime, EndKnock pays the remaining combos if the note is still held and recycles the object
 * to the factory.
 */
using System.Collections;
using UnityEngine;
using BMSLib;

/// <summary>
/// UI0 的长条：头部判定、按住连击、尾部补足连击（UI0 的谱面没有子长条）
/// </summary>
public class UI0_LongNoteScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer longNoteHeadRenderer;
    public SpriteRenderer longNoteLoopRenderer;
    public Animator headAnimator;
    public UI0_LongNoteEffectScript longNoteEffectScript;

    internal LongNote longNote;
    private Transform trans;
    private UI0_SongPlayer songPlayer;
    private UI0_NoteFactory noteFactory;
    private bool played;
    private bool miss;
    private bool knocking;
    private bool endKnock;
    private float comboCheckShift;
    private long comboStartTime;
    private long checkEndTime;

    public void Reset()
    {
        // References are cached only once per pooled object; longNote must be set before each
        // Reset.
        if (songPlayer == null)
        {
            songPlayer = longNote.bmsPlayer as UI0_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
        }
        played = false;
        miss = false;
        knocking = false;
        endKnock = false;
        longNoteEffectScript.SetLongNote(longNote);
        // Hold checks stop a sixteenth of a beat before EndTime, in ticks of 10,000,000 per
        // second.
        checkEndTime = longNote.EndTime - (long)(songPlayer.BeatTime * 1E7f / 16);
        comboStartTime = longNote.InsertTime + 900000L;
        // The body's height is the note's duration multiplied by the speed at its start time.
        longNoteLoopRenderer.transform.localScale = new Vector3(1, longNote.ElapsedTime * songPlayer.GetSpeedL(longNote.InsertTime), 1);
        trans.position = new Vector3(songPlayer.TrackX[longNote.Track], songPlayer.GetDistance(longNote.InsertTime), 0);
    }

    private void Update()
    {
        if (longNote == null) return;
        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(longNote.InsertTime), 0);
        PlayHitEffect();
        if (!longNote.Knocked)
        {
            // 长条miss
            if (longNote.InsertTime < songPlayer.PlayTicks - 2500000L)
            {
                Knock(songPlayer.PlayTicks);
            }
            return;
        }
        if (knocking)
        {
            // A release before checkEndTime drops the hold; near the end a release is tolerated.
            if (!Holding() && songPlayer.PlayTicks < checkEndTime)
            {
                LiftUp();
            }
            else if (comboStartTime < songPlayer.PlayTicks && !endKnock)
            {
                // The first hold combo comes about BeatTime / 6 seconds after comboStartTime (0.09
                // s past the head), then one every ComboInterval.
                comboCheckShift -= Time.deltaTime;
                if (comboCheckShift < 0f)
                {
                    // 长条连击
                    comboCheckShift = longNote.ComboInterval;
                    songPlayer.comboScript.ComboCombo(longNote.Combo);
                    songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
                }
            }
        }
        if (longNote.EndTime < songPlayer.PlayTicks)
        {
            EndKnock();
        }
    }

    /// <summary>
    /// 按住：该轨道所在半屏上有手指，或该轨道的按键按着
    /// </summary>
    private bool Holding()
    {
        TouchButtonClass.FingerTouch button = TouchButtonClass.GetFingerTouchButtonsByTrack(longNote.Track);
        if (button != null && button.onScreen) return true;
        // Any on-screen finger in the track's half counts, not only a finger tied to this note.
        foreach (TouchButtonClass.FingerTouch finger in TouchButtonClass.GetFingerTouchs(longNote.Track))
        {
            if (finger.onScreen) return true;
        }
        return false;
    }

    /// <summary>
    /// 与 UI0_NoteScript 相同：Auto 到判定时刻即响，Enhance/Standard 击中才响，Off 不响
    /// </summary>
    private void PlayHitEffect()
    {
        if (played || songPlayer.HitEffectSetting == HitEffectMode.Off) return;
        if (songPlayer.HitEffectSetting == HitEffectMode.Auto
            ? longNote.InsertTime < songPlayer.PlayTicks + JudgeGrade.ScriptDelay
            : longNote.Knocked && !miss)
        {
            // Enhance plays at volume 1.2, while Auto and Standard play at 1.
            songPlayer.PlayNoteHitEffectSound(songPlayer.HitEffectSetting == HitEffectMode.Enhance ? 1.2f : 1f);
            played = true;
        }
    }

    public bool Knock(long knockTime)
    {
        // A refused knock changes nothing.
        if (!longNote.Knock(knockTime))
            return longNote.Knocked;
        headAnimator.Play(songPlayer.GetJudgeGradeAnimStateName(longNote.KnockGrade));
        songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
        // The score shown depends on how far the knock time is from the note's time.
        songPlayer.judgeMessageScript.PlayJudgeScore(JudgeGrade.GetJudgeGradeScore(knockTime - longNote.InsertTime));
        songPlayer.paneleffectScript.PlayEffect(longNote);
        comboCheckShift = songPlayer.BeatTime / 6f;
        // Grades below 4 start the hold and add one combo for the head; higher grades are a miss
        // and break the combo.
        if (longNote.KnockGrade < 4)
        {
            knocking = true;
            longNote.Knocking = true;
            songPlayer.comboScript.AddOne();
            longNoteEffectScript.Play();
        }
        else
        {
            miss = true;
            songPlayer.comboScript.BreakCombo();
        }
        return longNote.Knocked;
    }

    private void EndKnock()
    {
        if (endKnock) return;
        endKnock = true;
        float time = 0.1f;
        // Only a hold that lasted to the end gets the tail grade and the longer 0.6 s recycle
        // delay.
        if (knocking)
        {
            // 尾部：补足未交出的按住连击
            songPlayer.judgeMessageScript.Play(longNote.KnockGrade);
            songPlayer.comboScript.ComboCombo(longNote.RemainingCombo + 1);
            longNoteEffectScript.Stop();
            time = 0.6f;
        }
        StartCoroutine(Recycle(time));
    }

    private void LiftUp()
    {
        // Nothing sets knocking again for this note, so there are no more hold combos until the
        // object is reused.
        knocking = false;
        longNote.Knocking = false;
        longNoteEffectScript.Stop();
    }

    IEnumerator Recycle(float time)
    {
        yield return new WaitForSeconds(time);
        noteFactory.RecycleLongNote(this);
        gameObject.SetActive(false);
    }

    public void Lost(long lostTime)
    {
    }
}
