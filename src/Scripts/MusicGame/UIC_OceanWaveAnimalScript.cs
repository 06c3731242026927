/*
 * Plays one pooled sea-creature animation on a wave for timeLength seconds, then returns itself to
 * the controller's pool. While it is active, it re-sorts its renderers every frame so they stay
 * just beneath the wave it is parented to.
 */
using UnityEngine;

public class UIC_OceanWaveAnimalScript : MonoBehaviour {

    public UIC_OceanWaveController controller;
    public float timeLength;
    float time;
    public Animator animator;
    public UIC_OceanWaveScript waveParent;
    public SpriteRenderer[] animalRenderers;

    void Awake()
    {
        // controller is assigned while instancied.
    }

    internal void ReStart()
    {
        transform.localPosition = Vector3.zero;
        // Resets the position for every ratio type, then offsets it upward for two screen ratio
        // types; the yaw is randomly 0 or 180 degrees, so the creature may face either way.
        switch (CameraAdapter.GetRatioTypeWithRegular())
        {
        case CameraAdapter.ScreenRatioType.MIX_189:
                transform.localPosition = new Vector3(0, 90, 0);
            break;
        case CameraAdapter.ScreenRatioType.IPhoneX_199:
                transform.localPosition = new Vector3(0, 200, 0);
            break;
        }
            transform.localRotation = Quaternion.Euler(new Vector3(0, Random.Range(0, 2) == 0 ? 0 : 180, 0));
        time = 0;
        gameObject.SetActive(true);
        animator.SetBool("play", true);
    }

    internal void Update()
    {
        time += Time.deltaTime;
        // After recycling, the object is inactive, so Update stops on later frames; the sorting
        // pass below still runs once in this frame.
        if (time > timeLength)
        {
            animator.SetBool("play", false);            
            Recycle();
        }

        int orderInLayer = waveParent.baseSortingOrder + controller.GetSortingOrderOffset(waveParent.radians);
        for (int i = 0; i < animalRenderers.Length; i++)
        {
            // The wave sprites sort at orderInLayer itself, so every animal renderer draws below
            // them, and earlier array entries draw above later ones.
            animalRenderers[i].sortingOrder = orderInLayer - i - 1;
        }
    }

    internal void Recycle()
    {
        gameObject.SetActive(false);
        controller.RecycleOceanWaveAnimal(this);
    }

}
