/*
 * Copies intermediateTexture to the output when set, then blits the camera image onto it through
 * mergeMaterial, whose shader decides how the two combine.
 */
using UnityEngine;

public class CameraCompositor : MonoBehaviour
{
    public Material mergeMaterial;
    public RenderTexture intermediateTexture;

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (intermediateTexture != null)
        {
            Graphics.Blit(intermediateTexture, dest);
        }

        Graphics.Blit(src, dest, mergeMaterial);
    }
}
