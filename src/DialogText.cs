using QUAMEBEX;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display messages to the player.
/// </summary>
[RequireComponent( typeof(CanvasGroup) )]
public class DialogText : MonoBehaviour
{
    public TypedText typedText;
    public Image bg;
    public Image characterImage;
    public GameObject moreArrow;

    public bool autoInitialize = false;

    public AudioEvent appearAudio;
    public AudioEvent continueAudio;

    // Cached references.
    private string[] lines;
    private CanvasGroup canvasGroup;

    // Settings.
    public int fadeSteps = 5;
    public float fadeTime = 0.25f;
    private WaitForSeconds stepWait;

    /// <summary>
    /// Unity override.
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        moreArrow.SetActive( false );
        // Each fade step waits fadeTime / fadeSteps, e.g. 0.25 / 5 = 0.05 s, so a full fade lasts
        // about fadeTime.
        stepWait = new WaitForSeconds( fadeTime / fadeSteps );
    }

    // Unity override.
    void Start()
    {
        if (autoInitialize)
        {
            // Shows the phrase already set on typedText as a single line.
            this.Initialize( new string [] { typedText.GetPhrase() } );
        }
    }

    /// <summary>
    /// Initialize the dialog.
    /// </summary>
    /// <param name="newLines">Array of lines of text.</param>
    /// <param name="newCharacterImage">Character image.</param>
    public void Initialize( string[] newLines, Sprite newCharacterImage = null )
    {
        lines = newLines;

        if ( newCharacterImage != null)
            characterImage.sprite = newCharacterImage;

        StartCoroutine( Enter() );
    }

    /// <summary>
    /// Fades us in to the screen.
    /// </summary>
    /// <returns>Waits between calls.</returns>
    private IEnumerator Enter()
    {
        AudioManager.Play( appearAudio, null, 1.0f );
        canvasGroup.alpha = 0.0f;

        for ( int i = 0; i < fadeSteps; i++ )
        {
            // Five steps of 0.2 bring alpha to about 1. Float rounding may leave it slightly off.
            canvasGroup.alpha += 1.0f / fadeSteps;
            yield return stepWait;
        }

        // Text starts only after the fade-in has finished.
        StartCoroutine( ShowText() );
    }

    /// <summary>
    /// Show the next lines of text.
    /// </summary>
    /// <returns>Waits for the player to read each line.</returns>
    private IEnumerator ShowText()
    {
        moreArrow.SetActive( false );

        // Loop through all the lines of text.
        for ( int i = 0; i < lines.Length; i++ )
        {
            // Format the text.
            string formattedLine = Tools.FormatText( lines[i] );

            // Get the text ready to fade it in.
            typedText.Type( formattedLine );

            // Wait until the typing is done.
            while ( !typedText.done )
            {
                // If we can skip ahead, then finish.
                if ( ShouldContinue() )
                {
                    // Submit while typing only completes the current line. The yield below moves
                    // to the next frame before the read loop checks for a press.
                    typedText.Finish();
                }

                yield return null;
            }

            // Show arrow prompt.
            moreArrow.SetActive( true );

            bool lineRead = false;

            while ( !lineRead )
            {
                // Wait until we continue.
                if ( ShouldContinue() )
                {
                    AudioManager.Play( continueAudio, null, 1.0f );
                    lineRead = true;

                    // Confirming the last line starts the fade-out. ShowText then ends after one
                    // more frame.
                    if ( i == lines.Length - 1 )
                        StartCoroutine( Exit() );
                }

                yield return null;
            }

            moreArrow.SetActive( false );
        }
    }

    /// <summary>
    /// Fades us out of the screen, then destory ourselves.
    /// </summary>
    /// <returns>Waits between calls.</returns>
    private IEnumerator Exit()
    {
        AudioManager.Play( appearAudio, null, 1.0f );
        // Always fades out from full opacity.
        canvasGroup.alpha = 1.0f;

        for ( int i = 0; i < fadeSteps; i++ )
        {
            canvasGroup.alpha -= 1.0f / fadeSteps;
            yield return stepWait;
        }

        // The dialog is destroyed once it has faded out, so it is used only once.
        Destroy( gameObject );

        yield return null;
    }

    /// <summary>
    /// Determine if any controlling player has tried to continue.
    /// </summary>
    /// <returns>True if any player pressed submit.</returns>
    private bool ShouldContinue()
    {
        return ControllerManager.shared.WasPressedByAnyone( "Submit" );
    }
}
