/*
 * Shows one segment of a long note and the small detail objects laid along it. Each frame it may
 * play the segment's hit sound and scales the head and each detail by camera distance. While the
 * parent note is held, it recycles the details in proportion to how much of the segment has
 * passed. Knock and Lost mark the segment as finished and pull its recycle time forward. Recycle
 * returns the details and the segment to the note factory and clears the lists, so the object can
 * be reused.
 */
using BMSLib;
using System.Collections.Generic;
using UnityEngine;

public class UIE_LongNoteSubScript : MonoBehaviour, INoteEntityScript
{
    public SpriteRenderer subHeadRenderer;
    Transform subFaceTrans;
    Transform trans;

    internal LongNoteSub longNoteSub;
    internal int totalDetailCount;

    UIE_SongPlayer songPlayer;
    UIE_NoteFactory noteFactory;

    bool played;
    bool knocking;
    bool lost;

    PlayModeJudge playByMode;

    /// <summary>
    /// Filled by AddDetail and emptied only by Recycle; removeDetailIndex marks how many of its
    /// entries have already been returned.
    /// </summary>
    List<UIE_LongNoteDetailScript> detailsList = new List<UIE_LongNoteDetailScript>();

    internal bool isFirst;
    internal bool isLast;

    /// <summary>
    /// Assigned lazily, so callers can reach the transform before Reset has cached it.
    /// </summary>
    internal Transform Trans
    {
        get {
            if (trans == null)
            {
                trans = transform;
            }
            return trans;
        }
    }

    /// <summary>
    /// A delay in ticks added after EndTime before an unhit segment recycles itself.
    /// </summary>
    internal long longNoteDisappearTime;
    long subRecycleTime;
    int totalDetails;
    int removeDetailIndex;
    int detailIndex;

    /// <summary>
    /// Reads songPlayer, which Reset assigns, so Reset must run before this component's first
    /// frame.
    /// </summary>
    void Start()
    {
        switch (songPlayer.HitEffectSetting)
        {
            case HitEffectMode.Auto: playByMode = PlayHitEffectAuto; break;
            case HitEffectMode.Enhance: playByMode = PlayHitEffectEnhance; break;
            case HitEffectMode.Standard: playByMode = PlayHitEffectStandard; break;
            case HitEffectMode.Off: playByMode = DoNotPlayHitEffect; break;
        }
    }

