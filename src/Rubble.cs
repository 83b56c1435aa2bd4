/*
 * Rubble that sits on a floor tile until the party breaks it with a selected pickaxe, which needs
 * a Fighter able to work. A successful tap locks the rubble, awards skill XP, may break the
 * pickaxe, clears the cursor and runs CompleteMining. CompleteMining hides the rubble, shows the
 * dust child and plays the particles. It then either spawns StartingItem nearby or reports that
 * nothing was found. The lock is saved, and on load Start calls SetMined silently, so a cleared
 * pile comes back as dust with no particles or item. SetMined needs the "Env_RubbleDust" child
 * found in Awake and a FloorTile on the parent.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class Rubble : MonoBehaviour
{
	// Declarations
	private bool _isDeactivated;
	private Transform _myDust;
	
	public bool FavourCenter;
	public bool PreservesTool;
	public string StartingItem;
	
	// Accessors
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
	
	//  Methods
	public void Save ()
	{
		if (_isDeactivated)
			SaveLoad.Instance.SaveBool(string.Format("{0}{1}", MyRecordable.GlobalId, ":_isDeactivated"), _isDeactivated, string.Empty);
	}
	
	/// <summary>
	/// The silent flag skips the particle burst when a saved state is restored.
	/// </summary>
	public void SetMined (bool silent)
	{
		if (!silent)
		{
			// Only direct children are visited; each one with a ParticleSystem plays it together
			// with that system's own children.
			foreach (Transform t in MyTransform)
			{
				ParticleSystem p = t.GetComponent<ParticleSystem>();
				
				if (p)
					p.Play(true);
			}
		}

		GetComponent<BoxCollider>().enabled = false;
		GetComponent<Renderer>().enabled = false;
		
		_myDust.GetComponent<Renderer>().enabled = true;
		
		// Clears PreventDrops on the parent tile once the rubble is gone.
		MyTransform.parent.GetComponent<FloorTile>().PreventDrops = false;
	}
	
	//  Messages
	void Awake ()
	{
		MyRecordable = GetComponent(typeof(Recordable)) as Recordable;
		
		MyTransform = transform;
		
		_myDust = MyTransform.Find("Env_RubbleDust");
	}
	
	void CompleteMining ()
	{
		SetMined(false);
		
		if (StartingItem.Length > 0)
			SpawnItem();
		else
			Location.Instance.Feedback.Add(string.Format("Destroying the [{0}]Rubble[-] revealed... nothing.", Global.Instance.ColorSecondary));	
	}
	
	void OnTap (TapGesture gesture)
	{
		if (Player.Instance.IsMoving)
			return;
		
		if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
		{
			if (!Global.Instance.IsInteractionEnabled())
				return;
			
			if (UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root")
				return;
			
			if (!_isDeactivated)
			{
				// An index of -1 means no item is selected.
				if (Player.Instance.ActiveItemIndex == -1)
					Location.Instance.Feedback.Add(string.Format("The [{0}]Rubble[-] could be broken up with the right tool.", Global.Instance.ColorSecondary));
				else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Pickaxe"))
				{
					if (Party.Instance.HasProfession("Fighter"))
					{
						// The tap is refused only when every Fighter is weakened or dead; one able
						// Fighter is enough.
						if (Party.Instance.Characters.Where(x => x.Profession == "Fighter").All(x => x.IsWeakened || x.IsDead))
						{
							SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
							Location.Instance.Feedback.Add(string.Format("All [{0}]Party[-] members capable of that are currently [{1}]Weakened[-] or incapacitated.", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
						}
						else			
						{
							SoundManager.PlaySFX("RubblePick", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
							Party.Instance.AwardXp(Global.XpAward_SkillUse, false, Party.Instance.RandomCharacterOfProfession("Fighter"));
							
							// The lock is set before the break roll and before mining, so a later
							// tap does nothing.
							_isDeactivated = true;
							
							// Example: with a chance of 10, a roll of 7 breaks the pickaxe and a
							// roll of 11 does not, and PreservesTool prevents any break.
							if (Utility.RollD100() <= Global.ConsumableBreakChancePickaxe && !PreservesTool)
							{
								Location.Instance.Feedback.Add(string.Format("The [{0}]Rubble[-] has been cleared, but the [{1}]Pickaxe[-] broke!", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
								SoundManager.PlaySFX("BreakLarge", false, 0.5f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
								
								Party.Instance.DestroyFirstFound("Itm_Pickaxe");
							}
							else
								Location.Instance.Feedback.Add(string.Format("The [{0}]Rubble[-] has been cleared.", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
							
							// Deselects the tool and clears the dragged cursor before the rubble
							// is hidden.
							Player.Instance.ActiveItemIndex = -1;		
							DragCursor.Instance.ClearCursor();
							
							CompleteMining();
						}
					}
					else
					{
						SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
						Location.Instance.Feedback.Add(string.Format("No [{0}]Party[-] members are able to use that tool.", Global.Instance.ColorPrimary));
					}
				}
				else
				{
					SoundManager.PlaySFX("Negative", false, 0, 1.0f, 1.0f, Player.Instance.MyTransform.position);
					Location.Instance.Feedback.Add(string.Format("That's not going to work."));
				}
			}
		}
	}
	
	void SpawnItem ()
	{
		// Loads "Items/" plus StartingItem, then renames the clone to StartingItem so it carries
		// no "(Clone)" suffix.
		Transform prefabItem = Instantiate(Resources.Load(string.Format("{0}{1}", "Items/", StartingItem), typeof(Transform))) as Transform;
	
		prefabItem.name = StartingItem;
		
		float x;
		float z;
		
		// FavourCenter keeps both offsets within 0.1 of the center. Otherwise one axis, chosen at
		// random, is pushed out 0.2 to 0.35 while the other stays within 0.1.
		if (FavourCenter)
		{
			x = Utility.FiftyFifty() ? Random.Range(0, 0.1f) : Random.Range(-0, -0.1f);
			z = Utility.FiftyFifty() ? Random.Range(0, 0.1f) : Random.Range(-0, -0.1f);
		}
		else
		{
			if (Utility.FiftyFifty())
			{
				x = Utility.FiftyFifty() ? Random.Range(0.2f, 0.35f) : Random.Range(-0.2f, -0.35f);
				z = Utility.FiftyFifty() ? Random.Range(0, 0.1f) : Random.Range(-0, -0.1f);
			}
			else
			{
				x = Utility.FiftyFifty() ? Random.Range(0, 0.1f) : Random.Range(-0, -0.1f);
				z = Utility.FiftyFifty() ? Random.Range(0.2f, 0.35f) : Random.Range(-0.2f, -0.35f);
			}
		}
		
		// The height is set to 0 whatever the rubble's height. The item keeps the rubble's X and Z
		// tilt and gets a random heading.
		prefabItem.position = new Vector3(MyTransform.position.x + x, 0.0f, MyTransform.position.z + z);
		prefabItem.eulerAngles = new Vector3(MyTransform.eulerAngles.x, Random.Range(0, 360.0f), MyTransform.eulerAngles.z);
	
		// Arrows and the totem get their own wording; any other item takes its name from the
		// Caption of its Item component.
		if (StartingItem == "Itm_Arrows")
			Location.Instance.Feedback.Add(string.Format("Destroying the [{0}]Rubble[-] revealed [{1}]Arrows[-].", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
		else if (StartingItem == "Itm_Totem")
			Location.Instance.Feedback.Add(string.Format("Destroying the [{0}]Rubble[-] revealed a [{1}]Statue Of Andokost[-]!", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
		else
			Location.Instance.Feedback.Add(string.Format("Destroying the [{0}]Rubble[-] revealed a [{1}]{2}[-].", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary, prefabItem.GetComponent<Item>().Caption));
	}
	
	void Start ()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated"))
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		else
			_isDeactivated = false;
	
		// A cleared pile is restored silently; an intact one keeps its dust hidden until it is
		// mined.
		if (_isDeactivated)
			SetMined(true);
		else
			_myDust.GetComponent<Renderer>().enabled = false;
	}
}
