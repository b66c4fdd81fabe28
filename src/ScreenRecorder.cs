/*
 * Keeps a ring of bufferSize render textures, plus up to three audio clips per slot, which
 * RecordCoroutine fills every step while the game runs unpaused. A replay rewinds through the ring
 * with a distortion sweep, then plays it forward with the stored audio, repeating autoRewindCount
 * times before StopReplay returns to recording. Update maps button releases to stop, rewind, speed
 * and export actions depending on the state, and an export encodes frames into a GIF under the
 * documents folder before replaying again. The replay, stop and export entry points stop all
 * running coroutines before starting their own, and each coroutine sets the state first.
 */
using System;
using System.Collections;
using System.IO;
using DG.Tweening;
using Rewired;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// records and replays the last few seconds of gameplay


public class ScreenRecorder : MonoBehaviour
{
    public GameObject replayPanel;
    public CanvasGroup replayCanvas;
    public RawImage replayTarget;
    public CameraControls cameraControls;
    
    // Testing -------------------
    public bool triggerReplay;
    // ---------------------------
    
    // Export UI ---------------------------
    public Camera gameCamera;
    public Camera hiddenCamera;
    public Material mergeMaterial;
    /// <summary>
    /// Number of frames held; at one frame per recording step this sets how much gameplay a replay
    /// covers.
    /// </summary>
    public int bufferSize = 128;
    public Slider progressBar;
    public Text progressLabel;
    public GameObject exportCompleteIndicator;
    public GameObject instructions;
    public GameObject exportUI;
    public AudioEvent rewindAudio;
    public AudioEvent cancelAudio;
    public AudioEvent exportCompleteAudio;
    public AudioEvent progressAudio;
    public AudioEvent incrementAudio;
    public AudioEvent decrementAudio;
    public AudioEvent errorAudio;
    public int GIF_fps = 30;
    [Range(1, 100)]
    public int GIF_quality = 100;
    /// <summary>
    /// Forward playbacks per replay before StopReplay; RecordCoroutine resets the counter.
    /// </summary>
    public int autoRewindCount = 2;
    public ControllerInputLabel replaySpeedLabel;
    // ---------------------------------
    
    // Sequence capture UI ------------
    public bool triggerSequence;
    private string sequencePath = "Screenshot Sequence";
    private int sequenceFramerate = 30;
    // ---------------------------

    private int currentRewindCount;
    private WaitForSeconds beatWait;
    private WaitForSeconds doneWait;
    private int speedIndex;
    
    private int bufferIndex;
    /// <summary>
    /// Slot the current replay started from; rewinding and exporting both go back to it.
    /// </summary>
    private int replayStartIndex;
    private RenderTexture[] videoBuffer;
    // size of the audio buffer must match the render texture count
    private int maxAudioClipsAtOnce = 3;
    /// <summary>
    /// Parallel to videoBuffer: slot i holds the clips reported before frame i is written,
    /// maxAudioClipsAtOnce per slot.
    /// </summary>
    private QueuedClip[][] audioBuffer; 
    
    private RecorderState state;
    /// <summary>
    /// Fixed updates each replayed frame is held for, indexed by speedIndex: 1x, 1/2x and 1/4x
    /// speed.
    /// </summary>
    private static float[] speedDelays = {1f, 2f, 4f};
    private Player rewiredPlayer;
    /// <summary>
    /// Player whose controller drives the replay; while it is null any controller may.
    /// </summary>
    private PlayerController owner;

    private Texture2D tempTexture;
    private ControllerInputLabel[] controllerInputLabels;
    
    // PRIVATE -----


    private void Awake()
    {
        // initialize everything
        bufferIndex = 0;
        replayStartIndex = 0;
        state = RecorderState.stopped;
        triggerReplay = false;
        triggerSequence = false;
        replayPanel.SetActive(false);
        replayTarget.enabled = true;
        replayTarget.material.SetFloat("_Distortion", 0f);
        owner = null;
        beatWait = new WaitForSeconds(0.25f);
        doneWait = new WaitForSeconds(1f);
    }

