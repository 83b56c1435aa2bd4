/*
 * Acts as the scene controller for one location and is reached through the lazily cached Instance.
 * Start restores the per-location flags keyed by Caption and respawns loose items from a saved
 * string. It then places and turns the player and caches the scene's Recordables, Doors and
 * FloorTiles. Finally it actions Targets once per save. Other components start the ActionTargets
 * and DeactivateTargets coroutines to reach scene objects by Recordable GlobalId. Save writes the
 * flags and serializes root-level Items in the name|x|y|z&... form that Inventory_Reconstitute
 * parses.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SpiderWeb;

public class Location : MonoBehaviour
{
	public bool StartsWithMap = false;
	public int DoorType = 0;
	public int LocationPowerLevel = 0;
	public string AutomapData = string.Empty;
	public string Caption = string.Empty;
	public System.Collections.Generic.List<string> Inhabitants = new System.Collections.Generic.List<string>();
	public string InitialNarration = string.Empty;
	public System.Collections.Generic.List<ItemData> Inventory = new System.Collections.Generic.List<ItemData>();
	public System.Collections.Generic.List<string> Targets = new System.Collections.Generic.List<string>();
	public string TileSet = "1";
	private bool _narrationShown = false;
	private bool _targetsActioned = false;
	
	public Door[] Doors { get; set; }
	public Transform EnvRoot { get; set; }
	public UITextList Feedback { get; set; }
	public FloorTile[] FloorTiles { get; set; }
	public Recordable[] Recordables { get; set; }
    private static Location _privateInstance = null;

    /// <summary>
    /// Found once with FindObjectOfType and then cached; a destroyed instance compares equal to
    /// null under Unity's ==, which triggers a fresh lookup.
    /// </summary>
    public static Location Instance
    {
        get 
        {
            if (_privateInstance == null)
                _privateInstance = (Location)FindObjectOfType(typeof(Location));
            return _privateInstance;
        }
    }
    
	/// <summary>
	/// Every cached Recordable is compared with each trimmed id, so an id shared by several objects
	/// actions all of them, and an id listed twice actions twice.
	/// </summary>
	public IEnumerator ActionTargets(System.Collections.Generic.List<string> targetsList, float delay = 0f)
	{
		if (targetsList.Count > 0)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			
			// Fills the cache on demand when this coroutine runs before Start has cached the
			// Recordables.
			if (Recordables == null)
			{
				Recordables = (Recordable[])GameObject.FindObjectsOfType(typeof(Recordable));
			}
			
			foreach (Recordable _Recordable in Recordables)
			{
				foreach (string _id in targetsList)
				{
					if (_Recordable.GlobalId == _id.Trim())
					{
						_Recordable.CallAction();
					}
				}
			}
		}
		// Yields one final frame even for an empty list.
		yield return 0;
	}
	
	/// <summary>
	/// Uses the same matching as ActionTargets but calls CallDeactivation; a delay of 0 skips the
	/// wait entirely.
	/// </summary>
	public IEnumerator DeactivateTargets(System.Collections.Generic.List<string> targetsList, float delay = 0f)
	{
		if (targetsList.Count > 0)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			
			if (Recordables == null)
			{
				Recordables = (Recordable[])GameObject.FindObjectsOfType(typeof(Recordable));
			}
			
			foreach (Recordable _Recordable in Recordables)
			{
				foreach (string _id in targetsList)
				{
					if (_Recordable.GlobalId == _id.Trim())
					{
						_Recordable.CallDeactivation();
					}
				}
			}
		}
		yield return 0;
	}
	
	public void Save()
	{
		if (_narrationShown)
		{
			SaveLoad.Instance.SaveBool (Caption + ":_narrationShown", _narrationShown, string.Empty);
		}

		if (_targetsActioned)
		{
			SaveLoad.Instance.SaveBool (Caption + ":_targetsActioned", _targetsActioned, string.Empty);
		}
				
		string _itemsSeriesString = string.Empty;
		// Only items with no parent transform are recorded. Example: an item A at (1, 0, 2.5)
		// becomes "A|1|0|2.5", and each further item is appended after "&".
		Item[] _locationItems = GameObject.FindObjectsOfType(typeof(Item)) as Item[];
		if (_locationItems.Length > 0)
		{
			foreach (Item _locationItem in _locationItems)
			{
				if (_locationItem.MyTransform.parent == null)
				{
					if (_itemsSeriesString.Length == 0)
					{
						_itemsSeriesString = _locationItem.name + "|" + _locationItem.MyTransform.position.x + "|" + _locationItem.MyTransform.position.y + "|" + _locationItem.MyTransform.position.z;
					}
					else
					{
						_itemsSeriesString = _itemsSeriesString + "&" + _locationItem.name + "|" + _locationItem.MyTransform.position.x + "|" + _locationItem.MyTransform.position.y + "|" + _locationItem.MyTransform.position.z;
					}
				}
			}
		}
		// Written even when empty, so a location left with no loose items respawns none next time.
		SaveLoad.Instance.SaveString(Caption + ":itemDatabase", _itemsSeriesString, string.Empty);
	}

	/// <summary>
	/// Example: "A|B" adds two feedback lines, each wrapped in the tutorial or narration colour
	/// tag.
	/// </summary>
	public void ShowNarration(string narration, bool isTutorial = false)
	{
		SoundManager.PlaySFX("Narration", false, 0f, 1f, 1f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		if (narration.Contains("|"))
		{
			string[] _narrations = narration.Split(new string[] {"|"}, System.StringSplitOptions.None);
			foreach (string _narration in _narrations)
			{
				Feedback.Add("[" + (isTutorial ? Global.Instance.ColorTutorial : Global.Instance.ColorNarration) + "]" + _narration + "[-]");
			}
		}
		else
		{
			Feedback.Add("[" + (isTutorial ? Global.Instance.ColorTutorial : Global.Instance.ColorNarration) + "]" + narration + "[-]");
		}
	}
	
	/// <summary>
	/// Only target ids containing "Door" are checked. For each matching open door, it casts 5 units
	/// straight down from the door. It reports an obstruction when a Player, Block or Mon_ collider
	/// is among the hits. GetComponent&lt;Door&gt; is assumed to succeed on the matched Recordable.
	/// </summary>
	public bool TargetObstructed(System.Collections.Generic.List<string> targetsList)
	{
		bool _obstructed = false;
		
		foreach (string _target in targetsList)
		{
			if (_target.Contains("Door"))
			{		
				if (Recordables == null)
				{
					Recordables = (Recordable[])GameObject.FindObjectsOfType(typeof(Recordable));
				}
				
				foreach (Recordable _Recordable in Recordables)
				{
					if (_Recordable.GlobalId == _target.Trim())
					{
						if ((_Recordable.GetComponent<Door>()).IsOpen)
						{
							RaycastHit[] _hits = Physics.RaycastAll(_Recordable.MyTransform.position, Vector3.down, 5f);
							// A lone hit is never counted, whatever it is.
							if (_hits.Length > 1)
							{
								foreach (RaycastHit _hit in _hits)
								{
									if (_hit.collider.name.Contains("Player") || _hit.collider.name.Contains("Block") || _hit.collider.name.Contains("Mon_"))
									{
										// Plays once for each blocking hit, not once per call.
										SoundManager.PlaySFX("Negative", false, 0f, 1f, 1f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
										_obstructed = true;
									}
								}
							}
						}
					}
				}
			}
		}
		
		return _obstructed;
	}
	
	void Awake()
	{
		SceneManager.LoadScene("Interface", LoadSceneMode.Additive);
		EnvRoot = GameObject.Find("Env_Root").transform;
	}
	
	/// <summary>
	/// Each record's first field names a prefab under Resources/Items, and the next three are
	/// parsed as its x, y and z. The spawned item is given a random yaw between 0 and 360.
	/// </summary>
	void Inventory_Reconstitute()
	{
		Inventory.Clear();
		
		if (SaveLoad.Instance.KeyExistsString(Caption + ":itemDatabase")) {
			string _databaseString = SaveLoad.Instance.LoadString(Caption + ":itemDatabase");
			if (_databaseString.Length > 0)
			{
				System.Collections.Generic.List<string> _locationItemsList = _databaseString.Split(new string[] {"&"}, System.StringSplitOptions.None).ToList();
				foreach (string _locationItemString in _locationItemsList)
				{
					string[] _locationItemsParams = _locationItemString.Split(new string[] {"|"}, System.StringSplitOptions.None);
					Transform _newItem = Instantiate(Resources.Load("Items/" + _locationItemsParams[0], typeof(Transform))) as Transform;
					_newItem.name = _locationItemsParams[0];
					_newItem.position = new Vector3(float.Parse(_locationItemsParams[1]), float.Parse(_locationItemsParams[2]), float.Parse(_locationItemsParams[3]));
					_newItem.eulerAngles = new Vector3(_newItem.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), _newItem.eulerAngles.z);
				}
			}
		}
	}
	
	/// <summary>
	/// Playtime is first incremented after one full minute and then once every 60 seconds while
	/// this object runs.
	/// </summary>
	private IEnumerator RunUpdatePlayMinutes()
	{
		WaitForSeconds _waitForOneMinute = new WaitForSeconds(60f);
		yield return _waitForOneMinute;
		while (true)
		{
			UpdatePlayMinutes();
			yield return _waitForOneMinute;
		}
	}
	
	void ShowLocationNameInFeedback()
	{
		Feedback.Add("~ [" + Global.Instance.ColorPrimary + "]" + Caption + "[-] ~");
	}
	
	void Start()
	{
		iTween.CameraFadeAdd();
		iTween.CameraFadeFrom(iTween.Hash("amount", 1f, "time", 3f));

		if (SaveLoad.Instance.KeyExistsBool(Caption + ":_narrationShown")) {
			_narrationShown = SaveLoad.Instance.LoadBool(Caption + ":_narrationShown");
		}
		else {
			_narrationShown = false;
		}
		
		if (SaveLoad.Instance.KeyExistsBool(Caption + ":_targetsActioned")) {
			_targetsActioned = SaveLoad.Instance.LoadBool(Caption + ":_targetsActioned");
		}
		else {
			_targetsActioned = false;
		}
		
		StartCoroutine(RunUpdatePlayMinutes());
		
		Inventory_Reconstitute();
		
		Feedback = GameObject.Find("Feedback").GetComponent<UITextList>();
		Feedback.Clear();
		Invoke("ShowLocationNameInFeedback", 1f);

		// The flag is set before the narration is shown and saved by Save, so the initial
		// narration appears once per save.
		if (InitialNarration.Length > 0 && !_narrationShown)
		{
			_narrationShown = true;
			ShowNarration(InitialNarration, false);
		}
		
		// Spawn point 0 resumes at the saved PlayerX/Y/Z. Any other number n looks for
		// Env_PlayerSpawnPoint_n, and if none exists the player stays where it is.
		if (Global.Instance.LoaderSpawnPoint == 0)
		{
			Player.Instance.MyTransform.position = new Vector3(SaveLoad.Instance.LoadFloat("PlayerX"), SaveLoad.Instance.LoadFloat("PlayerY"), SaveLoad.Instance.LoadFloat("PlayerZ"));
		}
		else
		{
			GameObject _spawnPoint = GameObject.Find("Env_PlayerSpawnPoint_" + Global.Instance.LoaderSpawnPoint.ToString());
			if (_spawnPoint != null)
			{
				Player.Instance.MyTransform.position = _spawnPoint.transform.position;
			}
		}
		
		Player.Instance.Facing = Global.Instance.LoaderFacing;
		InterfaceResponse.Instance.UpdateCompassSprite(Player.Instance.Facing);
		
		// W maps to a yaw of 90, N to 180 and E to -90; any other facing leaves the yaw unchanged.
		if (Player.Instance.Facing == "W")
		{
			Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x, 90, Player.Instance.MyTransform.eulerAngles.z);
		}
		
		if (Player.Instance.Facing == "N")
		{
			Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x, 180, Player.Instance.MyTransform.eulerAngles.z);
		}
		
		if (Player.Instance.Facing == "E")
		{
			Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x, -90, Player.Instance.MyTransform.eulerAngles.z);
		}
		
		// Overwrites any cache filled earlier by a coroutine, and objects created after this point
		// are not in it.
		Recordables = (Recordable[])GameObject.FindObjectsOfType(typeof(Recordable));
		Doors = (Door[])GameObject.FindObjectsOfType(typeof(Door));
		FloorTiles = (FloorTile[])GameObject.FindObjectsOfType(typeof(FloorTile));
		
		Party.Instance.UpdateCharacterBlocks();
		InterfaceResponse.Instance.ApplySettings();

		Global.Instance.ClearInteractionBlockers();

		// Location Targets fire once per save, 0.5 s after the scene starts.
		if (!_targetsActioned)
		{
			_targetsActioned = true;
			StartCoroutine(Instance.ActionTargets(Targets, 0.5f));
		}
		
		if (Party.Instance.HasItem("Itm_Lantern"))
		{
			Player.Instance.PlayerLanternOn(true);
		}
		else
		{
			Player.Instance.PlayerLanternOff(true);
		}

		InterfaceResponse.Instance.CompleteAllAttacks();
		
		InterfaceResponse.Instance.UpdateMap();

		Global.Instance.GamePaused = false;
		Global.Instance.LockForwardMovementOnly = false;
	}
	
	void UpdatePlayMinutes()
	{
		Party.Instance.Playtime++;
	}
}
