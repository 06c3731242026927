/*
 * Plays the judgement label for a hit note as a 16-frame sprite flash at 30 frames per second. It
 * also fades a lens overlay whose brightness is the sum of the active flashes. Play chooses the
 * sprite set from the note's KnockGrade and queues a lens for plain and long notes. Update steps
 * the frames, mirrors them on the inverted renderer at 30% alpha, and ages each lens.
 */
using BMSLib;
using System.Collections.Generic;
using UnityEngine;

public class UIA_JudgeMessageScript : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    private Transform spriteTrans;
    public SpriteRenderer spriteInvRenderer;
    public Sprite[] exSprites;
    public Sprite[] exactSprites;
    public Sprite[] greatSprites;
    public Sprite[] rightSprites;
    public Sprite[] missSprites;
    private Sprite[] currentSprites;
    private int count;
    private float playShiftLength;
    private float playShift;

    public SpriteRenderer lensRenderer;
    private List<UIA_Lens> lensList = new List<UIA_Lens>();

    void Start()
    {
        playShiftLength = 1f / 30f;
        spriteTrans = transform;
    }
    
    internal void Play(NoteEntity noteEntity)
    {
        switch (noteEntity.KnockGrade)
        {
            // Grades 0 to 3 map to their own sprite sets, and any other grade shows the miss
            // sprites.
            case 0: currentSprites = exSprites; break;
            case 1: currentSprites = exactSprites; break;
            case 2: currentSprites = greatSprites; break;
            case 3: currentSprites = rightSprites; break;
            default: currentSprites = missSprites; break;
        }
        // Setting count to -1 and playShift to 0 makes the next Update show frame 0 at once.
        count = -1;
        playShift = 0f;

        switch (noteEntity.Type)
        {
            case NoteEntity.NoteType.Note: lensList.Add(new UIA_Lens(0.3f, 0.3f)); break;
            case NoteEntity.NoteType.LongNote: lensList.Add(new UIA_Lens()); break;
        }
    }

    void Update()
    {
        if (currentSprites == null)
        {
            spriteRenderer.sprite = null;
            spriteInvRenderer.sprite = null;
            return;
        }
        
        playShift -= Time.deltaTime;
        if (playShift < 0f)
        {
            playShift = playShiftLength;

            if ((count += 1) > 15)
            {
                currentSprites = null;
                return;
            }

            int ctI = 1;
            float scale = 190f;
            // For frames 3 to 15, alpha falls linearly from 0.3 at count 3 to 0 at count 15.
            // Frames 0 to 2 are set below: a larger sprite 0 at full alpha, then sprite 1 at 0.3,
            // then sprite 1 at full alpha.
            float alpha = 0.3f * ((15 - count) / 12f);
            switch (count)
            {
                case 0: ctI = 0; scale = 205f; alpha = 1f; break;
                case 1: ctI = 1; scale = 190f; alpha = 0.3f; break;
                case 2: alpha = 1f; break;
                default: break;
            }

            spriteRenderer.sprite = currentSprites[ctI];
            spriteRenderer.color = new Color(1, 1, 1, alpha);
            spriteTrans.localScale = new Vector3(scale, scale, 1f);
            spriteInvRenderer.sprite = currentSprites[ctI];
            spriteInvRenderer.color = new Color(1f, 1f, 1f, alpha * 0.3f);
        }

        // Lenses age only in frames where a label is still playing, because the early returns
        // above skip this block.
        if (lensList.Count > 0)
        {
            float maxAlpha = 0f;
            for (int i = 0; i < lensList.Count; i++)
            {
                maxAlpha += lensList[i].CcAlpha(Time.deltaTime);
                if (lensList[i].Finish)
                {
                    lensList.RemoveAt(i);
                }
            }
            lensRenderer.color = new Color(1, 1, 1, maxAlpha > 0.3f ? 0.3f : maxAlpha);
        }
    }

    private class UIA_Lens
    {
        private float engine;
        private float time;
        private float timeShift;

        internal UIA_Lens(float engine, float time)
        {
            this.engine = engine;
            this.time = time;
            timeShift = time;
        }

        internal UIA_Lens() : this(0.04f, 0.3f)
        {
            
        }

        internal bool Finish { get { return timeShift < 0f; } }

        /// <summary>
        /// Alpha falls linearly from engine to 0 over time seconds, so a note lens starts at 0.3
        /// and a long-note lens at 0.04.
        /// </summary>
        internal float CcAlpha(float elapsedTime)
        {
            timeShift -= elapsedTime;
            return engine * timeShift / time;
        }
    }
}