    private void OnEnable()
    {
        // create buffer and reset it
        videoBuffer = new RenderTexture[bufferSize];
        // Both buffers are rebuilt on each enable with the current bufferSize.
        audioBuffer = new QueuedClip[bufferSize][];

        for (var i = 0; i < bufferSize; i++)
        {
            videoBuffer[i] = new RenderTexture(Constants.RESOLUTION_X,
                Constants.RESOLUTION_Y,
                0,
                RenderTextureFormat.ARGB32)
            {
                // if you don't do these, the textures look horrifically blurry
                filterMode = FilterMode.Point,
                mipMapBias = 0f,
                anisoLevel = 0,
                autoGenerateMips = false,
                useMipMap = false
            };
            videoBuffer[i].Create();
            
            // for parity, also create one for each video
            audioBuffer[i] = new QueuedClip[maxAudioClipsAtOnce];
        }

        // we can re-use the same texture over and over
        tempTexture = new Texture2D(Constants.RESOLUTION_X, Constants.RESOLUTION_Y, TextureFormat.RGB24, false);

        EventManager.shared.StartListening(this, Notifications.AudioPlayedEvent, AudioPlayedEvent);

        // release the buffers
        SceneManager.sceneLoaded += SceneLoaded;
    }


    private void Start()
    {
        // Includes inactive children so labels inside hidden panels are found too.
        controllerInputLabels = GetComponentsInChildren<ControllerInputLabel>(true);
        
        // get this started ASAP so there's never any lag when spawning bullets
        StartCoroutine("RecordCoroutine");
    }
    
    private void Update()
    {
        if (triggerSequence)
        {
            // Game time advances as if running at exactly this rate, so the numbered PNGs form an
            // even sequence; the return skips all replay handling while capturing.
            Time.captureFramerate = sequenceFramerate;
            
            // Frame numbers are zero-padded to four digits, for example shot 0042.png.
            var path = $"{sequencePath}{Path.DirectorySeparatorChar}shot {Time.frameCount:D04}.png";
            Application.CaptureScreenshot(path, 1);
            
            return;
        }
        
        
        if (triggerReplay)
        {
            triggerReplay = false;
            // The inspector trigger always uses the first player's controller.
            rewiredPlayer = ControllerManager.shared.PlayerForIndex(PlayerIndex.Player1);
            StartReplay();
        }

        // don't process input on editor
        if (!Application.isEditor && owner == null) return;
        
        // Outside the editor input is only read while an owner is set; each branch accepts a
        // release from the owner's controller, or from any controller when there is no owner or it
        // is not local.
        if (state == RecorderState.replaying)
        {
            if ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Fire"))
                || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Fire")))
            {
                AudioManager.shared.Replay(cancelAudio);
                StopReplay();
            }
            else if ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Ability"))
                     || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Ability")))
            {
                AudioManager.shared.Replay(cancelAudio);
                RewindReplay();
            }
            else if ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Right"))
                     || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Right")))
            {
                // Right lowers the index, shortening the hold and speeding playback up; Left does
                // the opposite.
                SetReplaySpeed(speedIndex - 1);

            }
            else if ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Left"))
                     || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Left")))
            {
                SetReplaySpeed(speedIndex + 1);
            }
            else if (ReInput.players.GetSystemPlayer().GetButtonUp("Start")
                     || ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Start"))
                     || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Start"))))
            {
                AudioManager.shared.Replay(cancelAudio);
                ExportReplay();
            }
        }
        else if (state == RecorderState.exporting)
        {
            // During export Start cancels by rewinding, which stops the export coroutine wherever
            // it is.
            if (ReInput.players.GetSystemPlayer().GetButtonUp("Start")
                || ((rewiredPlayer != null && rewiredPlayer.GetButtonUp("Start"))
                    || ((owner == null || !owner.IsLocal()) && ControllerManager.shared.WasReleasedByAnyone("Start"))))
            {
                AudioManager.shared.Replay(cancelAudio);
                RewindReplay();
            }
        }
    }

    private void SetReplaySpeed(int newSpeed)
    {
        // Out-of-range requests play the error sound and are clamped, so at index 2 pressing Left
        // keeps 2.
        if (newSpeed < 0 || newSpeed >= speedDelays.Length)
        {
            AudioManager.shared.Replay(errorAudio);
        }
        else if (newSpeed > speedIndex)
        {
            AudioManager.shared.Replay(incrementAudio);
        }
        else
        {
            AudioManager.shared.Replay(decrementAudio);
        }
        
        speedIndex = Mathf.Clamp(newSpeed, 0, speedDelays.Length - 1); 
        // Index 0 reads 1x, index 1 reads 1/2x and index 2 reads 1/4x.
        replaySpeedLabel.label = $"1{(speedIndex > 0 ? "/" + speedDelays[speedIndex] : string.Empty)}x";
        replaySpeedLabel.RefreshDisplay();
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Additive) return;
        for (var i = 0; i < bufferSize; i++) videoBuffer[i].Release();
    }

