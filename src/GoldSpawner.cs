/*
 * Spawns a gold pile as a child on Start and stores, under the Recordable's GlobalId, whether it
 * was taken and how much it held. Start picks a size from 1 to 3 (always 3 with MaxGold), then
 * restores or rolls Quantity for that size. Unless the pile is taken, it instantiates the matching
 * prefab, hands it the Quantity, places it and parents it here. When the Gold child is picked up
 * it sends SpawnTaken back, which fires the target lists and sets IsTaken for the next Save.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Recordable))]
public class GoldSpawner : MonoBehaviour
{
	public bool AtZeroPosition = false;
	public List<string> DeactivationTargets = new List<string>();
	public bool FavourCenter = false;
	public bool MaxGold = false;
	public List<string> Targets = new List<string>();

#region Properties

	public bool IsTaken { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	public int Quantity { get; set; }

#endregion // Properties

	public void Save()
	{
		SaveLoad.Instance.SaveBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId), IsTaken, string.Empty);
		SaveLoad.Instance.SaveInt(string.Format("{0}:Quantity", MyRecordable.GlobalId), Quantity, string.Empty);
	}

	// Called by: Code
	public void SpawnTaken(string spawnType)
	{
		// Targets fire, and the switch sound plays, only when either list has entries. IsTaken is
		// set either way.
		if (Targets.Count > 0 || DeactivationTargets.Count > 0)
		{
			SoundManager.PlaySFX("Floorswitch_Up", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0.0f));
			StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0.0f));		
		}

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
		// Integer Random.Range excludes its upper bound, so Random.Range(1, 4) yields 1, 2 or 3.
		// Size is rolled on every Start, including when Quantity comes from a save.
		int size = MaxGold == true ? 3 : Random.Range(1, 4);

		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId)))
			IsTaken = SaveLoad.Instance.LoadBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId));

		if (SaveLoad.Instance.KeyExistsInt(string.Format("{0}:Quantity", MyRecordable.GlobalId)))
			Quantity = SaveLoad.Instance.LoadInt(string.Format("{0}:Quantity", MyRecordable.GlobalId));
		else
		{
			// If Quantity was already saved, this roll is skipped so the amount stays the same
			// across reloads.
			switch (size)
			{
				case 1:
				// The integer overload returns values from the minimum up to one less than the
				// maximum.
				Quantity = Random.Range(Global.GoldMinimumSmall, Global.GoldMaximumSmall);
				break;

				case 2:
				Quantity = Random.Range(Global.GoldMinimumMedium, Global.GoldMaximumMedium);
				break;

				case 3:
				Quantity = Random.Range(Global.GoldMinimumLarge, Global.GoldMaximumLarge);
				break;
			}
		}

		if (!IsTaken)
		{
			Transform item = null;
			switch (size)
			{
				case 1:
				item = Instantiate(Resources.Load("Items/Itm_Gold_Small", typeof(Transform))) as Transform;
				break;

				case 2:
				item = Instantiate(Resources.Load("Items/Itm_Gold_Medium", typeof(Transform))) as Transform;
				break;

				case 3:
				item = Instantiate(Resources.Load("Items/Itm_Gold_Large", typeof(Transform))) as Transform;
				break;
			}

			if (item != null)
			{
				item.GetComponent<Gold>().Quantity = Quantity;

				if (AtZeroPosition)
				{
					item.position = MyTransform.position;
				}
				else
				{
					float offsetX;
					float offsetZ;

					if (FavourCenter)
					{
						// Each axis gets a distance of at most 0.1, with a coin-flipped sign,
						// keeping the pile near the spawner's centre.
						offsetX = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
						offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.1f) : Random.Range(-0.0f, -0.1f);
					}
					else
					{
						// One axis is pushed 0.35 to 0.45 out and the other stays within 0.2, so
						// the pile lands toward one of four sides. For example, offsetX could be
						// 0.4 and offsetZ -0.1.
						if (Utility.FiftyFifty())
						{
							offsetX = Utility.FiftyFifty() == true ? Random.Range(0.35f, 0.45f) : Random.Range(-0.35f, -0.45f);
							offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.2f) : Random.Range(-0.0f, -0.2f);
						}
						else
						{
							offsetX = Utility.FiftyFifty() == true ? Random.Range(0.0f, 0.2f) : Random.Range(-0.0f, -0.2f);
							offsetZ = Utility.FiftyFifty() == true ? Random.Range(0.35f, 0.45f) : Random.Range(-0.35f, -0.45f);
						}					
					}

					// Height is forced to world y 0, whatever the spawner's own height.
					item.position = new Vector3(MyTransform.position.x + offsetX, 0.0f, MyTransform.position.z + offsetZ);
				}

				// Only the yaw is randomised; the spawner's x and z tilt are kept.
				item.eulerAngles = new Vector3(MyTransform.eulerAngles.x, Random.Range(0.0f, 360.0f), MyTransform.eulerAngles.z);
				// Parenting is what lets Gold send SpawnTaken to this spawner.
				item.parent = MyTransform;
			}
		}
	}
}
