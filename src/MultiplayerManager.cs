/*
 * Runs a two-boat race over a TCP link to a tag/value server. Pressing host or join picks the
 * local player index, connects and spawns both boats, then hands them to the race manager. Update
 * does nothing until Join has created the network layer. After that, each frame it queues the
 * local boat's pose as six float tags and eases the remote boat toward the other player's tags in
 * `database`. While connected, it sends a name handshake once per connection, reads incoming tag
 * updates into `database`, and flushes the queue. Outgoing messages are framed as a length byte,
 * then a type byte, then the payload.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Net.Sockets;

using UnityEngine.UI;

public class MultiplayerManager : MonoBehaviour
{
    /// <summary>
    /// One float queued for a tag. It is sent as a VP_SET_TAG message on the next Update that finds
    /// the link connected.
    /// </summary>
    public class PendingChange
    {
        public string tag;
        public float value;
    }

    public GameObject[] availableBoats;
    public Transform[] spawnPoints;
    public Canvas menuCanvas;

    /// <summary>
    /// 0 for host, 1 for join. It selects the local prefab and spawn point, and whether this client
    /// writes the WB_PERSON01 or WB_PERSON02 tags.
    /// </summary>
    public int playerIndex;
    public int selectedBoat;
    public STDBoatController spawnedLocalPlayer;
    public STDBoatController otherPlayer;

    /// <summary>
    /// Latest remote pose rebuilt from `database`. The remote transform only eases toward it and
    /// never jumps straight to it.
    /// </summary>
    Vector3 otherPlayerWantedPosition;
    Quaternion otherPlayerWantedRotation;

    public Button hostButton;
    public Button joinButton;
    public InputField inputField;

    void Start()
    {
        instance = this;
        // Restores the last used address. The field's default is used when nothing is stored under
        // "IP".
        communicatorIP = PlayerPrefs.GetString("IP", communicatorIP);
        inputField.text = communicatorIP;

        // Every wanted tag starts at 0. Update's lookups for the other player therefore find a key
        // even before the server has sent any value.
        database = new Dictionary<string, float>();
        for(int i = 0; i < wantedTags.Length; i++)
        {
            database.Add(wantedTags[i], 0.0f);
        }

        menuCanvas.gameObject.SetActive(true);
        hostButton.onClick.AddListener(delegate
        {
            //Join the server
            Debug.Log("Host");
            // Host and join differ only in playerIndex. Both connect as clients to the address in
            // the input field.
            playerIndex = 0;
            Join();

        });
        joinButton.onClick.AddListener(delegate
        {
            //Join the server
            Debug.Log("Join");
            playerIndex = 1;
            Join();
        });
    }
    void Join()
    {
        // The address is taken from the input field when the button is pressed, and stored for the
        // next session after Connect is called.
        communicatorIP = inputField.text;
        networkLayer = new NetworkLayerTCP();
        networkLayer.Connect(communicatorIP, communicatorPort, clientName);

        PlayerPrefs.SetString("IP", communicatorIP);
        
        // The local boat uses the prefab and spawn point at playerIndex. The remote boat uses the
        // other index; for example, playerIndex 1 spawns locally from slot 1 and remotely from
        // slot 0.
        var spawnedPlayer = Instantiate(availableBoats[playerIndex], 
            spawnPoints[playerIndex].position, spawnPoints[playerIndex].rotation);

        var camera = FindObjectOfType<STBBoatCamera>();
        camera.boatController = spawnedPlayer.GetComponent<STDBoatController>();
        camera.boatTransform = spawnedPlayer.transform;

        spawnedLocalPlayer = spawnedPlayer.GetComponent<STDBoatController>();

        int spawnIndex = (playerIndex == 0) ? 1 : 0;
        var otherPlayerObject = Instantiate(availableBoats[spawnIndex],
            spawnPoints[spawnIndex].position, spawnPoints[spawnIndex].rotation);
        otherPlayer = otherPlayerObject.GetComponent<STDBoatController>();

        // The remote boat is moved only by network values. Its controller, physics script and own
        // canvas are switched off, and its rigidbody is made kinematic so physics does not fight
        // the Lerp in Update.
        otherPlayer.enabled = false;
        otherPlayer.boatRigidbody.isKinematic = true;
        otherPlayer.GetComponent<BoatTutorial.BoatPhysics>().enabled = false;
        otherPlayer.GetComponentInChildren<Canvas>().enabled = false;

        menuCanvas.gameObject.SetActive(false);

        // The local boat is always race player 0 and the remote boat race player 1, whatever
        // playerIndex is. Both entries share the one camera.
        STBRaceManager.instance.SetupTwoPlayerRace(
            new STBRaceManager.RacePlayerInfo {
                ui = spawnedPlayer.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = spawnedLocalPlayer,
                camera = camera,
                boatCollider = spawnedPlayer.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 0,
            },
            new STBRaceManager.RacePlayerInfo {
                ui = otherPlayerObject.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = otherPlayer,
                camera = camera,
                boatCollider = otherPlayer.GetComponent<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 1,
            }
        );
        // The countdown starts straight away and does not wait for the connection to come up.
        STBRaceManager.instance.GoToRaceState(STBRaceManager.RACE_STATE.COUNTDOWN);


    }
	
	/// <summary>
	/// Six tags per player: position x, y, z and Euler rotation x, y, z, numbered 1 to 3. They are
	/// registered with the server on connect and serve as the `database` keys.
	/// </summary>
	string[] wantedTags = new string[]
	{
		"WB_PERSON01_POSITION(1)",
		"WB_PERSON01_POSITION(2)",
		"WB_PERSON01_POSITION(3)",
		"WB_PERSON01_ROTATION(1)",
		"WB_PERSON01_ROTATION(2)",
		"WB_PERSON01_ROTATION(3)",

		"WB_PERSON02_POSITION(1)",
		"WB_PERSON02_POSITION(2)",
		"WB_PERSON02_POSITION(3)",
		"WB_PERSON02_ROTATION(1)",
		"WB_PERSON02_ROTATION(2)",
		"WB_PERSON02_ROTATION(3)",
	};
	
	public List<PendingChange> pendingChanges = new List<PendingChange>();

    public static MultiplayerManager instance;
    NetworkLayerTCP networkLayer;
    string communicatorIP = "127.0.0.1";
    int communicatorPort = 100;
    string clientName = "Unity";
    public Dictionary<string, float> database;
	/// <summary>
	/// Message type codes, written right after the length byte of each outgoing message.
	/// </summary>
	const byte VP_SET_NAME = 1;
	const byte VP_DISCONNECT = 2;
	const byte VP_ADD_WANTED_TAG = 3;
	const byte VP_REMOVE_WANTED_TAG = 4;
	const byte VP_SET_TAG = 5;
	const byte VP_SET_TAG_STRING = 6;

	/// <summary>
	/// While true, each new connection re-registers every wanted tag with the server.
	/// </summary>
	bool fullReconnect = true;
    /// <summary>
    /// Edge flag: false on the first connected frame, which triggers the handshake exactly once per
    /// connection.
    /// </summary>
    bool connectedInPreviousUpdate;
	void Update()
    {
        if (networkLayer == null)
            return;

        // The local pose is queued every frame, whether or not the link is up. The queue is only
        // drained in a connected frame.
        if(spawnedLocalPlayer != null)
        {
            Vector3 pos = spawnedLocalPlayer.transform.position;
            Vector3 rot = spawnedLocalPlayer.transform.eulerAngles;

            // The tag number is playerIndex + 1. For example, the host (index 0) writes pos.x to
            // "WB_PERSON01_POSITION(1)".
            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_POSITION(1)", value = pos.x });
            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_POSITION(2)", value = pos.y });
            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_POSITION(3)", value = pos.z });

            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_ROTATION(1)", value = rot.x });
            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_ROTATION(2)", value = rot.y });
            pendingChanges.Add(new PendingChange { tag = "WB_PERSON0" + (playerIndex + 1) + "_ROTATION(3)", value = rot.z });
        }
        
        if (otherPlayer != null)
        {
            // Reads the other player's tags: the host reads WB_PERSON02_*, the joiner reads
            // WB_PERSON01_*.
            int index = (playerIndex == 0) ? 1 : 0;
            Vector3 pos = new Vector3(database["WB_PERSON0" + (index + 1) + "_POSITION(1)"],
                database["WB_PERSON0" + (index + 1) + "_POSITION(2)"],
                database["WB_PERSON0" + (index + 1) + "_POSITION(3)"]);

            Vector3 rot = new Vector3(database["WB_PERSON0" + (index + 1) + "_ROTATION(1)"],
                database["WB_PERSON0" + (index + 1) + "_ROTATION(2)"],
                database["WB_PERSON0" + (index + 1) + "_ROTATION(3)"]);

            otherPlayerWantedPosition = pos;
            otherPlayerWantedRotation = Quaternion.Euler(rot);

            // The Lerp factor is smoothDeltaTime * 10. At 60 fps that is about 0.17, so each frame
            // closes about a sixth of the gap. At 0.1 s or more per frame the factor reaches 1 and
            // the boat snaps to the target.
            otherPlayer.transform.position = Vector3.Lerp(otherPlayer.transform.position,
                otherPlayerWantedPosition, Time.smoothDeltaTime * 10.0f);

            otherPlayer.transform.rotation = Quaternion.Lerp(otherPlayer.transform.rotation,
                otherPlayerWantedRotation, Time.smoothDeltaTime * 10.0f);

            
        }

        if (networkLayer.GetState() == NetworkLayerTCP.NetworkState.CONNECTED)
        {
            if (connectedInPreviousUpdate == false)
            {
                //Send a message back, init
                networkLayer.WriteByte((byte)(2 + clientName.Length)); //(message length) lower byte
                // The length byte counts the type byte, the name-length byte and the name. For
                // "Unity" that is 1 + 1 + 5 = 7.
                networkLayer.WriteByte(VP_SET_NAME);
                networkLayer.WriteByte((byte)clientName.Length);
                networkLayer.WriteString(clientName);
                networkLayer.Flush();
                

                connectedInPreviousUpdate = true;

                if(fullReconnect)
                {
                    //Send all needed stuff again
                    for(int i = 0; i < wantedTags.Length; i++)
                    {
                        // Same framing for each tag. For example, "WB_PERSON01_POSITION(1)" has 23
                        // characters, so the length byte is 25. The byte casts keep only the low 8
                        // bits, so names must stay under 254 characters.
                        networkLayer.WriteByte((byte)(2 + wantedTags[i].Length));
                        networkLayer.WriteByte(VP_ADD_WANTED_TAG);
                        networkLayer.WriteByte((byte)wantedTags[i].Length);
                        networkLayer.WriteString(wantedTags[i]);
                        networkLayer.Flush();
                    }
                }

            }

            //If we received a message from the server, check it out
            while (networkLayer.DataAvailable())
            {
                // Incoming messages are read starting at the type byte; no length byte is read
                // here.
                byte messageType = networkLayer.ReadByte();
                switch (messageType)
                {
		            case VP_SET_TAG:
	                    // Payload order is float value, tag length, then tag. Assigning through
	                    // the indexer also adds tags that were not in wantedTags.
	                    float newValue = networkLayer.ReadSingle32();
	                    byte tagLength = networkLayer.ReadByte();
	                    string tag = networkLayer.ReadString(tagLength);
	                    database[tag] = newValue;
	                    break;
                    case VP_SET_NAME:
                        byte nameLength = networkLayer.ReadByte();
                        string name = networkLayer.ReadString(nameLength);
                        Debug.Log("We received: " + name);
                        break;
                    case VP_DISCONNECT:
                        networkLayer.Disconnect();
                        break;
		            // Both strings are read only to consume them, so the next type byte lines up;
		            // the values are not stored.
		            case VP_SET_TAG_STRING:
			            byte length1 = networkLayer.ReadByte();
			            byte length2 = networkLayer.ReadByte();
			            string str1 = networkLayer.ReadString(length1);
			            string str2 = networkLayer.ReadString(length2);
			            break;
                    default:
                        // Nothing beyond the type byte is consumed for an unknown type.
                        Debug.Log("Unknown message type received.", this);
                        break;
                }
            }

	        // Captured before the loop empties the list, so Flush runs only when something was
	        // written this frame.
	        bool pendingChangesAvailable = pendingChanges.Count > 0;

	        //Submit pendingChanges
	        while (pendingChanges.Count != 0)
	        {
		        PendingChange pendingChange = pendingChanges[0];
		        // Length byte = type byte + 4-byte float + tag-length byte + tag. For a
		        // 23-character tag that is 29.
		        networkLayer.WriteByte((byte)(2 + 4 + pendingChange.tag.Length)); // msg length
		        networkLayer.WriteByte(VP_SET_TAG);
		        networkLayer.WriteSingle32(pendingChange.value);
		        networkLayer.WriteByte((byte)pendingChange.tag.Length);
		        networkLayer.WriteString(pendingChange.tag);
					
		        // Taking from the front keeps the queue in order, and each change is written once.
		        pendingChanges.RemoveAt(0);
	        }

	        if (pendingChangesAvailable)
		        networkLayer.Flush();
        }
        else
        {
            if (networkLayer.GetState() == NetworkLayerTCP.NetworkState.DISCONNECTED)
            {
                // A drop right after a connected frame sets fullReconnect again. Connect is then
                // retried every frame while the state stays DISCONNECTED.
                if(connectedInPreviousUpdate == true)
                {
                    //They reconnected, send full database
                    fullReconnect = true;
                }

                connectedInPreviousUpdate = false;
                networkLayer.Connect(communicatorIP, communicatorPort, clientName);
                
            }else if (networkLayer.GetState() == NetworkLayerTCP.NetworkState.CONNECTING_TIMED_OUT)
            {
                //The server probably crashed if this happens
                connectedInPreviousUpdate = false;
                // A timed-out attempt is retried the same way.
                networkLayer.Connect(communicatorIP, communicatorPort, clientName);
            }
            else
            {
                // Any other state, such as still connecting, only clears the flag, so the
                // handshake is sent once CONNECTED is reached.
                connectedInPreviousUpdate = false;
            }
        }
    }
}