    private void SetState(RecorderState newState)
    {
        state = newState;
        AudioManager.shared.replayInProgress = (state == RecorderState.replaying);
        // The panel stays visible while stopped and exporting as well as replaying; only recording
        // hides it and turns the camera effects on.
        replayPanel.SetActive(state != RecorderState.recording);
        cameraControls.ToggleEffects(state == RecorderState.recording);
        exportUI.SetActive(state == RecorderState.exporting);
        instructions.SetActive(state == RecorderState.replaying);
        
        // Killing tweens here, before ReplayCoroutine starts its fade, ends any older fade without
        // cutting off the new one.
        DOTween.Kill(replayCanvas);
        
        if(instructions.activeSelf || exportUI.activeSelf) UpdateInputLabels();
    }

    private void UpdateInputLabels()
    {
        if (owner == null) return;
        
        for (var i = 0; i < controllerInputLabels.Length; i++)
        {
            controllerInputLabels[i].SetPlayerIndex(owner.playerIndex);
        }
    }
    
    private void AudioPlayedEvent(Hashtable data)
    {
        // Clips heard during playback are not stored.
        if (state == RecorderState.replaying) return;
        
        var clip = (QueuedClip) data["queuedClip"];
        
        if (clip.audioEvent.omitFromReplays) return;
        
        // store the played clips to the current buffer index, if possible
        for (var i = 0; i < maxAudioClipsAtOnce; i++)
        {
            // Fills the first empty place in the current slot; a fourth clip in the same slot is
            // dropped.
            if (audioBuffer[bufferIndex][i] != null) continue;

            audioBuffer[bufferIndex][i] = clip;
            break;
        }
    }
    
    // copies all frames in the buffer and converts them into a gif
    public void ExportReplay()
    {
        StopAllCoroutines();
        StartCoroutine("ExportCoroutine");
    }
    
    // rewind back to last replay start, restart bullet time
    public void RewindReplay()
    {
        // The replay restarts from its own start slot, which ReplayCoroutine reads back as
        // replayStartIndex.
        bufferIndex = replayStartIndex;
        StartReplay();
    }

    // stop replaying and get back to regular recording
    public void StopReplay()
    {
        EventManager.shared.TriggerEvent(Notifications.ReplayFinishedEvent, new Hashtable {{"screenRecorder", this}});

        // reset audio and video buffers
        for (var i = 0; i < bufferSize; i++) ClearAudioBufferAtIndex(i);
        
        // Also plays the decrement sound, since 0 is never above the current index, and restores
        // the 1x label.
        SetReplaySpeed(0);
        replayCanvas.alpha = 0f;
        SetState(RecorderState.stopped);
        owner = null;
        replayTarget.material.SetFloat("_Distortion", 0f);
        StopAllCoroutines();
        StartCoroutine("RecordCoroutine");
    }
    
