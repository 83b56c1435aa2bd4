using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Wall niche that holds a starting loot item or one the party puts down, and can fire targets when
/// a matching item is placed or the item is taken.
/// </summary>
[RequireComponent (typeof (Recordable), typeof (BoxCollider))]
public class Niche : MonoBehaviour
{
  #region Public Variables

  public List<string> DeactivationTargets = new List<string>();
  public bool IsArrows = false;
  public bool IsGold = false;
  public bool IsLetter = false;
  public bool IsSecret = false;
  public bool IsTotem = false;
  [Multiline]
  public string LetterContent;
  public string LetterTarget;
  public bool MaxGold = false;
  public string StartingItem;
  public List<string> Targets = new List<string>();
  public string TriggerCategory;
  public string TriggerItem;
  public bool TriggerOnTake = false;

  #endregion
  #region Private Variables

  private bool _isDeactivated = false;
  private Transform _nicheSpawnPoint;

  #endregion
  #region Properties

  /// <summary>
  /// True once the original contents are gone or replaced; after that only PlacedItem is restored
  /// on load.
  /// </summary>
  public bool IsTaken { get; set; }

  // Cached MonoBehaviours
  public Collider MyCollider { get; set; }
  public Recordable MyRecordable { get; set; }
  public Transform MyTransform { get; set; }

  public string PlacedItem { get; set; }
  public int Quantity { get; set; }

  #endregion

  #region Public Functions

