/*
 * Spawns one item prefab from Items as a child and stores IsTaken and the chosen prefab name under
 * the Recordable's GlobalId, so a reload shows the same item. With a single entry that entry is
 * used. Otherwise the saved name is used, or failing that a random entry is picked and remembered
 * in SpawnedItem. The item's SpawnTaken message sets IsTaken for the next Save.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable))]
public class ItemSpawner : MonoBehaviour
{
	public bool FavourCenter = false;
	public List<string> Items = new List<string>();

#region Properties

	public bool IsTaken { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	public string SpawnedItem { get; set; }

#endregion // Properties

	public void Save()
	{
		SaveLoad.Instance.SaveBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId), IsTaken, string.Empty);

		// The single-entry branch in Start never sets SpawnedItem, so for such spawners nothing is
		// written here.
		if (SpawnedItem.Length > 0)
			SaveLoad.Instance.SaveString(string.Format("{0}:SpawnedItem", MyRecordable.GlobalId), SpawnedItem, string.Empty);
	}

	// Called by: Code
	public void SpawnTaken(string spawnType)
	{
		IsTaken = true;
	}

	// Called by: Engine
	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
	}

	// Called by: Engine
	void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId)))
			IsTaken = SaveLoad.Instance.LoadBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId));

		if (SaveLoad.Instance.KeyExistsString(string.Format("{0}:SpawnedItem", MyRecordable.GlobalId)))
			SpawnedItem = SaveLoad.Instance.LoadString(string.Format("{0}:SpawnedItem", MyRecordable.GlobalId));
		else
			SpawnedItem = string.Empty;

		if (!IsTaken)
		{
			Transform item = null;

			// A one-entry list needs no memory because it always resolves to the same prefab.
			if (Items.Count == 1)
			{
				item = Instantiate(Resources.Load(string.Format("Items/{0}", Items[0]), typeof(Transform))) as Transform;
				item.name = Items[0];
			}
			else if (SpawnedItem.Length > 0)
			{
				// If the saved name is no longer in Items, item stays null and nothing spawns.
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i] == SpawnedItem)
					{
						item = Instantiate(Resources.Load(string.Format("Items/{0}", Items[i]), typeof(Transform))) as Transform;
						item.name = Items[i];
						break;
					}
				}
			}
			else
			{
				// Integer Random.Range excludes Items.Count, so the index is always a valid
				// position.
				int index = Random.Range(0, Items.Count);
				item = Instantiate(Resources.Load(string.Format("Items/{0}", Items[index]), typeof(Transform))) as Transform;
				item.name = Items[index];
				SpawnedItem = Items[index];
			}
							 
			if (item != null)
			{
				float offsetX;
				float offsetZ;

				if (FavourCenter)
				{
					offsetX = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
					offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
				}
				else
				{
					if (Utility.FiftyFifty())
					{
						// The side placement pushes one axis 0.2 to 0.35 out and keeps the other
						// within 0.1.
						offsetX = Utility.FiftyFifty() == true ? Random.Range(0.2f, 0.35f) : Random.Range(-0.2f, -0.35f);
						offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
					}
					else
					{
						offsetX = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
						offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.2f, 0.35f) : Random.Range(-0.2f, -0.35f);
					}					
				}

				// World y is fixed at 0. Only the yaw is randomised, and the spawner's x and z
				// tilt are kept.
				item.position = new Vector3(MyTransform.position.x + offsetX, 0.0f, MyTransform.position.z + offsetZ);
				item.eulerAngles = new Vector3(MyTransform.eulerAngles.x, Random.Range(0.0f, 360.0f), MyTransform.eulerAngles.z);
				item.parent = MyTransform;
			}
		}
	}
}
