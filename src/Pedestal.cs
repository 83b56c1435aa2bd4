/*
 * Places a collectible on a pedestal when the scene starts, and stores whether it was taken and
 * how much gold it holds under keys built from the Recordable's GlobalId. Awake caches the
 * components and the spawn child. Start then restores or rolls those values and spawns gold, a
 * totem or a letter. SpawnTaken runs the linked target lists and marks the pedestal taken, so the
 * next Save stores that.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Recordable))]
public class Pedestal : MonoBehaviour
{
	public bool IsGold;
	public bool IsLetter;
	public bool IsTotem;

	[Multiline]
	public string LetterContent;

	public string LetterTarget;
	public bool MaxGold;

	public List <string> DeactivationTargets = new List <string> ();
	public List <string> Targets = new List <string> ();

	private Transform _pedestalSpawnPoint;

	public bool IsTaken
	{
		get;
		set;
	}

	public Recordable MyRecordable
	{
		get;
		set;
	}

	public Transform MyTransform
	{
		get;
		set;
	}

	public int Quantity
	{
		get;
		set;
	}

	/// <summary>
	/// These keys match the ones Start reads, so a later Start restores these values.
	/// </summary>
	public void Save()
	{
		SaveLoad.Instance.SaveBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId), IsTaken, string.Empty);
		SaveLoad.Instance.SaveInt(string.Format("{0}:Quantity", MyRecordable.GlobalId), Quantity, string.Empty);
	}

	/// <summary>
	/// Both lists are handed to Location coroutines with a zero delay; an empty list starts
	/// nothing.
	/// </summary>
	public void SpawnTaken(string spawnType)
	{
		if(Targets.Count > 0)
		{
			StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
		}

		if(DeactivationTargets.Count > 0)
		{
			StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
		}

		IsTaken = true;
	}

	private void Awake()
	{
		MyRecordable = GetComponent <Recordable>();
		MyTransform = transform;
		_pedestalSpawnPoint = MyTransform.Find("PedestalSpawnPoint");
	}

	private void Start()
	{
		// Random.Range with int arguments excludes the maximum, so lootIndex is 1, 2 or 3, and
		// MaxGold forces 3. It is rolled on every Start, even when Quantity comes from a save.
		int lootIndex = (MaxGold) ? 3 : Random.Range(1, 4);

		if(SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId)))
		{
			IsTaken = SaveLoad.Instance.LoadBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId));
		}
		
		if(SaveLoad.Instance.KeyExistsInt(string.Format("{0}:Quantity", MyRecordable.GlobalId)))
		{
			Quantity = SaveLoad.Instance.LoadInt(string.Format("{0}:Quantity", MyRecordable.GlobalId));
		}
		else
		{
			switch(lootIndex)
			{
				case 1:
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
		
		Transform treasure = null;
		
		// A letter is spawned again even after it was taken; gold and totems are spawned only
		// while not taken.
		if(!IsTaken || IsLetter)
		{
			if(IsGold)
			{
				switch(lootIndex)
				{
					case 1:
						treasure = Instantiate(Resources.Load("Items/Itm_Gold_Small", typeof(Transform))) as Transform;
						break;
					case 2:
						treasure = Instantiate(Resources.Load("Items/Itm_Gold_Medium", typeof(Transform))) as Transform;
						break;
					case 3:
						treasure = Instantiate(Resources.Load("Items/Itm_Gold_Large", typeof(Transform))) as Transform;
						break;
				}
				
				treasure.GetComponent<Gold>().Quantity = Quantity;
			}
			else if(IsTotem)
			{
				treasure = Instantiate(Resources.Load("Items/Itm_Totem", typeof(Transform))) as Transform;
				treasure.name = "Itm_Totem";
			}
			else if(IsLetter)
			{
				treasure = Instantiate(Resources.Load("Items/Itm_Letter", typeof(Transform))) as Transform;
				treasure.name = "Itm_Letter";
				treasure.GetComponent<Letter>().Content = LetterContent;
				treasure.GetComponent<Letter>().Target = LetterTarget;
			}
		}
		
		if(treasure != null)
		{
			// The treasure is placed at the PedestalSpawnPoint child found in Awake, turned to the
			// pedestal's angles and parented to it.
			treasure.position = _pedestalSpawnPoint.position;
			treasure.eulerAngles = MyTransform.eulerAngles;
			treasure.parent = MyTransform;			
		}
	}
}
