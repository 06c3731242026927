using UnityEngine;

public class UIJ_LED : MonoBehaviour
{
    public Animator noteAnimator;
    // Start is called before the first frame update
    void Start()
    {
        // Starts the animator on its Yellow state as soon as the object starts.
        noteAnimator.Play("Yellow");
    }

    // Update is called once per frame
    void Update()
    {

    }
}
