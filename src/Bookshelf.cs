using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Bookshelf.
/// </summary>
[RequireComponent(typeof(Recordable))]
public class Bookshelf : MonoBehaviour
{
	#region Public
	/// <summary>
	/// The assigned spawn slot.
	/// </summary>
	public int AssignedSpawnSlot;

	/// <summary>
	/// The deactivation targets.
	/// </summary>
	public List<string> DeactivationTargets = new List<string>();

	/// <summary>
	/// The is arrows.
	/// </summary>
	public bool IsArrows;

	/// <summary>
	/// The is gold.
	/// </summary>
	public bool IsGold;

	/// <summary>
	/// The is a letter.
	/// </summary>
	public bool IsLetter;

	/// <summary>
	/// The is totem.
	/// </summary>
	public bool IsTotem;

	/// <summary>
	/// The content of the letter.
	/// </summary>
	[Multiline]
	public string LetterContent;

	/// <summary>
	/// The target of the letter.
	/// </summary>
	public string LetterTarget;

	/// <summary>
	/// The max gold.
	/// </summary>
	public bool MaxGold;

	/// <summary>
	/// The starting item.
	/// </summary>
	public string StartingItem;

	/// <summary>
	/// The targets.
	/// </summary>
	public List<string> Targets = new List<string>();

	#endregion

	#region Private
	/// <summary>
	/// The bookshelf spawn point1.
	/// </summary>
	private Transform _bookshelfSpawnPoint1;

	/// <summary>
	/// The bookshelf spawn point2.
	/// </summary>
	private Transform _bookshelfSpawnPoint2;
	
	/// <summary>
	/// The bookshelf spawn point3.
	/// </summary>
	private Transform _bookshelfSpawnPoint3;

	/// <summary>
	/// The bookshelf spawn point4.
	/// </summary>
	private Transform _bookshelfSpawnPoint4;

	/// <summary>
	/// The bookshelf spawn point5.
	/// </summary>
	private Transform _bookshelfSpawnPoint5;

	/// <summary>
	/// The bookshelf spawn point6.
	/// </summary>
	private Transform _bookshelfSpawnPoint6;

	/// <summary>
	/// The selected spawn point.
	/// </summary>
	private int _selectedSpawnPoint;
	#endregion

	#region Properties
	/// <summary>
	/// Gets or sets the is taken.
	/// </summary>
	/// <value>The is taken.</value>
	public bool IsTaken { get; set; }


	/// <summary>
	/// Gets or sets my recordable.
	/// </summary>
	/// <value>My recordable.</value>
	public Recordable MyRecordable { get; set; }

	/// <summary>
	/// Gets or sets my transform.
	/// </summary>
	/// <value>My transform.</value>
	public Transform MyTransform { get; set; }

	/// <summary>
	/// Gets or sets the quantity.
	/// </summary>
	/// <value>The quantity.</value>
	public int Quantity { get; set; }
	#endregion

