/*
 * Plays a short frame animation for a judge grade on two sprite renderers at once. Play selects
 * the frame set and rewinds, Update steps one frame every 1/30 second, and both renderers are
 * cleared after the last frame.
 */
using UnityEngine;

public class UIB_JudgeMessageScript : MonoBehaviour
{
    // 通知コントローラー
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer spriteInvRenderer;
    // ジャッジ別アニメーション画像（0:EX, 1:EXACT, 2:GREAT, 3:RIGHT, それ以外:MISS）
    public Sprite[] exSprites;
    public Sprite[] exactSprites;
    public Sprite[] greatSprites;
    public Sprite[] rightSprites;
    public Sprite[] missSprites;

    /// <summary>
    /// null means idle, and Update then keeps both renderers empty.
    /// </summary>
    private Sprite[] currentSprites;    // 現在再生中のアニメーション画像
    private int currentIndex = 0;   // 現在何枚目を再生しているかを管理する
    private float playShiftLength;  // 画像の切り替え間に必要な時間
    private float playShift;    // 上記に使用する数値を保存

    void Start()
    {
        playShiftLength = 1f / 30f;
    }

    // 判定通知を再生
    internal void Play(int judgeGrade)
    {
        switch (judgeGrade)
        {
            default: currentSprites = missSprites; break;
            case 0: currentSprites = exSprites; break;
            case 1: currentSprites = exactSprites; break;
            case 2: currentSprites = greatSprites; break;
            case 3: currentSprites = rightSprites; break;
        }
        // Starting at -1 with playShift 0 makes the next Update show frame 0 at once; calling Play
        // mid-animation restarts from the first frame.
        currentIndex = -1;
        playShift = 0;
    }

    void Update()
    {
        if (currentSprites == null)
        {
            spriteRenderer.sprite = null;
            spriteInvRenderer.sprite = null;
        }
        else
        {
            playShift -= Time.deltaTime;
            if (playShift < 0)
            {
                playShift = playShiftLength;
                // Past the last frame currentSprites becomes null and the next Update clears the
                // renderers, so 5 frames show for about 5/30 s plus one frame.
                if (++currentIndex < currentSprites.Length)
                {
                    spriteRenderer.sprite = currentSprites[currentIndex];
                    spriteInvRenderer.sprite = currentSprites[currentIndex];
                }
                else
                {
                    currentSprites = null;
                }
            }
        }
    }
}
