/// <summary>
/// This script is attached to any Block instance added to a scene prefab
/// </summary>
using UnityEngine;

/// <summary>
/// Needs a Recordable, whose GlobalId prefixes every save key below, and a BoxCollider, which Awake
/// caches.
/// </summary>
[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]
public class Block : MonoBehaviour
{
	#region Properties
	/// <summary>
	/// While true, OnTap ignores taps. Save writes it only when true, and Start treats a missing
	/// key as false.
	/// </summary>
	public bool IsDeactivated { get; set; }
	public Collider MyCollider { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	#endregion

	#region Methods
	/// <summary>
	/// Toggles carrying. The block is picked up when the party carries nothing and put down, if the
	/// spot allows, when it is the carried block. If another block is carried, nothing happens.
	/// </summary>
	public void Action()
	{
		if (Player.Instance.CarriedBlock == null)
		{
			// Sound
			if (Party.Instance.IsAllMale())
			{
				SoundManager.PlaySFX("GruntMale", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			}
			else if (Party.Instance.IsAllFemale())
			{
				SoundManager.PlaySFX("GruntFemale", false, 0.0f, 1.0f, 1.0f, MyTransform.position);
			}
			else
			{
				// A mixed party grunts with a randomly chosen voice.
				if (Utility.FiftyFifty()) { SoundManager.PlaySFX("GruntMale", false, 0.0f, 1.0f, 1.0f, MyTransform.position); }
				else { SoundManager.PlaySFX("GruntFemale", false, 0.0f, 1.0f, 1.0f, MyTransform.position); }
			}

			// Carry this block
			MyTransform.position = new Vector3(Player.Instance.MyTransform.position.x, 0.2f, Player.Instance.MyTransform.position.z);
			// Parenting to the player makes the block follow every move and turn while carried,
			// held at height 0.2.
			MyTransform.parent = Player.Instance.MyTransform;
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] picked up a [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
			Player.Instance.CarriedBlock = this;

			// Disconnect from possible current floorswitch
			Floorswitch[] floorswitches = FindObjectsOfType<Floorswitch>();
			// Clears any switch that still records this block as resting on it, since the block
			// has left the floor.
			foreach (Floorswitch floorswitch in floorswitches)
			{
				if (floorswitch.ActiveBlock == this)
				{
					floorswitch.ActiveBlock = null;
				}
			}
		}
		else if (Player.Instance.CarriedBlock == this)
		{
			bool groundingPositionOk = true;
			// Raycast 1 unit down from Player
			RaycastHit[] raycastHits = Physics.RaycastAll(Player.Instance.MyTransform.position, -MyTransform.up, 1.0f);
            // Every collider within one unit below the player, along this block's down axis, is
            // checked. A name containing Rubble, _Raised, Floorswitch or another Block refuses the
            // drop, while hits on this block's own collider are ignored. The tests go by object
            // name, so renaming scene objects changes where blocks may land.
            if (raycastHits.Length > 0)
            {
                for (int i = 0; i < raycastHits.Length; i++)
                {
                    if (raycastHits[i].collider.name.Contains("Rubble") || raycastHits[i].collider.name.Contains("_Raised") || raycastHits[i].collider.name.Contains("Floorswitch"))
                    {
                        groundingPositionOk = false;
                    }
                    else if (raycastHits[i].collider.name.Contains("Block") && raycastHits[i].collider.gameObject != gameObject)
                    {
                        groundingPositionOk = false;
                    }
                }
            }

			if (groundingPositionOk)
			{
				// Sound
				if (Party.Instance.IsAllMale())
				{
					SoundManager.PlaySFX("GruntMale", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				}
				else if (Party.Instance.IsAllFemale())
				{
					SoundManager.PlaySFX("GruntFemale", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
				}
				else
				{
					if (Utility.FiftyFifty()) { SoundManager.PlaySFX("GruntMale", false, 0.0f, 1.0f, 1.0f, MyTransform.position); }
					else { SoundManager.PlaySFX("GruntFemale", false, 0.0f, 1.0f, 1.0f, MyTransform.position); }
				}

				// The block is lowered from the carried height of 0.2 to the floor at 0. It then
				// moves back under EnvRoot so it stops following the player, and its rotation is
				// cleared because parenting let it turn with the player.
				MyTransform.position = new Vector3(Player.Instance.MyTransform.position.x, 0.0f, Player.Instance.MyTransform.position.z);
				MyTransform.parent = Location.Instance.EnvRoot;
				MyTransform.eulerAngles = Vector3.zero;
				Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] put down the [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
				Player.Instance.CarriedBlock = null;
			}
			else
			{
				// Drop refused: the block stays carried.
				SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
			}
		}
	}

	/// <summary>
	/// Saves this block.
	/// </summary>
	public void Save()
	{
		if (IsDeactivated)
		{
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":IsDeactivated", IsDeactivated);
		}
		// A carried block is saved at the player's x and z, so Start restores it onto the floor at
		// the player's cell rather than in the air.
		if (Player.Instance.CarriedBlock == this)
		{
			SaveLoad.Instance.SaveFloat(MyRecordable.GlobalId + ":PositionX", Player.Instance.MyTransform.position.x);
			SaveLoad.Instance.SaveFloat(MyRecordable.GlobalId + ":PositionZ", Player.Instance.MyTransform.position.z);
		}
		else
		{
			SaveLoad.Instance.SaveFloat(MyRecordable.GlobalId + ":PositionX", MyTransform.position.x);
			SaveLoad.Instance.SaveFloat(MyRecordable.GlobalId + ":PositionZ", MyTransform.position.z);
		}
	}

	/// <summary>
	/// Caches components. Start reads MyRecordable, so this must run first, which Unity's
	/// Awake-before-Start order gives.
	/// </summary>
	private void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		MyCollider = GetComponent<BoxCollider>();
	}

	/// <summary>
	/// Taps act only when the block is active, the player is standing still, the hit is within
	/// Global.TouchDistance, interaction is enabled, and no UI element other than the root is under
	/// the pointer.
	/// </summary>
	private void OnTap(TapGesture gesture)
	{
		if (!IsDeactivated)
		{
            if (!Player.Instance.IsMoving)
            {
                if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
                {
                    if (Global.Instance.IsInteractionEnabled())
                    {
                        if ((UICamera.hoveredObject == null) || (UICamera.hoveredObject.name == "UI Root"))
                        {
                            Action();
                        }
                    }
                }
            }
		}
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Position is restored only when a saved X exists. Z is read without a check because Save
		// writes both together.
		if (SaveLoad.Instance.KeyExistsFloat(MyRecordable.GlobalId + ":PositionX"))
		{
			float positionX = SaveLoad.Instance.LoadFloat(MyRecordable.GlobalId + ":PositionX");
			float positionZ = SaveLoad.Instance.LoadFloat(MyRecordable.GlobalId + ":PositionZ");
			MyTransform.position = new Vector3(positionX, 0.0f, positionZ);
		}
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":IsDeactivated"))
		{
			IsDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":IsDeactivated");
		}
		else
		{
			IsDeactivated = false;
		}
	}
	#endregion
}
