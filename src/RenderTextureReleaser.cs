using UnityEngine;
using UnityEngine.SceneManagement;

// releases a render texture whenever the scene changes. it's important to clean up render textures
// since they take up memory


public class RenderTextureReleaser : MonoBehaviour
{
    public RenderTexture renderTexture;


    // PRIVATE -----



    private void Awake()
    {    
        SceneManager.sceneLoaded += SceneLoaded;
    }


    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }


    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads keep the current scene alive, so the texture is only released on a full
        // scene change.
        if (mode == LoadSceneMode.Additive) return;

        if (renderTexture == null) return;

        renderTexture.Release();
    }
}
