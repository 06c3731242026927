/*
 * Shows the looping glow on the dead line while a long note is held and slides it across tracks to
 * follow each mid-point segment. SetLongNote binds the data, and Play detaches the object and
 * starts it at the head's track. Update enters the next sub once its insert time passes and
 * interpolates x over that sub. Stop puts the object back under parentTrans and hides it.
 */
using UnityEngine;
using BMSLib;

public class UIB_LongNoteEffectScript : MonoBehaviour
{
    // 外部参照
    UIB_SongPlayer songPlayer;
    public Transform parentTrans;   // このオブジェクトが格納される親トランスフォーム
    // ロングノート有効エフェクトのスプライト描画スクリプト
    public SpriteRenderer effectSprite;
    public SpriteRenderer effectLightSprite;
    // ロングノート有効エフェクトスプライト
    public Sprite[] longNoteEffectSprites;
    public Sprite[] longNoteEffectLightSprites;

    // 内部変数
    float startX;   // エフェクトのｘ軸近似始点
    float moveX;    // エフェクトのｘ軸近似移動幅
    LongNote longNote;  // 紐づけられているロングノートのデータ
    long insertTime;    // 対象のノートが表示開始されるタイミング
    float elapsedTime;  // 対象のノートがデフォルトの位置から判定ラインまで移動にかかる時間
    int playSubI;   // 参照している中間点データのインデックス
    bool stoped;    // 沈黙しているか

    // 画像切り替えに使用するもの
    int frameIndex = 0; // 現在表示しているスプライトの配列上のインデックス
    float frameTime;    // １コマ表示するのに必要な時間
    float frameShift;   // 上記に使用する数値を保存

    // ロングノートデータを紐づける
    internal void SetLongNote(LongNote longNote)
    {
        this.longNote = longNote;
        songPlayer = longNote.bmsPlayer as UIB_SongPlayer;
        // Cleared so Stop acts again for this binding.
        stoped = false;
        // frameShift counts down in seconds, so one frame lasts BeatTime/64 seconds; e.g. BeatTime
        // 0.5 gives about 0.0078 s.
        frameTime = songPlayer.BeatTime / 64f;
    }

    // 存在する間行われる更新処理（実行間隔は不定期）
    void Update()
    {
        if (longNote != null)
        {
            if (playSubI < longNote.SubCount)
            {
                // At most one sub is entered per frame, in list order.
                if (longNote.SubList[playSubI].InsertTime < songPlayer.PlayTicks)
                {
                    GoOn(longNote.SubList[playSubI]);
                    ++playSubI;
                }
            }
        }
        if (moveX != 0)
        {
            // 位置を設置
            float setX = startX + (songPlayer.PlayTicks - insertTime) / elapsedTime * moveX;
            transform.position = new Vector3(setX, songPlayer.DeadLine, 0);
        }

        frameShift -= Time.deltaTime;
        if (frameShift < 0)
        {
            // Wraps to 0 after the last sprite. The light array is read with the same index, so it
            // needs at least as many sprites.
            frameIndex = frameIndex + 1 >= longNoteEffectSprites.Length ? 0 : frameIndex + 1;
            effectSprite.sprite = longNoteEffectSprites[frameIndex];
            effectLightSprite.sprite = longNoteEffectLightSprites[frameIndex];
            frameShift = frameTime;
        }
    }

    public void Play()
    {
        gameObject.SetActive(true);

        startX = songPlayer.TrackX[longNote.Track];
        // moveX 0 holds the effect still at the head's track until the first sub begins.
        moveX = 0;
        playSubI = 0;

        // 取得データを格納
        insertTime = longNote.InsertTime;
        elapsedTime = longNote.ElapsedTime;
        // Detached so it stays on the dead line instead of scrolling with the note.
        transform.parent = null;
        frameIndex = 0;
        frameShift = 0;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    void GoOn(LongNoteSub longNoteSub)
    {
        startX = songPlayer.TrackX[longNoteSub.Track];
        moveX = songPlayer.TrackX[longNoteSub.EndTrack] - songPlayer.TrackX[longNoteSub.Track];

        // 取得データを格納
        insertTime = longNoteSub.InsertTime;
        elapsedTime = longNoteSub.ElapsedTime;
        transform.position = new Vector3(startX, songPlayer.DeadLine, 0);
    }

    public void Stop()
    {
        // Guarded so repeated calls from EndKnock, LiftUp and Recycle act only once per
        // SetLongNote.
        if (!stoped)
        {
            stoped = true;
            transform.parent = parentTrans;
            effectSprite.sprite = null;
            effectLightSprite.sprite = null;
            gameObject.SetActive(false);
        }
    }
}
