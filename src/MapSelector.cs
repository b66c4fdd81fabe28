/*
 * Lets players step through the maps of the selected planet, or through all maps when the planet
 * is random. The choice is stored in GameState.shared.mods.selectedMapIndex, where -1 means random
 * while allowRandom is set. Initialize rebuilds the list on Start and on planet-changed events,
 * then clamps the index. UpdateMap refreshes the name, image, badges and arrows, animates the
 * image and broadcasts MapSelectedEvent. While focused, Update turns held left/right into map
 * steps, moves focus in navigationOnSubmit's direction on submit, and jumps to selectOnBack on
 * cancel.
 */
using DG.Tweening;
using Rewired;
using QUAMEBEX;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Select a map from a list.
/// </summary>
public class MapSelector : ContainerPanel
{
    public Text mapName;
    public Image mapImage;
    public Sprite randomImage;
    public Image playedImage;
    public Image challengeCompleteImage;
    public bool showChallengeComplete = false;
    public Image lockedImage;

    public AudioEvent incrementAudio;
    public AudioEvent decrementAudio;
    public AudioEvent errorAudio;

    public bool allowRandom = true;

    public UINavigationDirection navigationOnSubmit;

    public GameObject selectOnBack;

    private List<MapInfo> maps;

    private SlideAndFlash slideAndFlash;

