/*
 * Runs a lootable chest. On start it restores its lock state and a comma-separated item list from
 * SaveLoad, falling back to the inspector values. A tap either tries to pick the lock with a held
 * toolkit, or raises the lid and fills the chest interface grid with one entry per remaining item.
 * TakeItem and TakeAllItems move entries into the party, with gold, totems and arrows becoming
 * counters rather than inventory items, and RemoveFromChest keeps the grid and RemainingItems in
 * step; the chest closes once nothing is left. Lid tweens mark the Recordable busy through iTween
 * callbacks, and Save writes the lock flag and the joined item list under keys prefixed with the
 * Recordable's GlobalId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Recordable supplies the busy flag and the GlobalId behind every save key, and Awake fetches it
/// with GetComponent.
/// </summary>
[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Chest : MonoBehaviour
{
    #region Public

    #region C# API

    /// <summary>
    /// Set true at the end of Open and false at the end of Close; Action opens only while it is
    /// false, so tapping an open chest does not rebuild the grid.
    /// </summary>
    public bool IsOpen { get; set; }
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    #endregion

    #region Unity

    /// <summary>
    /// Sound played by both Open and Close when they are not silent.
    /// </summary>
    public string ChestSoundName;
    /// <summary>
    /// Awake looks this name up with Find under this object, so it must resolve to the lid child or
    /// the .gameObject access on the null result throws.
    /// </summary>
    public string ChestTopName;
    /// <summary>
    /// When true, picking the lock never breaks the toolkit, whatever the roll.
    /// </summary>
    public bool PreservesTool;
    /// <summary>
    /// Comma-separated item names used when no saved list exists, e.g. "Itm_Gold_Small,Itm_Pickaxe"
    /// gives two entries.
    /// </summary>
    public string StartingItems;
    /// <summary>
    /// Seeds _isLocked when no saved lock state exists, and decides whether Save writes the lock
    /// flag at all.
    /// </summary>
    public bool StartsLocked;
    /// <summary>
    /// Live contents; each entry is an item name that doubles as the grid child's name and button
    /// sprite, and Start replaces the list only when the saved or starting string is non-empty.
    /// </summary>
    public List<string> RemainingItems = new List<string>();

    #endregion

    #endregion


    #region Private

    #region C# API

    private void Awake()
    {
        // Cached here so Start, Save and the tween callbacks can use it; Unity runs Awake before
        // Start on the same object, so Start can rely on the GlobalId.
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
        _chestTop = MyTransform.Find(ChestTopName).gameObject;
    }

    /// <summary>
    /// Passed to iTween by name as the oncomplete target, so renaming it stops the busy flag from
    /// clearing.
    /// </summary>
    private void PostAction()
    {
        MyRecordable.IsBusy = false;
    }

    /// <summary>
    /// Passed to iTween by name as the onstart target; keeps the Recordable busy while the lid
    /// moves.
    /// </summary>
    private void PreAction()
    {
        MyRecordable.IsBusy = true;
    }

    #endregion

    #region API Events

    private void OnTap(TapGesture gesture)
    {
        // Taps are ignored while the player moves, beyond touch range, while interaction is
        // blocked, or when the pointer is over a UI element other than the root.
        if (Player.Instance.IsMoving == true)
        {
            return;
        }

        if (gesture.Raycast.Hit3D.distance > Global.TouchDistance)
        {
            return;
        }
        if (Global.Instance.IsInteractionEnabled() == false)
        {
            return;
        }

        if (UICamera.hoveredObject != null && UICamera.hoveredObject.name != "UI Root")  // We're probably over the HUD
        {
            return;
        }

        // If it's locked, prompt the user to use one of the Rogue's Toolkits or it's not going to open
        if (_isLocked == true)
        {
            // An ActiveItemIndex of -1 means no item is held, so a tap on a locked chest only
            // reports the lock.
            if (Player.Instance.ActiveItemIndex == -1)
            {
                SoundManager.PlaySFX("Locked", false, 0, 1, 1, Player.Instance.MyTransform.position);
                Location.Instance.Feedback.Add(string.Format("The [{0}]Chest[-] is locked.", Global.Instance.ColorSecondary));
                return;
            }

            // Any held inventory item whose caption contains "Toolkit" is accepted here.
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Toolkit") == false)
            {
                SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
                Location.Instance.Feedback.Add(string.Format("That's not going to work."));
                return;
            }

            if (Party.Instance.HasProfession("Rogue") == false)
            {
                SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
                Location.Instance.Feedback.Add(string.Format("No [{0}]Party[-] members are able to use that tool.", Global.Instance.ColorPrimary));
                return;
            }

            // The pick fails when every Rogue is blinded or dead.
            if (Party.Instance.Characters.Where(x => x.Profession == "Rogue").All(x => x.IsBlinded || x.IsDead) == true)
            {
                SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
                Location.Instance.Feedback.Add(string.Format("All [{0}]Party[-] members capable of that are currently [{1}]Blinded[-] or incapacitated.", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
                return;
            }

            SoundManager.PlaySFX("Lockpick", false, 0, 1, 1, Player.Instance.MyTransform.position);
            // XP goes to one randomly chosen Rogue, and the lock opens even if the toolkit breaks
            // just after.
            Party.Instance.AwardXp(Global.XpAward_SkillUse, false, Party.Instance.RandomCharacterOfProfession("Rogue"));

            _isLocked = false;

            // The "Rogue's Toolkit" can actually break during use
            if (Utility.RollD100() <= Global.ConsumableBreakChanceLockpick && PreservesTool == false)
            {
                // The break happens when the d100 roll is at or below
                // ConsumableBreakChanceLockpick; DestroyFirstFound then removes the first item
                // found with that name.
                Location.Instance.Feedback.Add(string.Format("The [{0}]Chest[-] lock has been picked, but the [{1}]Rogue's Toolkit[-] broke!", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
                SoundManager.PlaySFX("BreakSmall", false, 0.5f, 1, 1, Player.Instance.MyTransform.position);
                Party.Instance.DestroyFirstFound("Itm_Thieves_Tools");
            }
            else
            {
                Location.Instance.Feedback.Add(string.Format("The [{0}]Chest[-] lock has been picked.", Global.Instance.ColorSecondary));
            }

            // The held item and drag cursor are cleared and the method returns, so opening the
            // chest takes a second tap.
            Player.Instance.ActiveItemIndex = -1;
            DragCursor.Instance.ClearCursor();
            return;
        }

        // There's nothing left to take, so say so
        if (RemainingItems.Count == 0)
        {
            SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("This [{0}]Chest[-] has been emptied.", Global.Instance.ColorSecondary));
            return;
        }

        // Only reached for an unlocked chest that still holds something.
        Action();
    }

    #endregion

    #endregion


    #region Protected



    #endregion


    #region Internal

    #region C# API

    /// <summary>
    /// Opens with sound and the interface only when closed; otherwise the call does nothing.
    /// </summary>
    public void Action()
    {
        if (IsOpen == false)
        {
            Open(false);
        }
    }

    // Removes "child elements" from the parent "panel" so that UIGrid can layout the list
    // If no itemName is specified, then all "children" are removed (for when we click "Take All" we want to empty the chest)
    public void RemoveFromChest(string itemName = "")
    {
        // Looked up by scene name on every call, so an active GridChestContent object must exist,
        // because GameObject.Find does not return inactive objects.
        var panel = GameObject.Find("GridChestContent");

        if (itemName.Length == 0)
        {
            // A copy of the children is walked, because destroying a child shifts the rest.
            foreach (Transform child in panel.transform.Cast<Transform>().ToList())
            {
                InterfaceResponse.Instance.GridChestContent.RemoveChild(child);
                // DestroyImmediate removes the child at once rather than at frame end, so
                // Reposition below lays out only the survivors.
                DestroyImmediate(child.gameObject);
            }
            RemainingItems.Clear();
        }
        else
        {
            // Only the first child with this name is removed, so duplicate entries are taken one
            // at a time; the break also stops the enumeration right after the child is destroyed.
            foreach (Transform child in panel.transform)
            {
                if (child.name == itemName)
                {
                    InterfaceResponse.Instance.GridChestContent.RemoveChild(child);
                    DestroyImmediate(child.gameObject);
                    break;
                }
            }

            // Likewise only the first matching list entry is removed, which keeps the list and
            // grid counts equal.
            for (var i = 0; i < RemainingItems.Count; i++)
            {
                if (RemainingItems[i] == itemName)
                {
                    RemainingItems.RemoveAt(i);
                    break;
                }
            }
        }

        // Reposition the Grid
        InterfaceResponse.Instance.GridChestContent.Reposition();

        // Refresh the ScrollView
        InterfaceResponse.Instance.ScrollViewChestContent.ResetPosition();
    }

    /// <summary>
    /// The lock flag is written only for chests that start locked; the item string is written every
    /// time, as an empty string once the chest is emptied.
    /// </summary>
    public void Save()
    {
        if (StartsLocked == true)
        {
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isLocked", MyRecordable.GlobalId), _isLocked);
        }

        // Joins entries with commas, e.g. ["Itm_Gold_Small", "Itm_Pickaxe"] becomes
        // "Itm_Gold_Small,Itm_Pickaxe", the form Start splits back.
        _remainingItems = string.Empty;
        if (RemainingItems.Count > 0)
        {
            foreach (var itemName in RemainingItems)
            {
                if (_remainingItems.Length == 0)
                {
                    _remainingItems = itemName;
                }
                else
                {
                    _remainingItems = string.Format("{0},{1}", _remainingItems, itemName);
                }
            }
        }
        SaveLoad.Instance.SaveString(string.Format("{0}:_remainingItems", MyRecordable.GlobalId), _remainingItems);
    }

    /// <summary>
    /// Checks capacity for the whole chest first and takes nothing if it would overflow; only then
    /// does it grant every entry, empty the grid and list, and close the chest.
    /// </summary>
    public void TakeAllItems()
    {
        // Make sure Party is not carrying too much
        var countItems = 0;
        // Trace: for Itm_Gold_Small, Itm_Pickaxe and Itm_Sword with a pickaxe already owned, gold
        // adds 0, the pickaxe adds 1 then subtracts 1, and the sword adds 1, so countItems ends at
        // 1.
        foreach (var itemName in RemainingItems)
        {
            // Gold is not an item, so do not count it
            if (itemName.Contains("Gold") == false && itemName.Contains("Arrows") == false && itemName.Contains("Totem") == false)
            {
                countItems++;
            }

            // We always collect Potions, so do not count them if Party already has some
            if (itemName.Contains("Itm_Potion_Empty") == true && Party.Instance.HasItem(itemName) == true)
            {
                countItems--;
            }
            if (itemName.Contains("Itm_Potion_Health") == true && Party.Instance.HasItem(itemName) == true)
            {
                countItems--;
            }
            if (itemName.Contains("Itm_Potion_Mana") == true && Party.Instance.HasItem(itemName) == true)
            {
                countItems--;
            }

            // We always collect Pickaxes, so do not count them if Party already has some
            if (itemName.Contains("Itm_Pickaxe") == true && Party.Instance.HasItem(itemName) == true)
            {
                countItems--;
            }

            // We always collect Thieves Tools, so do not count them if Party already has some
            if (itemName.Contains("Itm_Thieves_Tools") == true && Party.Instance.HasItem(itemName) == true)
            {
                countItems--;
            }
        }

        // Fails only when the current inventory plus the counted items exceeds InventoryLimit;
        // landing exactly on the limit is allowed.
        if (Party.Instance.GetInventoryCount() + countItems > Global.InventoryLimit)
        {
            SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot carry that many items!", Global.Instance.ColorPrimary));
            return;
        }

        // Give each item to the Party
        foreach (var itemName in RemainingItems)
        {
            // Random.Range with ints excludes its upper bound, so small gold gives 5 to 10, medium
            // 11 to 25 and large 26 to 40; any other name containing Gold adds 0.
            if (itemName.Contains("Gold") == true)
            {
                var goldAmount = 0;
                if (itemName == "Itm_Gold_Small")
                {
                    goldAmount = UnityEngine.Random.Range(5, 11);
                }
                else if (itemName == "Itm_Gold_Medium")
                {
                    goldAmount = UnityEngine.Random.Range(11, 26);
                }
                else if (itemName == "Itm_Gold_Large")
                {
                    goldAmount = UnityEngine.Random.Range(26, 41);
                }

                // Add Gold to Party
                Party.Instance.GoldCount += goldAmount;

                // Add Gold to Feedback Log
                Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] took [{1}]{2}[-] [{3}]Gold[-] from the [{4}]Chest[-]. Now carrying [{5}]{6}[-].",
                                                             Global.Instance.ColorPrimary, Global.Instance.ColorPositive, goldAmount, Global.Instance.ColorSecondary,
                                                             Global.Instance.ColorSecondary, Global.Instance.ColorPositive, Party.Instance.GoldCount));
            }
            else if (itemName.Contains("Totem") == true)
            {
                SoundManager.PlaySFX("Secret", false, 0, 1, 1, Player.Instance.MyTransform.position);
                // Totems only raise TotemCount, which the message shows as the XP bonus
                // percentage, so one totem reads 1%.
                Party.Instance.TotemCount++;
                Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] found a [{1}]Statue Of Andokost[-]! Total [{2}]XP[-] bonus is now [{3}]{4}[-]%.",
                                                             Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary, Global.Instance.ColorPositive,
                                                             Party.Instance.TotemCount));
            }
            else if (itemName.Contains("Arrows") == true) // It's dumb to have this as an actual item because it's hard to keep track of for the player, so just add "arrows" to the global arrow count
            {
                SoundManager.PlaySFX("Arrows", false, 0, 1, 1, Player.Instance.MyTransform.position);
                Party.Instance.ArrowCount += Global.ArrowsPerQuiver; // A "quiver of arrows" represents "6 arrows"
                InterfaceResponse.Instance.UpdateCharacterBlockArrowCounts();

                Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] added [{1}]{2}[-] [{3}]Arrows[-] to their supply. Now carrying [{4}]{5}[-].",
                                                             Global.Instance.ColorPrimary, Global.Instance.ColorPositive, Global.ArrowsPerQuiver, Global.Instance.ColorSecondary, Global.Instance.ColorPositive,
                                                             Party.Instance.ArrowCount));
            }
            else
            {
                // Other names are built into item data from their prefab and appended without a
                // further capacity check, since the total was checked above.
                var item = Global.Instance.CreateItemDataFromPrefab(itemName);

                Party.Instance.Inventory.Add(item);
                Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] took a [{1}]{2}[-] from the [{3}]Chest[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, item.Caption, Global.Instance.ColorSecondary));

                if (item.Caption.Contains("Potion") == true)
                {
                    // Shortcut counts are refreshed only when their labels already show text.
                    if (InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text.Length > 0)
                    {
                        InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Health"));
                    }
                    if (InterfaceResponse.Instance.LabelManaPotionShortcutCount.text.Length > 0)
                    {
                        InterfaceResponse.Instance.LabelManaPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Mana"));
                    }
                }
            }
        }

        // Remove all item entries
        RemoveFromChest();

        // Close interface
        InterfaceResponse.Instance.ChestContentHide();
        // RemoveFromChest has already emptied RemainingItems, so a later tap reports the chest as
        // emptied instead of opening it.
        Close(false);
    }

    /// <summary>
    /// Grants one entry. Gold, totems and arrows are granted even with a full inventory, while
    /// other items are refused when IsInventoryFull is true and stay in the chest.
    /// </summary>
    public void TakeItem(string itemName)
    {
        var itemTaken = false;

        if (itemName.Contains("Gold") == true)
        {
            var goldAmount = 0;
            if (itemName == "Itm_Gold_Small")
            {
                // Same ranges as in TakeAllItems: 5 to 10, 11 to 25 and 26 to 40.
                goldAmount = UnityEngine.Random.Range(5, 11);
            }
            else if (itemName == "Itm_Gold_Medium")
            {
                goldAmount = UnityEngine.Random.Range(11, 26);
            }
            else if (itemName == "Itm_Gold_Large")
            {
                goldAmount = UnityEngine.Random.Range(26, 41);
            }

            // Add Gold to Party
            Party.Instance.GoldCount += goldAmount;

            // Add Gold to Feedback Log
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] took [{1}]{2}[-] [{3}]Gold[-] from the [{4}]Chest[-]. Now carrying [{5}]{6}[-].",
                                                         Global.Instance.ColorPrimary, Global.Instance.ColorPositive, goldAmount, Global.Instance.ColorSecondary,
                                                         Global.Instance.ColorSecondary, Global.Instance.ColorPositive, Party.Instance.GoldCount));

            itemTaken = true;
        }
        else if (itemName.Contains("Totem") == true)
        {
            SoundManager.PlaySFX("Secret", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Party.Instance.TotemCount++;
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] found a [{1}]Statue Of Andokost[-]! Total [{2}]XP[-] bonus is now [{3}]{4}[-]%.", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary, Global.Instance.ColorPositive, Party.Instance.TotemCount));

            itemTaken = true;
        }
        else if (itemName.Contains("Arrows") == true) // It's dumb to have this as an actual item because it's hard to keep track of for the player, so just add "arrows" to the global arrow count
        {
            SoundManager.PlaySFX("Arrows", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Party.Instance.ArrowCount += Global.ArrowsPerQuiver; // A "quiver of arrows" represents "6 arrows"
            InterfaceResponse.Instance.UpdateCharacterBlockArrowCounts();

            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] added [{1}]{2}[-] [{3}]Arrows[-] to their supply. Now carrying [{4}]{5}[-].",
                                                         Global.Instance.ColorPrimary, Global.Instance.ColorPositive, Global.ArrowsPerQuiver, Global.Instance.ColorSecondary, Global.Instance.ColorPositive,
                                                         Party.Instance.ArrowCount));

            itemTaken = true;
        }
        else if (Party.Instance.IsInventoryFull() == true)
        {
            // itemTaken stays false here, so the entry is removed from neither the grid nor
            // RemainingItems.
            SoundManager.PlaySFX("Negative", false, 0, 1, 1, Player.Instance.MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot carry any more items!", Global.Instance.ColorPrimary));
        }
        else
        {
            var item = Global.Instance.CreateItemDataFromPrefab(itemName);

            Party.Instance.Inventory.Add(item);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] took a [{1}]{2}[-] from the [{3}]Chest[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary, item.Caption, Global.Instance.ColorSecondary));

            if (item.Caption.Contains("Potion") == true)
            {
                if (InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text.Length > 0)
                {
                    InterfaceResponse.Instance.LabelHealthPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Health"));
                }
                if (InterfaceResponse.Instance.LabelManaPotionShortcutCount.text.Length > 0)
                {
                    InterfaceResponse.Instance.LabelManaPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Mana"));
                }
            }

            itemTaken = true;
        }

        if (itemTaken == true)
        {
            // Removes the first grid child and the first list entry with this name.
            RemoveFromChest(itemName);

            // Once all items have been taken, close the chest and hide the interface
            if (RemainingItems.Count == 0)
            {
                InterfaceResponse.Instance.ChestContentHide();
                Close(false);
            }
        }
    }

    #endregion


    #region Events



    #endregion

    #endregion


    #region Event Handlers



    #endregion


    #region Types

    #endregion


    #region Data



    #endregion


    #region Fields



    #endregion


    #region Properties



    #endregion

    /// <summary>
    /// The lid object, rotated on x to -45 degrees when open and 0 when closed.
    /// </summary>
    private GameObject _chestTop;
    /// <summary>
    /// Loaded in Start from the save or from StartsLocked; set false only by a successful lock
    /// pick.
    /// </summary>
    private bool _isLocked;
    /// <summary>
    /// Scratch copy of the item list in its comma-joined saved form.
    /// </summary>
    private string _remainingItems;

    /// <summary>
    /// Silent mode snaps the lid shut in zero time with no sound, feedback or busy marking.
    /// Otherwise a one-second eased tween runs with PreAction and PostAction as callbacks. IsOpen
    /// becomes false at once, before the tween ends.
    /// </summary>
    public void Close(bool silent)
    {
        if (silent == true)
        {
            iTween.RotateTo(_chestTop, iTween.Hash("x", 0f, "time", 0f));
        }
        else
        {
            SoundManager.PlaySFX(ChestSoundName, false, 0, 1, 1, MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Chest[-] closed.", Global.Instance.ColorSecondary));
            iTween.RotateTo(_chestTop, iTween.Hash("x", 0f, "time", 1f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInOutQuad));
        }

        IsOpen = false;
    }

    // This is called when the user clicks the action prompt on the Chest
    private void Open(bool silent)
    {
        // Silent mode only snaps the lid to -45 degrees and skips the interface, so the grid is
        // not filled.
        if (silent == true)
        {
            iTween.RotateTo(_chestTop, iTween.Hash("x", -45f, "time", 0f));
        }
        else
        {
            SoundManager.PlaySFX(ChestSoundName, false, 0, 1, 1, MyTransform.position);
            Location.Instance.Feedback.Add(string.Format("The [{0}]Chest[-] opened.", Global.Instance.ColorSecondary));
            iTween.RotateTo(_chestTop, iTween.Hash("x", -45f, "time", 1f, "onstart", "PreAction", "onstarttarget", gameObject, "oncomplete", "PostAction", "oncompletetarget", gameObject, "easetype", iTween.EaseType.easeInOutQuad));

            // Pull up the Chest Interface and populate it
            InterfaceResponse.Instance.ChestContentShow();

            var panel = GameObject.Find("GridChestContent");
            var grid = panel.GetComponent<UIGrid>();
            // An existing scene object used as the template that NGUITools.AddChild clones for
            // each entry.
            var chestEntry = GameObject.Find("ChestEntry");

            foreach (var itemName in RemainingItems)
            {
                // Each entry's name and normal sprite are the raw item name, which RemoveFromChest
                // matches on; gold, totem and arrow entries get fixed captions instead of prefab
                // data.
                if (itemName.Contains("Gold") == true)
                {
                    // Add "Gold" but disable dragging of Gold into inventory
                    var entryObject = NGUITools.AddChild(panel, chestEntry);
                    entryObject.GetComponent<UIButton>().normalSprite = itemName;
                    entryObject.name = itemName;
                    var script = entryObject.GetComponent<ChestEntry>();
                    script.Caption = "Gold";
                    script.Description = string.Format("A pile of glimmering [{0}]Gold Coins[-].", Global.Instance.ColorSecondary);
                }
                else if (itemName.Contains("Totem") == true)
                {
                    // Add as a special option (not an item for the inventory)
                    var entryObject = NGUITools.AddChild(panel, chestEntry);
                    entryObject.GetComponent<UIButton>().normalSprite = itemName;
                    entryObject.name = itemName;
                    var script = entryObject.GetComponent<ChestEntry>();
                    script.Caption = "Totem";
                    script.Description = string.Format("It's a [{0}]Statue of Andokost[-]!", Global.Instance.ColorSecondary);
                }
                else if (itemName.Contains("Arrows") == true) // It's dumb to have this as an actual item because it's hard to keep track of for the player, so just add "arrows" to the global arrow count
                {
                    var entryObject = NGUITools.AddChild(panel, chestEntry);
                    entryObject.GetComponent<UIButton>().normalSprite = itemName;
                    entryObject.name = itemName;
                    var script = entryObject.GetComponent<ChestEntry>();
                    script.Caption = "Arrows";
                    script.Description = string.Format("A quiver containing some [{0}]Arrows[-].", Global.Instance.ColorSecondary);
                }
                else
                {
                    var item = Global.Instance.CreateItemDataFromPrefab(itemName);

                    var entryObject = NGUITools.AddChild(panel, chestEntry);
                    entryObject.GetComponent<UIButton>().normalSprite = itemName;
                    entryObject.name = itemName;

                    var script = entryObject.GetComponent<ChestEntry>();
                    script.Caption = item.Caption;
                    script.Description = item.Description;
                }
            }

            // Lays out the new children once all have been added.
            grid.Reposition();
        }

        IsOpen = true;
    }

    /// <summary>
    /// Runs after Awake, so MyRecordable.GlobalId is available for the save keys.
    /// </summary>
    private void Start()
    {
        // Check for any persisted data from previous visits
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isLocked", MyRecordable.GlobalId)) == true)
        {
            _isLocked = SaveLoad.Instance.LoadBool(string.Format("{0}:_isLocked", MyRecordable.GlobalId));
        }
        else
        {
            _isLocked = StartsLocked;
        }

        if (SaveLoad.Instance.KeyExistsString(string.Format("{0}:_remainingItems", MyRecordable.GlobalId)) == true)
        {
            _remainingItems = SaveLoad.Instance.LoadString(string.Format("{0}:_remainingItems", MyRecordable.GlobalId));
        }
        else
        {
            _remainingItems = StartingItems;
        }

        // An empty string leaves RemainingItems as set in the inspector.
        if (_remainingItems.Length > 0)
        {
            // Split gives one entry per comma-separated name, e.g. "A,B" gives two.
            RemainingItems = _remainingItems.Split(',').ToList();
        }
    }
}
