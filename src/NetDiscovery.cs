using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.Networking;
using QUAMEBEX;

public class NetDiscovery : NetworkDiscovery
{
        /// <summary>
        /// Holds the base class's received-broadcast dictionary, keyed by sender address; null
        /// until discovery starts or a broadcast arrives.
        /// </summary>
        Dictionary<string, NetworkBroadcastResult> lanMatches;

    	public override void OnReceivedBroadcast(string fromAddress, string data)
    	{
    		DebugManager.LOG_NET("found host: {0}", fromAddress);

            //server IPs and data
            lanMatches = broadcastsReceived;

            //send the event
            EventManager.shared.TriggerEvent(Notifications.NetReceivedLANBroadcastEvent, new Hashtable { { "fromAddress", fromAddress } });
    	}

        /// <summary>
        /// Returns 0 before discovery has ever started.
        /// </summary>
        public int MatchCount()
        {
            return lanMatches == null ? 0 : lanMatches.Count;
        }

    	public void StartBroadcasting(string data)
    	 {
	         // Does nothing when LAN is disabled or a broadcast or listen is already running.
	         if (!Constants.FEATURES[Features.LAN])
	         	return;

	         //if already running return
	         if (running)
	            return;

	        //make sure we are stopped before we being
	        StopDiscovery();

	        //Initialize the network discovery base
	        Initialize();

    		//set server IPs and data
    		lanMatches = broadcastsReceived;
            broadcastData = data;

	        //start the network broadcast
	        StartAsServer();
	        DebugManager.LOG_NET("Started LAN discovery broadcast");
      }

      /// <summary>
      /// A discoveryTime of zero or less listens until StopDiscovery is called.
      /// </summary>
      public void StartListening(float discoveryTime = -1)
    	 {
	        //make sure we are stopped before we being
	        StopDiscovery();

	        //Initialize the network discovery base
	        Initialize();

    		//set server IPs and data
    		lanMatches = broadcastsReceived;

	        //start the network listening
	        StartAsClient();

	        //If a discoveryTime of values greater than 0 is passed
	        //Start a function call to end discovery and broadcasting matches
	        if(discoveryTime > 0f)
	        	Invoke("DiscoveryFinished", discoveryTime);

	        //debug message
	        DebugManager.LOG_NET("Started LAN discovery listening");

      }

      /// <summary>
      /// Scheduled by StartListening; the event fires before stopping.
      /// </summary>
      public void DiscoveryFinished()
      {
	        //final grab of the data
    		lanMatches = broadcastsReceived;

    		//send mesasge
    		EventManager.shared.TriggerEvent(Notifications.NetStoppedLANBroadcastListeningEvent);

	        //now stop
	        StopDiscovery();
      }

      public void StopDiscovery()
    	{
    		//a timed search's pending end is dropped with it
    		CancelInvoke("DiscoveryFinished");

    		//Only need to call this once
    		if(running)
    		{
		        StopBroadcast();
		        DebugManager.LOG_NET("Stopped LAN discovery");
		    }
    	}

    	/// <summary>
    	/// index must be below MatchCount(); keys and values of the same unchanged dictionary
    	/// enumerate in the same order, so an index pairs data with its IP.
    	/// </summary>
    	public Hashtable DataForIndex(int index)
    	{
    		//find the value for the host
    		//data is manually unpacked since the network framework requries it to pack it in a non-standard way, this way has to be unpacked as referenced here:
    		//https://docs.unity3d.com/Manual/UNetDiscovery.html
    		string unpackedValue = Tools.BytesToString(lanMatches.Values.ToList()[index].broadcastData);

    		Hashtable rtn =  NetManager.shared.UnpackedMatchName(unpackedValue);

    		//put the IP address in here
    		rtn["ipAddress"] = IPForMatch(index);

    		return rtn;
    	}

    	public string IPForMatch(int index)
    	{
    		return lanMatches.Keys.ToList()[index];
    	}
}