    /// <summary>
    /// Unity Awake.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        // Planet changes re-run Initialize with the event's hashtable, which must then hold a bool
        // "resetMapIndex"; Start calls it with null, which counts as no reset.
        EventManager.shared.StartListening( this, Notifications.PlanetChangedEvent, Initialize, false );
        this.slideAndFlash = this.mapImage.GetComponent<SlideAndFlash>();
    }

    /// <summary>
    /// Unity Start.
    /// </summary>
    void Start()
    {
        maps = new List<MapInfo>();
        Initialize();
    }

    /// <summary>
    /// Initialize the maps list.
    /// </summary>
    public void Initialize( Hashtable data = null )
    {
        // Check if we want to start at index 0.
        bool resetMapIndex = data == null ? false : (bool)data["resetMapIndex"];

        // Starts from every map and narrows to the chosen planet's maps only when the planet is
        // not random.
        maps = DataManager.shared.allMaps;

        // Get the selected planet.
        if ( !GameState.shared.mods.randomPlanet )
        {
            maps = Tools.GetMapsForPlanet( DataManager.shared.allPlanets[GameState.shared.mods.selectedPlanetIndex] ).ToList();
        }

        // Set the map type.
        GameState.shared.mods.randomMap = GameState.shared.useLastMatchSettings ? GameState.shared.mods.randomMap : false;
        
        // Set the map index.
        if ( ( GameState.shared.mods.randomMap || GameState.shared.mods.randomPlanet ) && allowRandom )
        {
            // If in Random Planet or Random Map mode, make sure we are Random.
            GameState.shared.mods.selectedMapIndex = -1;
        }
        else
        {
            // Outside random mode the index goes back to the first map on an explicit reset or
            // when last-match settings are not reused. Otherwise it is kept unless it is past the
            // end: index 7 on a planet with 5 maps becomes 0.
            if ( resetMapIndex || !GameState.shared.useLastMatchSettings )
            {
                GameState.shared.mods.selectedMapIndex = 0;
            }

            // Bounds check the map index.
            if ( GameState.shared.mods.selectedMapIndex >= maps.Count )
            {
                GameState.shared.mods.selectedMapIndex = 0;
            }
        }

        UpdateMap();
    }

    /// <summary>
    /// Update the UI.
    /// </summary>
    public void UpdateMap( int direction = 1, bool animate = true )
    {
        // Update the gamestate's map info.
        GameState.shared.UpdateMapInfo( true );

        // The left arrow works down to -1 (random) when allowRandom is set, otherwise down to 0.
        // The right arrow works up to the last map, so with 5 maps index 4 disables it.
        SetCanDecrement( GameState.shared.mods.selectedMapIndex > ( allowRandom ? -1 : 0 ) );
        SetCanIncrement( GameState.shared.mods.selectedMapIndex < maps.Count - 1 );
        mapName.text = DataManager.SelectedMapName( false );
        mapImage.sprite = DataManager.SpriteForCurrentMap( false );
        // The played badge is hidden in random map mode, since no single map is chosen.
        playedImage.gameObject.SetActive( !GameState.shared.mods.randomMap && Tools.HasPlayedMap( GameState.shared.mapInfo ) );
        challengeCompleteImage.gameObject.SetActive( showChallengeComplete && ChallengeComplete() );
        
        if ( lockedImage != null )
        {
            lockedImage.gameObject.SetActive( GameState.shared.mods.challengeMode && DataManager.shared.ChallengeLockedForMap( GameState.shared.mods.botSkill, GameState.shared.mapInfo ) );
        }

        // This if for sliding the map panel in and out.
        if ( animate ) this.slideAndFlash.Animate( direction );

        // Send an event that the map has changed.
        EventManager.shared.TriggerEvent( Notifications.MapSelectedEvent, new Hashtable() { { "mapInfo", GameState.shared.mapInfo } } );
    }

    /// <summary>
    /// Is the selected map's challenge complete?
    /// </summary>
    /// <returns>True if complete.</returns>
    private bool ChallengeComplete()
    {
        // Random (-1) and bot skill 0 never count as complete. The short-circuit keeps
        // ChallengeDataForMap from being queried in those cases.
        return GameState.shared.mods.selectedMapIndex >= 0 && 
               GameState.shared.mods.botSkill > 0 && 
               GameState.shared.mods.challengeMode &&
               DataManager.shared.ChallengeDataForMap( GameState.shared.mapInfo, GameState.shared.mods.botSkill ).isComplete;
    }

    // Unity Method.
    private void Update()
    {
        if ( isFocused && ControllerManager.shared.WasPressedByAnyone( "Cancel" ) && selectOnBack != null )
        {
             EventSystem.current.SetSelectedGameObject( selectOnBack );
        }

        if ( isFocused )
        {
            // Check if the maps get changed this frame.
            if ( ControllerManager.shared.IsHeldByAnyone( "Left", true ) )
            {
                // Left and right are checked independently, so if both are held, PreviousMap and
                // NextMap both run in the same frame.
                PreviousMap();
            }
            
            if ( ControllerManager.shared.IsHeldByAnyone( "Right", true ) )
            {
                NextMap();
            }

            // Check if focus changed.
            if ( ControllerManager.shared.WasPressedByAnyone( "Submit" ) )
            {
                // The neighbour comes from this object's own Selectable navigation. If there is no
                // neighbour in that direction, or the direction is not one of the four cases,
                // focus stays where it is.
                Selectable currentSelection = this.gameObject.GetComponent<Selectable>();
                GameObject nextSelection = null;

                switch ( this.navigationOnSubmit )
                {
                    case UINavigationDirection.up:
                        nextSelection = currentSelection.FindSelectableOnUp() == null ? null : currentSelection.FindSelectableOnUp().gameObject;
                        break;

                    case UINavigationDirection.right:
                        nextSelection = currentSelection.FindSelectableOnRight() == null ? null : currentSelection.FindSelectableOnRight().gameObject;
                        break;

                    case UINavigationDirection.down:
                        nextSelection = currentSelection.FindSelectableOnDown() == null ? null : currentSelection.FindSelectableOnDown().gameObject;
                        break;

                    case UINavigationDirection.left:
                        nextSelection = currentSelection.FindSelectableOnLeft() == null ? null : currentSelection.FindSelectableOnLeft().gameObject;
                        break;

                    default:
                        break;
                }

                if ( nextSelection != null )
                {
                    EventSystem.current.SetSelectedGameObject( nextSelection );
                }
            }
        }
    }

    #region Command Handlers

    /// <summary>
    /// Select the previous map in the list.
    /// </summary>
    public void PreviousMap()
    {
        // Going back is refused in random map mode and at the lower bound, and plays the error
        // sound instead. UpdateMap gets direction 1 here and -1 in NextMap, which sets the slide
        // direction.
        if ( !GameState.shared.mods.randomMap && GameState.shared.mods.selectedMapIndex > ( allowRandom ? -1 : 0 ) )
        {
            GameState.shared.mods.selectedMapIndex--;
            UpdateMap( 1 );
            AudioManager.Play( decrementAudio );
        }
        else
        {
            AudioManager.Play( errorAudio );
        }
    }

    /// <summary>
    /// Select the next map in the list.
    /// </summary>
    public void NextMap()
    {
        // In random map mode the index is forced to -1 first, so the increment below lands on map
        // 0; randomMap itself is not changed here.
        if ( GameState.shared.mods.randomMap )
        {
            GameState.shared.mods.selectedMapIndex = -1;
        }

        // With an empty list the bound is -1, so the index never advances and only the error sound
        // plays.
        if ( GameState.shared.mods.selectedMapIndex < maps.Count - 1 )
        {
            GameState.shared.mods.selectedMapIndex++;
            UpdateMap( -1 );
            AudioManager.Play( incrementAudio );
        }
        else
        {
            AudioManager.Play( errorAudio );
        }
    }

    #endregion
}
