using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.UI;

public class MatchListButton : MonoBehaviour
{
    public int listIndex;
    public int resultNumber = 0;
    public Text nameLabel;
    public Text modeLabel;
    public Text mapLabel;
    public Text pingLabel;
    public GameObject pingLoader;

    public AudioEvent selectAudio = null;

    WaitForSeconds pingWait;

	// Use this for initialization
	void Awake ()
	{
	    // Placeholders until Initialize fills the button.
	    this.listIndex = 0;
	    this.resultNumber = 0;
	    this.nameLabel.text = "-";
	    this.modeLabel.text = "-";
	    this.mapLabel.text = "-";
        this.pingLoader.SetActive( false );
        this.pingWait = new WaitForSeconds( 0.1f );
	}

    // Unity Method.
    void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Initialize the match list button.
    /// </summary>
    /// <param name="listIndex">The index it will have in the list.</param>
    /// <param name="resultNumber">The result number.</param>
    /// <param name="matchInfoSnapshot">The match info to draw the button from.</param>
    public void Initialize ( int listIndex, int resultNumber, MatchInfoSnapshot matchInfoSnapshot = null, Hashtable data = null )
    {
        this.listIndex = listIndex;
        this.resultNumber = resultNumber;
        this.nameLabel.text = resultNumber.ToString();

        // Check if we're dealing with a LAN match: ping its host.
        if ( data != null && data [ "ipAddress" ] != null )
        {
            // Stops any ping still running from an earlier use of this button.
            this.StopAllCoroutines();
            this.StartCoroutine( CalculatePing( (string)data[ "ipAddress" ] ) );
        }

        // Check if facing a LAN lobby.
        Dictionary<string, long> matchAttributes = matchInfoSnapshot != null && matchInfoSnapshot.matchAttributes != null ? matchInfoSnapshot.matchAttributes : new Dictionary<string, long>();

        // Without snapshot attributes, data must hold boxed ints under "gameMode", "planetIndex"
        // and "mapIndex". Any other type fails the (long)(int) unboxing.
        if ( ( matchInfoSnapshot == null || matchInfoSnapshot.matchAttributes == null ) )
        {
            matchAttributes.Add("gameMode", (long)(int)data[ "gameMode" ]);
            matchAttributes.Add("planetIndex", (long)(int)data[ "planetIndex" ]);
            matchAttributes.Add("mapIndex", (long)(int)data[ "mapIndex" ]);
        }

        if ( matchAttributes != null )
        {
            // Attributes are stored as long and cast to int for indexing.
            modeLabel.text = DataManager.shared.gameModes[(int)matchAttributes["gameMode"]].Title( false );
            mapLabel.text = LocaleManager.Value( "ui", "random" ).ToUpper();

            // A -1 for either index leaves the label as RANDOM.
            if ((int)matchAttributes["planetIndex"] != -1 && (int)matchAttributes[ "mapIndex" ] != -1 )
            {
                MapInfo mapInfo = Tools.GetMapFromIndexes((int)matchAttributes["planetIndex"], (int)matchAttributes[ "mapIndex" ]);
                mapLabel.text = mapInfo.title;
            }
        }
    }

    /// <summary>
    /// Calculate the ping between this device and hte other device's ipAddress.
    /// </summary>
    /// <param name="ipAddress">The ipaddress of the other device.</param>
    /// <returns>Waits between checks.</returns>
    private IEnumerator CalculatePing( string ipAddress = null )
    {
        // A null or empty address shows "---" without pinging.
        if ( string.IsNullOrEmpty( ipAddress ) )
        {
            pingLabel.text = "---";
            yield break;
        }

        pingLabel.text = string.Empty;
        this.pingLoader.SetActive( true );

        Ping ping = new Ping( NetManager.shared.FilteredIPAddress( ipAddress ) );

        while ( !ping.isDone )
        {
            // Cycles "", ".", "..", "..." then back to empty, one step every 0.1 s until the ping
            // completes.
            pingLabel.text = pingLabel.text.Length > 2 ? string.Empty : pingLabel.text + ".";
            yield return pingWait;
        }

        // A negative time shows "---". Otherwise the value is Unity's ping time.
        pingLabel.text = ping.time < 0 ? "---" : ping.time.ToString();

        this.pingLoader.SetActive( false );
    }

    /// <summary>
    /// Player clicked this item.
    /// </summary>
    public void Clicked()
    {
        AudioManager.Play( this.selectAudio );
        // Clicked and Selected play the same sound but raise different events.
        EventManager.shared.TriggerEvent( Notifications.NetMatchListClickedEvent, new Hashtable() { { "button", this } } );
    }

    /// <summary>
    /// The match is selected.
    /// </summary>
    public void Selected()
    {
        AudioManager.Play( this.selectAudio );
        EventManager.shared.TriggerEvent( Notifications.NetMatchListSelectedEvent, new Hashtable() { { "button", this } } );
    }
}