    /// <summary>
    /// The Auto sound plays when the segment's time arrives, whether or not it was hit; Enhance and
    /// Standard play only after a knock.
    /// </summary>
    bool PlayHitEffectAuto(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.3f;

        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            songPlayer.PlayLongNoteSubHitEffectSound(vol);
            return played = true;
        }
        return false;
    }

    bool PlayHitEffectEnhance(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.55f;

        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(vol);
                return played = true;
            }
        }
        return false;
    }

    bool PlayHitEffectStandard(long knockTime, long playTime, long insertTime)
    {
        float vol = 0.3f;
        if (longNoteSub.Knocked && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                songPlayer.PlayLongNoteSubHitEffectSound(vol);
                return played = true;
            }
        }
        return false;
    }

    bool DoNotPlayHitEffect(long knockTime, long playTime, long insertTime)
    {
        return false;
    }

    internal void Reset()
    {
        if (songPlayer == null)
        {
            songPlayer = longNoteSub.bmsPlayer as UIE_SongPlayer;
            noteFactory = songPlayer.noteFactory;
            trans = transform;
            subFaceTrans = subHeadRenderer.transform;
        }

        // Starts true so Update removes details while the note is held. It is cleared once the
        // segment's end has passed or the segment is recycled.
        knocking = true;
        lost = false;
        played = false;
        // An unhit segment stays visible for longNoteDisappearTime past its end; Knock shortens
        // this to EndTime.
        subRecycleTime = longNoteSub.EndTime + longNoteDisappearTime;
    }

    /// <summary>
    /// Must be set for details to be removed; a value of 0 disables the proportional removal in
    /// Update.
    /// </summary>
    internal void AssemblePreFinish(int totalDetails)
    {
        this.totalDetails = totalDetails;
    }

    private void Update()
    {
        if (longNoteSub == null) { return; }

        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);

        // The head gets an extra factor of 1.2; the details are scaled without it.
        float uieLookScale = songPlayer.GetUIELookScale1(Vector3.Distance(Camera.main.transform.position, trans.position))*1.2f;
        subFaceTrans.transform.localScale = new Vector3(uieLookScale, uieLookScale, 1f);

        for (int i=0;i<detailsList.Count;i++)
        {
            uieLookScale = songPlayer.GetUIELookScale1(Vector3.Distance(Camera.main.transform.position, detailsList[i].transform.position));
            detailsList[i].transform.localScale = new Vector3(uieLookScale, uieLookScale, 1f);
        }

        //롱노트 노킹 중일 때만
        if (longNoteSub.LongNoteKnocking && knocking)
        {
            //이 롱노트가 자신의 예약 시간에 도달 했는 지
            if (longNoteSub.InsertTime < longNoteSub.bmsPlayer.PlayTicks && totalDetails > 0)
            {
                //전체_디테일_카운트 중 걸린_시간/(전체_시간) = 퍼센티지
                //전체_디테일_개수 * (퍼센티지) = 그에 해당하는 디테일 인덱스
                float perecentage = (float)(longNoteSub.bmsPlayer.PlayTicks - longNoteSub.InsertTime) / longNoteSub.ElapsedTime;
                int indexLimit = (int)(totalDetails * perecentage)+1;
                indexLimit = indexLimit < totalDetails ? indexLimit : totalDetails;
                
                //디테일 자식 제거
                while (removeDetailIndex < indexLimit && removeDetailIndex < detailsList.Count)
                {
                    noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                    detailsList[removeDetailIndex].gameObject.SetActive(false);
                    removeDetailIndex++;
                }

                //롱노트서브 끝나면 전체 제거
                if (longNoteSub.EndTime < longNoteSub.bmsPlayer.PlayTicks)
                {
                    while (removeDetailIndex < detailsList.Count)
                    {
                        noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
                        detailsList[removeDetailIndex].gameObject.SetActive(false);
                        removeDetailIndex++;
                    }
                    knocking = false;
                }
            }
        }

        if (subRecycleTime < songPlayer.PlayTicks) { Recycle(); }
    }

    public bool Knock(long knockTime)
    {
        // Goes on only while knocking is true, and only when the model accepts the knock or the
        // segment was lost.
        if ((!longNoteSub.Knock(knockTime) && !lost) || !knocking) return longNoteSub.Knocked;

        knocking = true;
        subHeadRenderer.sprite = null;
        playByMode(longNoteSub.KnockTime, songPlayer.PlayTicks, longNoteSub.InsertTime);
        subRecycleTime = longNoteSub.EndTime;
        return longNoteSub.Knocked;
    }

    public void Lost(long lostTime)
    {
        // Passing EndTime to Knock marks the segment finished, so it recycles right after its end.
        if (!longNoteSub.Lost(lostTime) || !knocking) return;

        lost = true;
        Knock(longNoteSub.EndTime);
    }

    internal void AddDetail(UIE_LongNoteDetailScript detail)
    {
        //0 스케일로 초기화
        detail.Trans.localScale = Vector3.zero;
        detailsList.Add(detail);
    }

    internal void Recycle()
    {
        //이미 중복 반환을 막기 위해 코드상으로 디셈블됬으면 return;
        if (!gameObject.activeSelf) { return; }

        knocking = false;
        //디테일 리사이클
        while (removeDetailIndex < detailsList.Count)
        {
            noteFactory.RecycleLongNoteDetail(detailsList[removeDetailIndex]);
            detailsList[removeDetailIndex].gameObject.SetActive(false);
            removeDetailIndex++;
        }

        //리스트 클리어
        detailsList.Clear();
        // Resets the counters so a pooled segment starts with no details on reuse.
        totalDetails = 0;
        removeDetailIndex = 0;

        //리사이클
        noteFactory.RecycleLongNoteSub(this);
        gameObject.SetActive(false);
    }

    bool PlayMode0(long knockTime, long playTime, long insertTime)
    {
        if (!played && insertTime < playTime + JudgeGrade.ScriptDelay)
        {
            longNoteSub.Play();
            return played = true;
        }
        return false;
    }

    bool PlayMode2(long knockTime, long playTime, long insertTime)
    {
        if (longNoteSub.Knocked && !isFirst && !played)
        {
            if (insertTime < playTime + JudgeGrade.ScriptDelay || insertTime < knockTime)
            {
                longNoteSub.Play();
                return played = true;
            }
        }
        return false;
    }
}