	#region Private Methods
	/// <summary>
	/// Save this instance.
	/// </summary>
	public void Save()
	{
		// Only shelves that hold loot save state; an empty shelf writes no keys, so Start falls
		// back to AssignedSpawnSlot and a fresh random Quantity each load.
		if ( StartingItem.Length > 0 || IsArrows || IsGold || IsLetter || IsTotem )
		{
			// Keys are "{GlobalId}:Name", so GlobalId must be unique per shelf or two shelves read
			// each other's state.
			SaveLoad.Instance.SaveBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId), IsTaken, string.Empty);
			// The spawn slot is saved with the loot so a reload puts the item back on the same
			// shelf point.
			SaveLoad.Instance.SaveInt(string.Format("{0}:_selectedSpawnPoint", MyRecordable.GlobalId), _selectedSpawnPoint, string.Empty);
			// Saving Quantity keeps the gold amount fixed across loads instead of rolling it again
			// in Start.
			SaveLoad.Instance.SaveInt(string.Format("{0}:Quantity", MyRecordable.GlobalId), Quantity, string.Empty);
		}
	}

	/// <summary>
	/// Spawns the taken.
	/// </summary>
	public void SpawnTaken(string spawnType)
	{
		// Marking taken before the target coroutines means a save made during their 0.5 second
		// delay already records the loot as gone. spawnType is not read here.
		IsTaken = true;

		// Target
		if ( Targets.Count > 0 )
		{
			// Targets fire only on the first pickup path; Start never calls this, so a reload of a
			// taken shelf does not fire them again.
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.5f));
		}

		// Deactivation Targets
		if ( DeactivationTargets.Count > 0 )
		{
			StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.5f));
		}
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	protected void Awake()
	{
		// Recordable is guaranteed by RequireComponent, so GlobalId is available to Start.
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		// Child names must match exactly; a missing child leaves that slot null, and Start then
		// fails on spawnPoint.position when that slot is picked.
		_bookshelfSpawnPoint1 = MyTransform.Find("BookShelfSpawn1");
		_bookshelfSpawnPoint2 = MyTransform.Find("BookShelfSpawn2");
		_bookshelfSpawnPoint3 = MyTransform.Find("BookShelfSpawn3");
		_bookshelfSpawnPoint4 = MyTransform.Find("BookShelfSpawn4");
		_bookshelfSpawnPoint5 = MyTransform.Find("BookShelfSpawn5");
		_bookshelfSpawnPoint6 = MyTransform.Find("BookShelfSpawn6");
	}

	/// <summary>
	/// Raises the start event.
	/// </summary>
	protected void Start()
	{
		// Randomise size (1, 2, 3)
		int size = (MaxGold) ? 3 : UnityEngine.Random.Range(1, 4);

		// Is Taken
		if ( SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId)))
		{
			// A loaded true here stops every item from spawning below.
			IsTaken = SaveLoad.Instance.LoadBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId));
		}

		// Selected Spawn Point
		if ( SaveLoad.Instance.KeyExistsInt(string.Format("{0}:_selectedSpawnPoint", MyRecordable.GlobalId)))
		{
			// A saved slot wins over the inspector value, so changing AssignedSpawnSlot has no
			// effect on an existing save.
			_selectedSpawnPoint = SaveLoad.Instance.LoadInt(string.Format("{0}:_selectedSpawnPoint", MyRecordable.GlobalId));
		} 
		else
		{
			// Slots run 1 to 6; any other value leaves spawnPoint null.
			_selectedSpawnPoint = AssignedSpawnSlot;
		}

		// Quantity
		if ( SaveLoad.Instance.KeyExistsInt(string.Format("{0}:Quantity", MyRecordable.GlobalId)))
		{
			// A loaded Quantity keeps the earlier amount, and the gold prefab size below follows
			// it: 8 to 12 is tier 1, 18 to 22 tier 2, 28 to 32 tier 3.
			Quantity = SaveLoad.Instance.LoadInt(string.Format("{0}:Quantity", MyRecordable.GlobalId));
			size = (Quantity + 2) / 10;
		} 
		else
		{
			// Random Quantity
			switch ( size )
			{
				// Random.Range with ints excludes the top value: tier 1 gives 8 to 12, tier 2
				// gives 18 to 22, tier 3 gives 28 to 32.
				case 1: Quantity = UnityEngine.Random.Range(Global.GoldMinimumSmall, Global.GoldMaximumSmall); break;
				case 2: Quantity = UnityEngine.Random.Range(Global.GoldMinimumMedium, Global.GoldMaximumMedium); break;
				case 3: Quantity = UnityEngine.Random.Range(Global.GoldMinimumLarge, Global.GoldMaximumLarge); break;
			}
		}

		// Transform
		Transform spawnPoint = null;

		// Set Spawn Point
		switch ( _selectedSpawnPoint )
		{
			case 1: spawnPoint = _bookshelfSpawnPoint1; break;
			case 2: spawnPoint = _bookshelfSpawnPoint2; break;
			case 3: spawnPoint = _bookshelfSpawnPoint3; break;
			case 4: spawnPoint = _bookshelfSpawnPoint4; break;
			case 5: spawnPoint = _bookshelfSpawnPoint5; break;
			case 6: spawnPoint = _bookshelfSpawnPoint6; break;
		}

		// Transform
		Transform item = null;

		// Is Taken
		if ( !IsTaken )
		{
			// Gold
			if ( IsGold )
			{
				// Type
				switch ( size )
				{
					// The prefab size follows the rolled tier: small for 1, medium for 2, large
					// for 3.
					case 1: item = Instantiate(Resources.Load("Items/Itm_Gold_Small", typeof(Transform))) as Transform; break;
					case 2: item = Instantiate(Resources.Load("Items/Itm_Gold_Medium", typeof(Transform))) as Transform; break;
					case 3: item = Instantiate(Resources.Load("Items/Itm_Gold_Large", typeof(Transform))) as Transform; break;
				}

				// Quantity
				item.GetComponent<Gold>().Quantity = Quantity;
			}
			// Arrows
			else if ( IsArrows )
			{
				// Instantiate
				item = Instantiate(Resources.Load("Items/Itm_Arrows", typeof(Transform))) as Transform;
				// Renaming drops the "(Clone)" suffix so other code can find the item by its plain
				// name.
				item.name = "Itm_Arrows";
			}
			// Letter
			else if ( IsLetter )
			{
				// Instantiate
				item = Instantiate(Resources.Load("Items/Itm_Letter", typeof(Transform))) as Transform;
				// Letter text and target are copied from the shelf onto the spawned letter, so one
				// letter prefab serves every shelf.
				item.name = "Itm_Letter";
				item.GetComponent<Letter>().Content = LetterContent;
				item.GetComponent<Letter>().Target = LetterTarget;
			}
			// Totem
			else if ( IsTotem )
			{
				// Instantiate
				item = Instantiate(Resources.Load("Items/Itm_Totem", typeof(Transform))) as Transform;
				// Flags are checked in order gold, arrows, letter, totem, starting item; only the
				// first one set spawns.
				item.name = "Itm_Totem";
			}
			// Starting Item
			else if ( StartingItem.Length > 0 )
			{
				// Instantiate
				item = Instantiate(Resources.Load(string.Format("Items/{0}", StartingItem), typeof(Transform))) as Transform;
				// StartingItem must name a prefab under Resources/Items, or the load returns null
				// and item.name throws.
				item.name = StartingItem;
			}
		}

		// Spawn
		if ( item != null )
		{
			// Position
			item.position = spawnPoint.position;

			// Rotation
			item.eulerAngles = MyTransform.eulerAngles;

			// Parent
			item.parent = MyTransform;
		}
	}
	#endregion
}