    // starts replaying the buffer
    public void StartReplay(PlayerController newOwner = null)
    {
        // Without a new owner the previous owner and controller stay, which is how rewinds and
        // post-export replays keep control.
        if (newOwner != null)
        {
            if (!newOwner.IsLocal())
            {
                // A remote owner is swapped for the first local human player so a local controller
                // can drive the replay.
                newOwner = GameState.shared.PlayerControllerForIndex(GameState.shared.FirstLocalHumanPlayerIndex());
            }
            
            owner = newOwner;
            rewiredPlayer = ControllerManager.shared.PlayerForIndex(owner.playerIndex);
        }

        StopAllCoroutines();
        StartCoroutine("ReplayCoroutine");
        
        EventManager.shared.TriggerEvent(Notifications.ReplayStartedEvent, new Hashtable {{"screenRecorder", this}});
    }
    
    // PRIVATE -----


    private IEnumerator ExportCoroutine()
    {
        SetState(RecorderState.exporting);
        EventManager.shared.TriggerEvent(Notifications.ReplayExportStartedEvent, new Hashtable {{"screenRecorder", this}});
        
        // The timestamp goes down to ten-thousandths of a second, giving each export its own file
        // name.
        var filename = "Invisigun Heroes - " + DateTime.Now.ToString("yyyyMMddHHmmssffff");
        var savepath = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create)}{Path.DirectorySeparatorChar}{Application.productName}{Path.DirectorySeparatorChar}Replays{Path.DirectorySeparatorChar}";
        var filepath = savepath + filename + ".gif";
        new FileInfo(filepath).Directory.Create();
        
        // Quality is inverted, so the inspector's 100 becomes 1 and 1 becomes 100 for the encoder.
        var encoder = new uGIF.GIFEncoder
        {
            useGlobalColorTable = true,
            repeat = 0,
            FPS = GIF_fps,
            quality = 101 - GIF_quality,
            transparent = new Color32(255, 0, 255, 255),
            dispose = 1
        };

        // Frames skipped between GIF frames; for example a frame rate of 60 with GIF_fps 30 gives
        // 2, so a 128-slot buffer yields 64 frames.
        var stepSize = Mathf.RoundToInt(Constants.FRAME_RATE / GIF_fps);

        // The whole GIF is built in memory and written to disk only after Finish.
        var memoryStream = new MemoryStream();
        encoder.Start(memoryStream);
        
        // Export starts from the first frame of the current replay.
        bufferIndex = replayStartIndex;

        exportCompleteIndicator.SetActive(false);
        
        for (var i = 0; i < bufferSize; i+= stepSize)
        {
            videoBuffer[bufferIndex].ToTexture2D(ref tempTexture);
            var frame = new uGIF.Image(tempTexture);
            frame.Flip();
            encoder.AddFrame(frame);
            
            bufferIndex = (bufferIndex + stepSize).Wrap(0, bufferSize - 1);

            // Progress runs from 0 up to just below 1 inside the loop; the full bar is set after
            // writing.
            var progress = (float) i / (float) bufferSize;
            
            progressBar.value = progress;
            progressLabel.text = string.Format(LocaleManager.Value("ui", "exportingReplay"), progress * 100, savepath);

            // Waits a frame between encoded frames so the progress UI can redraw.
            yield return null;
            AudioManager.Play(progressAudio);
        }

        encoder.Finish();
        
        var fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None);
        memoryStream.Position = 0;
        memoryStream.WriteTo(fileStream);

        memoryStream.Flush();
        memoryStream.Close();
        fileStream.Flush();
        fileStream.Close();

        AudioManager.Play(exportCompleteAudio);
        
        progressBar.value = 1f;
        progressLabel.text = string.Format(LocaleManager.Value("ui", "exportedReplay"), savepath);
        exportCompleteIndicator.SetActive(true);
        
        yield return doneWait;

        // After a one-second pause the replay resumes, keeping the current owner.
        StartReplay();
    }

    private void ClearAudioBufferAtIndex(int audioBufferIndex)
    {
        for (var i = 0; i < maxAudioClipsAtOnce; i++)
        {
            audioBuffer[audioBufferIndex][i] = null;
        }
    }

    private void PlayAudioAtIndex(int audioBufferIndex)
    {
        QueuedClip clip = null;
        
        for (var i = 0; i < maxAudioClipsAtOnce; i++)
        {
            clip = audioBuffer[audioBufferIndex][i];
            if (clip != null) AudioManager.shared.Replay(clip.audioEvent, clip.point);
        }
    }
    
    // continuously adds renders to the buffer
    private IEnumerator RecordCoroutine()
    {
        SetState(RecorderState.recording);
        currentRewindCount = 0;

        for (var i = 0; i < bufferSize; i++) ClearAudioBufferAtIndex(i);

        while (true)
        {
            // The replay target shows the live camera image while recording.
            replayTarget.texture = gameCamera.targetTexture;
            
            // No frame is captured while paused or while no game state exists, so the buffer holds
            // only running gameplay.
            if (GameState.shared == null || GameState.shared.paused)
            {
                // just wait until we're back in a normal state
                yield return null;
                continue;
            }
            
            yield return Constants.WAIT_FOR_FIXED_UPDATE;

            // draw camera to buffer, apply things like brightness
            Graphics.Blit(gameCamera.targetTexture, videoBuffer[bufferIndex]);
            // The second blit layers the hidden camera over the same slot through mergeMaterial.
            Graphics.Blit(hiddenCamera.targetTexture, videoBuffer[bufferIndex], mergeMaterial);
            // The index now points at the oldest slot, which the next pass overwrites.
            bufferIndex = (bufferIndex + 1).Wrap(0, bufferSize - 1);
                
            // reset the buffer in every frame
            // this way, if a clip ends in the middle of the buffer and we reallocate that frame, previous audio won't end up being played
            ClearAudioBufferAtIndex(bufferIndex);
        }
    }
    
    // continuously plays the buffer
    private IEnumerator ReplayCoroutine()
    {
        SetState(RecorderState.replaying);
        // The slot due to be overwritten next holds the oldest frame; it becomes the reference for
        // rewinds and export.
        replayStartIndex = bufferIndex;
        replayCanvas.alpha = 0f;
        
        replayCanvas.DOFade(1f, 0.25f).SetRelative(false);

        AudioManager.shared.Replay(rewindAudio);
        
        var rewindSpeed = 5;
        var distortionAmount = 0f;

        // Steps back five slots per fixed update, so a 128-slot rewind takes 26 steps.
        for (var i = 0; i < bufferSize; i+= rewindSpeed)
        {
            // show the previous frame
            replayTarget.texture = videoBuffer[bufferIndex];

            // step backwards through the buffer
            bufferIndex = (bufferIndex - rewindSpeed).Wrap(0, bufferSize - 1);

            // Distortion rises to about 1 at the midpoint and falls again: with 128 slots, i = 60
            // gives 0.94, i = 65 gives 0.98 and i = 125 gives 0.05.
            distortionAmount = (float) i / bufferSize;  // 0 - 1
            if (i > bufferSize / 2) distortionAmount = 1f - distortionAmount;
            distortionAmount *= 2;

            replayTarget.material.SetFloat("_Distortion", distortionAmount);
            
            yield return Constants.WAIT_FOR_FIXED_UPDATE;
        }
        
        replayTarget.material.SetFloat("_Distortion", 0f);
        
        // A quarter-second pause separates rewind and playback.
        yield return beatWait;
        
        // Plays bufferSize + 1 frames; the hold length is read again on every wait, so speed
        // changes apply at once.
        for (var i = 0; i <= bufferSize; i++)
        {
            // show the current frame
            replayTarget.texture = videoBuffer[bufferIndex];

            // Audio is replayed for each frame at any speed, at the clip's recorded position.
            PlayAudioAtIndex(bufferIndex);

            // go to next frame
            bufferIndex = (bufferIndex + 1).Wrap(0, bufferSize - 1);

            // wait for configured beats
            for (var j = 0; j < speedDelays[speedIndex]; j++)
            {
                yield return Constants.WAIT_FOR_FIXED_UPDATE;
            }
        }

        currentRewindCount++;
        
        // With autoRewindCount 2 the buffer plays forward twice before recording resumes.
        if (currentRewindCount < autoRewindCount)
        {
            RewindReplay();
        }
        else
        {
            StopReplay();
        }
    }
}
