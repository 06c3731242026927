/*
 * Spawns and retires the background panel effects shown when notes are judged. PlayEffect takes a
 * pooled sheath from the note factory, chooses its animation number, position, scale and rotation
 * from the note's type, track and grade, and stamps its end time from the song clock. Update
 * advances the long-note sweep value and hands expired sheaths back to the factory.
 */
using UnityEngine;
using System.Collections.Generic;
using BMSLib;
public class UI0_PanelEffectScript : MonoBehaviour
{
    public UI0_SongPlayer songPlayer;

    private int longNoteUp;
    private int longNoteRotation;

    /// <summary>
    /// Indexed by track, so tracks must be 0 to 7; tracks 0 and 1 sit at x = 0.
    /// </summary>
    internal int[] longNotePanelEffectPositionX = new int[8]
    { 0, 0, -300, -250, -200, 200, 250, 300, };

    /// <summary>
    /// Starts at 1, so a non-plain note on a track with no earlier effect uses animation 1.
    /// </summary>
    private int[] lastEffectNoByTrack = new int[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
    private List<PanelEffectSheath> playingPanelEffectList = new List<PanelEffectSheath>();

    void Start()
    {
    }

    void Update()
    {
        // The per-frame step is truncated: at 60 fps, 500 × 0.0167 ≈ 8.3 becomes 8, and the value
        // wraps to stay within 0 to 357.
        longNoteUp = (longNoteUp + (int)(500f * Time.deltaTime)) % 358;
        longNoteRotation += (int)(1380f * Time.deltaTime);
        for (int i = 0; i < playingPanelEffectList.Count; i++)
        {
            if (playingPanelEffectList[i].EndTime < songPlayer.PlayTicks)
            {
                songPlayer.noteFactory.RecyclePanelEffectSheath(playingPanelEffectList[i]);
                // Stepping i back keeps the element that slid into slot i from being skipped.
                playingPanelEffectList.RemoveAt(i--);
            }
        }
    }

    internal void PlayEffect(NoteEntity noteEntity)
    {
        PanelEffectSheath panelEffectSheath = null;
        panelEffectSheath = songPlayer.noteFactory.GetPanelEffect();

        // Plain notes draw a fresh number from 1 to 3, since the integer Range excludes 4; other
        // note types repeat the track's last number.
        int effectNo = lastEffectNoByTrack[noteEntity.Track];
        if (noteEntity.Type == NoteEntity.NoteType.Note) //取每个键的效果
        {
            effectNo = UnityEngine.Random.Range(1, 4);
        }
        lastEffectNoByTrack[noteEntity.Track] = effectNo; 

        if (noteEntity.Type == NoteEntity.NoteType.Note )
            panelEffectSheath.trans.localPosition = this.GetRandomPosition(); //随机位置
        else
            panelEffectSheath.trans.localPosition = GetPositionByLongNoteTrack(noteEntity.Track);

        panelEffectSheath.trans.localScale = GetScale(noteEntity.KnockGrade);

        if (noteEntity.Type == NoteEntity.NoteType.Note)
            panelEffectSheath.trans.localRotation = Quaternion.Euler(Vector3.zero);
        else
            panelEffectSheath.trans.localRotation = Quaternion.Euler(new Vector3(0, 0, longNoteUp));

        panelEffectSheath.panelEffectAnimator.Play("Playing" + effectNo);
        panelEffectSheath.InsertTime = songPlayer.PlayTicks;
        playingPanelEffectList.Add(panelEffectSheath);
    }

    internal Vector3 GetScale(int judgeGrade)
    {
        // Grades 0, 1 and 2 map to 140, 100 and 80; any other grade leaves a zero scale, so the
        // effect is not visible.
        Vector3 s = Vector3.zero;
        switch (judgeGrade)
        {
            case 0:
                s = new Vector3(140, 140);
                break;
            case 1:
                s = new Vector3(100, 100);
                break;
            case 2:
                s = new Vector3(80, 80);
                break;
        }
        return s;
    }

    internal Vector3 GetRandomPosition()
    {
        Vector3 p = Vector3.zero;
        int r = UnityEngine.Random.Range(0,10);
        if (r < 1) //10%
        {
            p.x = UnityEngine.Random.Range(-380, -280);
        }
        else if (1 <= r && r < 5) //40%
        {
            p.x = UnityEngine.Random.Range(-280, -60);
        }
        else if (5 <= r && r < 9)//40%
        {
            p.x = UnityEngine.Random.Range(60, 280);
        }
        else //10%
        {
            p.x = UnityEngine.Random.Range(280, 380);
        }
        // Integer Range excludes its upper bound, so x reaches at most 379 and y spans -220 to
        // 223.
        p.y = UnityEngine.Random.Range(-220, 224);
        return p;
    }

    internal Vector3 GetPositionByLongNoteTrack(int track)
    {
        // y equals longNoteUp - 220, so it sweeps from -220 to 137; with longNoteUp at 100 it is
        // -120.
        return new Vector3(longNotePanelEffectPositionX[track], 50 + longNoteUp - 270, 0);
    }

    public class PanelEffectSheath
    {
        internal Animator panelEffectAnimator;
        internal Transform trans;

        internal PanelEffectSheath(GameObject panelEffect)
        {
            this.panelEffectAnimator = panelEffect.GetComponent<Animator>();
            this.trans = panelEffectAnimator.transform;
        }

        /// <summary>
        /// Write-only: storing a start time sets EndTime 5,000,000 ticks later, which Update
        /// compares with PlayTicks.
        /// </summary>
        internal long InsertTime
        {
            set
            {
                this.EndTime = value + 5000000;
            }
        }
        internal long EndTime
        {
            get;
            private set;
        }
    }
}