  /// <summary>
  /// IsTaken, PlacedItem and Quantity are always written, so a reload never rerolls the loot.
  /// </summary>
  public void Save()
  {
    SaveLoad.Instance.SaveBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId), IsTaken);
    SaveLoad.Instance.SaveString(string.Format("{0}:PlacedItem", MyRecordable.GlobalId), PlacedItem);
    SaveLoad.Instance.SaveInt(string.Format("{0}:Quantity", MyRecordable.GlobalId), Quantity);
    if (_isDeactivated)
    {
      SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
    }
  }

  /// <summary>
  /// Called when the niche's item is removed; the collider is re-enabled so an item can be put
  /// back.
  /// </summary>
  public void SpawnTaken(string spawnType)
  {
    switch (spawnType)
    {
      case "Item":
      MyCollider.enabled = true;
      PlacedItem = string.Empty;
      // Targets fire on taking only the first time; later takes of a placed item set nothing off.
      if (TriggerOnTake && !IsTaken)
      {
        if (IsSecret)
        {
          Party.Instance.AwardXp(Global.XpAward_Secret, true);
        }
        if (Targets.Count > 0)
        {
          StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
        }
        if (DeactivationTargets.Count > 0)
        {
          StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
        }
      }
      IsTaken = true;
      break;
      
      default:
      IsTaken = true;
      MyCollider.enabled = true;
      break;
    }
  }
  
  #endregion

  #region Event Functions

  void Awake()
  {
    // Cache objects.
    MyRecordable = GetComponent<Recordable>();
    MyTransform = transform;
    _nicheSpawnPoint = MyTransform.Find("NicheSpawnPoint");
    MyCollider = GetComponent<Collider>();
  }

  // When you tap this object's collider.
  void OnTap(TapGesture gesture)
  {
    if (!Player.Instance.IsMoving)
    {
      // This will ensure we tapped closely to this collider, rather than through it or somewhere near it
      // Hits farther than 1 unit away are ignored, so taps through or near the niche do nothing.
      if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
      {
        // Ignores taps that land on NGUI widgets other than the root.
        if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
        {
          if (Player.Instance.ActiveItemIndex != -1)
          {
            // Method for determining if this item is the one that turns off this niche's targets, if any
            bool isTriggerMatch = false;

            if (TriggerItem.Length > 0 || TriggerCategory.Length > 0)
            {
              // If this is the first time we interacted with a secret, trigger the XP gain
              if (!_isDeactivated)
              {
                if (TriggerItem.Length > 0)
                {
                  // Substring match: any item whose PrefabName appears inside TriggerItem counts.
                  if (TriggerItem.Contains(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName))
                  {
                    _isDeactivated = true;
                    if (IsSecret)
                    {
                      Party.Instance.AwardXp(Global.XpAward_Secret, true);
                    }
                    // Only Targets run here; DeactivationTargets fire only on taking.
                    StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
                    isTriggerMatch = true;
                  }
                }
                else if (TriggerCategory.Length > 0)
                {
                  // Has to be matched with comma
                  if (TriggerCategory.Contains(","))
                  {
                    if (Utility.CommaDelimitedStringContains(TriggerCategory, Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category))
                    {
                      _isDeactivated = true;
                      if (IsSecret)
                      {
                        Party.Instance.AwardXp(Global.XpAward_Secret, true);
                      }
                      StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
                      isTriggerMatch = true;
                    }
                  }
                  // Has to match one category
                  else
                  {
                    if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == TriggerCategory)
                    {
                      _isDeactivated = true;
                      if (IsSecret)
                      {
                        Party.Instance.AwardXp(Global.XpAward_Secret, true);
                      }
                      StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
                      isTriggerMatch = true;
                    }
                  }
                }
              }
            }
            
            // Put the item in the secret
            Transform lootItem = Instantiate(Resources.Load(string.Format("Items/{0}", Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName), typeof(Transform))) as Transform;
            lootItem.name = Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName;
            lootItem.position = _nicheSpawnPoint.position;
            lootItem.eulerAngles = MyTransform.eulerAngles;
            lootItem.parent = MyTransform;
            // Kept so Start rebuilds this item after a reload instead of the original loot.
            PlacedItem = Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName;
            IsTaken = true;
            MyCollider.enabled = false;
            
            SoundManager.PlaySFX("PutDown", false, 0f, 1f, 1f, MyTransform.position);
            
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] put down a [{1}]{2}[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption));
            
            // Remove the item from the player's list
            Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);

            // If this was a keyhole viewer, we activate the target automatically
            if (isTriggerMatch)
            {
              lootItem.GetComponent<Item>().IsDeactivated = true;
            }
            
            // Clear the drag cursor
            DragCursor.Instance.ClearCursor();
          }
        }
      }
    }
  }

  // Start this instance when all other objects are in a known good state.
  void Start()
  {
    // Determine if this should spawn and with which loot
    int lootIndex = MaxGold ? 3 : Random.Range(1, 4);
    
    // Record has been taken previously, so stop all further actions
    if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId)))
    {
      // IsTaken stays false when no key exists, meaning the original contents are still there.
      IsTaken = SaveLoad.Instance.LoadBool(string.Format("{0}:IsTaken", MyRecordable.GlobalId));
    }

    // Collect the last placed item, if any
    if (SaveLoad.Instance.KeyExistsString(string.Format("{0}:PlacedItem", MyRecordable.GlobalId)))
    {
      PlacedItem = SaveLoad.Instance.LoadString(string.Format("{0}:PlacedItem", MyRecordable.GlobalId));
    }
    else
    {
      PlacedItem = string.Empty;
    }
    
    // Collect the quantity of this niche
    if (SaveLoad.Instance.KeyExistsInt(string.Format("{0}:Quantity", MyRecordable.GlobalId)))
    {
      Quantity = SaveLoad.Instance.LoadInt(string.Format("{0}:Quantity", MyRecordable.GlobalId));
    }
    else
    {
      // Quantity bands: 1 gives 8-12, 2 gives 18-22, 3 gives 28-32.
      switch (lootIndex)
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
    
    // Check if the niche has been opened but also the secret bonus initially triggered (if any) with the xp award
    if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
    {
      _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
    }
    else
    {
      _isDeactivated = false;
    }
    
    // We load a meshed item in the alcove's nicheSpawnPoint
    Transform startingItem = null;

    // Since an item was placed, we load that first and foremost
    if (IsTaken)
    {
      // A taken niche with no placed item stays empty.
      if (PlacedItem.Length > 0)
      {
        startingItem = Instantiate(Resources.Load(string.Format("Items/{0}", PlacedItem), typeof(Transform))) as Transform;
        startingItem.name = PlacedItem;
      }
    }
    // Otherwise, we put what we find in the starting item's variable
    else if (IsGold)
    {
      switch (lootIndex)
      {
        case 1:
        startingItem = Instantiate(Resources.Load("Items/Itm_Gold_Small", typeof(Transform))) as Transform;
        break;

        case 2:
        startingItem = Instantiate(Resources.Load("Items/Itm_Gold_Medium", typeof(Transform))) as Transform;
        break;

        case 3:
        startingItem = Instantiate(Resources.Load("Items/Itm_Gold_Large", typeof(Transform))) as Transform;
        break;
      }
      // The saved quantity is applied even though the mesh size is rerolled each load.
      startingItem.GetComponent<Gold>().Quantity = Quantity;
    }
    else if (IsTotem)
    {
      startingItem = Instantiate(Resources.Load("Items/Itm_Totem", typeof(Transform))) as Transform;
      startingItem.name = "Itm_Totem";
    }
    else if (IsArrows)
    {
      startingItem = Instantiate(Resources.Load("Items/Itm_Arrows", typeof(Transform))) as Transform;
      startingItem.name = "Itm_Arrows";
    }
    else if (IsLetter)
    {
      startingItem = Instantiate(Resources.Load("Items/Itm_Letter", typeof(Transform))) as Transform;
      startingItem.name = "Itm_Letter";
      startingItem.GetComponent<Letter>().Content = LetterContent;
      startingItem.GetComponent<Letter>().Target = LetterTarget;
    }
    else if (StartingItem.Length > 0)
    {
      startingItem = Instantiate(Resources.Load(string.Format("Items/{0}", StartingItem), typeof(Transform))) as Transform;
      startingItem.name = StartingItem;
    }

    if (startingItem != null)
    {
      startingItem.position = _nicheSpawnPoint.position;
      startingItem.eulerAngles = MyTransform.eulerAngles;
      startingItem.parent = MyTransform;
      // Keeps a placed trigger item from firing again after reload.
      if (_isDeactivated)
      {
        startingItem.GetComponent<Item>().IsDeactivated = true;
      }
      // The collider stays off while an item sits in the niche, so taps go to the item.
      MyCollider.enabled = false;
    }
  }
  
  #endregion
}
