/*
 * Keeps a pooled beat-line sprite at the height songPlayer gives for its InsertTime, fades it in
 * from transparent over 0.7 seconds, and hands it back to the note factory once playback is
 * 1,000,000 ticks past its time. Reset must run after beatLine is set and before the first Update,
 * since it caches songPlayer and trans.
 */
using UnityEngine;
using BMSLib;

public class UIH_BeatLineScript : MonoBehaviour,INoteEntityScript
{
    internal BeatLine beatLine;
    public SpriteRenderer[] spriteRenderers;
    UIH_SongPlayer songPlayer;
    float enterShift;
    Transform trans;
    long overTime;
    public void Reset()//初始化默认
    {
        if (songPlayer == null)
        {
            songPlayer = beatLine.bmsPlayer as UIH_SongPlayer;
            trans = transform;
        }
        // Recycle point: once PlayTicks passes this, Update returns the object to the factory and
        // deactivates it.
        overTime = beatLine.InsertTime + 1000000;
        enterShift = 0;
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            spriteRenderers[i].color = Color.clear;
        }
        trans.position = new Vector3(trans.position.x, songPlayer.GetDistance(beatLine.InsertTime), trans.position.z);
    }
    void Update()
    {
        //update染色参数
        trans.position = new Vector3(0f, songPlayer.GetDistance(beatLine.InsertTime), 0);
        if (enterShift < 0.7f )
        {
            enterShift += Time.deltaTime;
            float a = enterShift / 0.7f;
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].color = new Color(1, 1, 1, a);
            }
            // Forces full white on the last fade step, so the colour ends at exactly opaque
            // instead of an alpha past 1 left by the deltaTime overshoot.
            if (a >= 1)
            {
                for (int i = 0; i < spriteRenderers.Length; i++)
                {
                    spriteRenderers[i].color = Color.white;
                }
            }
        }
        if (overTime < songPlayer.PlayTicks)
        {
            Recycle();
        }
    }

    public bool Knock(long knockTime)
    {
        return true;
    }
    void Recycle()
    {
        songPlayer.noteFactory.RecycleBeatLine(this);
        gameObject.SetActive(false);
    }
    public void Lost(long lostTime)
    {
    }
}
