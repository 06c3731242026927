/*
 * Applies ReverseMat's shader to each rendered camera image by blitting the source into the
 * destination.
 */
using UnityEngine;

public class ReverseScreenColor : MonoBehaviour
{
    public Material ReverseMat;
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, ReverseMat);
    }

    // Use this for initialization
    void Start()
    {

    }

}
