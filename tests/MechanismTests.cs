using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The mechanisms of a location, which fire each other through their targets: doors, levers,
/// push buttons, chains, floor switches, keyholes, chests and niches; and that their state
/// survives a save and a load. Levels Mech_Levers, Mech_Buttons, Mech_Floor and Mech_Items: the
/// party arrives at (0, 0.5, 0) facing N, which is -z, and what it taps is on the walls of that
/// cell; the doors the mechanisms work stand in a row out of the way.
/// </summary>
public class MechanismTests : GameTest
{
    private static bool IsOpen(string door) => GameObject.Find(door).GetComponent<Door>().IsOpen;

    private static int[] Xp => Party.Instance.Characters.Select(c => c.Xp).ToArray();

    /// <summary>A key or on-screen button held long enough for one step.</summary>
    private static string[] Step(string button) => new[] { "hold " + button, "wait 0.2", "release " + button, "wait 0.5" };

    /// <summary>Takes the item in an inventory slot on the cursor (a double click in the character sheet).</summary>
    private static string[] Hold(int slot) => new[]
    {
        "click ButtonCharacter0Portrait", "wait 0.5", "click ButtonInventoryItem_" + slot, "click ButtonInventoryItem_" + slot,
        "click ButtonCharacterSheetClose", "wait 0.5"
    };

    private int Count(string line) => Printed.Count(printed => printed == line);

    private static void Give(string prefab) => Party.Instance.Inventory.Add(Global.Instance.CreateItemDataFromPrefab(prefab));

    private void SaveAndLoad(string caption = "Mech")
    {
        SaveLoad.Instance.ExecuteSaveGame(caption);
        SaveLoad.Instance.ExecuteLoadGame(SaveLoad.Instance.SaveGames.Single(s => s.Caption == caption).Id);
        Printed.Clear();
        Play("wait 7");
        Assert.True(Saw("Scene loaded: Loader"));
    }

    [Fact]
    public void DoorsOpenAndCloseWhenTargetedASetPaysOnceAndNoneClosesOntoTheParty()
    {
        Arrive("Mech_Levers");
        Play("tap Lever_Doors", "wait 4");
        Assert.True(IsOpen("Door_1") && IsOpen("Door_2"));
        // The set's last door to open fires the set's targets and pays 50 XP.
        Assert.True(IsOpen("Door_3"));
        Assert.Equal(3, Count("A Door opened."));
        Assert.Equal(new[] { 50, 50, 50, 50 }, Xp);

        Play("tap Lever_Doors", "wait 4");
        Assert.Equal(2, Count("A Door closed."));
        Assert.False(IsOpen("Door_1") || IsOpen("Door_2"));
        Play("tap Lever_Doors", "wait 4");
        Assert.Equal(5, Count("A Door opened."));
        Assert.Equal(new[] { 50, 50, 50, 50 }, Xp);

        // Door_Over is open above the party: its lever refuses to close it.
        Play("tap Lever_Over", "wait 1");
        Assert.True(Saw("Sound: Negative"));
        Assert.True(IsOpen("Door_Over"));

        SaveAndLoad();
        Assert.True(IsOpen("Door_1") && IsOpen("Door_3"));
        Play("tap Lever_Doors", "wait 4", "tap Lever_Doors", "wait 4");
        Assert.Equal(2, Count("A Door opened."));
        Assert.Equal(new[] { 50, 50, 50, 50 }, Xp);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LeversFireTheirTargetsLockWhenOneShotAndASolvedGroupPaysAndLocks()
    {
        Arrive("Mech_Levers");
        // The one-shot lever's deactivation target is Lever_Doors.
        Play("tap Lever_OneShot", "wait 2", "tap Lever_OneShot", "tap Lever_Doors");
        Assert.True(Saw("Sound: Lever"));
        Assert.True(Saw("The Lever won't budge! It is rusted."));
        Assert.True(Saw("The Lever won't budge!"));
        Assert.False(IsOpen("Door_1"));

        Play("tap Lever_G1", "wait 1.5");
        Assert.Equal(new[] { 0, 0, 0, 0 }, Xp);
        Play("tap Lever_G2", "wait 4");
        Assert.Equal(new[] { 75, 75, 75, 75 }, Xp);
        Assert.True(IsOpen("Door_4"));

        SaveAndLoad();
        Play("tap Lever_G1", "wait 0.1", "tap Lever_OneShot");
        Assert.Equal(2, Count("The Lever won't budge!") + Count("The Lever won't budge! It is rusted."));
        Assert.Equal(25f, GameObject.Find("Lever_G1/Prop_Lever_Actual").transform.eulerAngles.x);
        Assert.True(IsOpen("Door_4"));

        // A second deactivation frees Lever_Doors, and the next save keeps it free.
        GameObject.Find("Lever_Doors").GetComponent<Recordable>().CallDeactivation();
        SaveAndLoad("Mech 2");
        Play("tap Lever_Doors", "wait 4");
        Assert.True(IsOpen("Door_1"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ButtonsFireTheirTargetsATimedOneFiresAgainAndTheRightSequencePays()
    {
        Arrive("Mech_Buttons");
        Play("tap Button_Timed", "wait 1.1");
        Assert.True(IsOpen("Door_B"));
        Play("tap Button_Timed", "wait 4");
        Assert.True(Saw("The Button won't budge!"));
        Assert.True(Count("Sound: Tick") >= 3);
        Assert.True(Saw("A Door closed."));
        Assert.False(IsOpen("Door_B"));

        // The one-push button opens Door_A and locks the timed one.
        Play("tap Button", "wait 1.6", "tap Button", "tap Button_Timed");
        Assert.True(IsOpen("Door_A"));
        Assert.Equal(3, Count("The Button won't budge!"));

        // Presses add up: "A", "B" is not "BA" yet, one more "A" is.
        Play("tap Button_A", "wait 1.6", "tap Button_B", "wait 1.6");
        Assert.Equal(new[] { 0, 0, 0, 0 }, Xp);
        Play("tap Button_A", "wait 2");
        Assert.Equal(new[] { 75, 75, 75, 75 }, Xp);
        Assert.True(IsOpen("Door_C"));

        SaveAndLoad();
        Play("tap Button", "tap Button_Timed", "tap Button_B");
        Assert.Equal(3, Count("The Button won't budge!"));
        Assert.True(IsOpen("Door_A") && IsOpen("Door_C"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChainsFireTheirTargetsAndATimedChainFiresAgain()
    {
        Arrive("Mech_Buttons");
        Play("tap Chain", "wait 2.1", "tap Chain");
        Assert.True(Saw("Sound: Chain"));
        Assert.True(Saw("The Chain won't budge!"));
        Assert.True(IsOpen("Door_D"));

        Play("tap Chain_Timed", "wait 1.5", "tap Chain_Timed");
        Assert.True(IsOpen("Door_E"));
        Assert.Equal(2, Count("The Chain won't budge!"));
        Play("wait 4");
        Assert.True(Count("Sound: Tick") >= 3);
        Assert.False(IsOpen("Door_E"));

        SaveAndLoad();
        Play("tap Chain");
        Assert.True(Saw("The Chain won't budge!"));
        Assert.True(IsOpen("Door_D"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FloorSwitchesFireOnAndOffAndABlockHoldsAGroupSwitchDown()
    {
        Arrive("Mech_Floor");
        // The toggle switch behind the party works Door_T when stepped on and again when left.
        Play(Step("TDP Move Backward"));
        Play("wait 3");
        Assert.True(IsOpen("Door_T"));
        Play(Step("TDP Move Forward"));
        Play("wait 3");
        Assert.True(Saw("Sound: Floorswitch_Up"));
        Assert.False(IsOpen("Door_T"));

        // The block carried onto the first group switch is put down there and keeps it down.
        Play("tap Prop_Block");
        Play(Step("TDP Strafe Right"));
        Assert.True(Saw("The Party put down the Block."));
        Assert.Equal(new[] { 0, 0, 0, 0 }, Xp);
        Play(Step("TDP Strafe Right"));
        Assert.Equal(new[] { 75, 75, 75, 75 }, Xp);
        Play(Step("TDP Strafe Left"));
        Play(Step("TDP Strafe Left"));
        Play("wait 3");
        Assert.True(IsOpen("Door_G"));

        SaveAndLoad();
        Assert.True(GameObject.Find("Switch_G1").transform.position.y < 0f);
        Assert.True(GameObject.Find("Switch_G2").transform.position.y < 0f);
        Assert.Equal(new Vector3(-1f, 0f, 0f), GameObject.Find("Prop_Block").transform.position);
        Assert.True(IsOpen("Door_G"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AKeyholeTakesOnlyItsKeyAndUsesItUp()
    {
        Arrive("Mech_Items");
        Play("tap Keyhole");
        Assert.True(Saw("The Keyhole is locked."));
        Give("Itm_Mech_Key_Bronze");
        Play(Hold(0));
        Play("tap Keyhole");
        Assert.True(Saw("That Key doesn't fit the Keyhole."));

        Give("Itm_Mech_Key_Iron");
        Play(Hold(1));
        Play("tap Keyhole", "wait 4");
        Assert.True(Saw("The Party unlocked the Keyhole."));
        Assert.Equal(new[] { "Itm_Mech_Key_Bronze" }, Party.Instance.Inventory.Select(i => i.PrefabName));
        Assert.True(IsOpen("Door_K"));

        SaveAndLoad();
        Play("tap Keyhole");
        Assert.True(Saw("The Keyhole is unlocked."));
        Assert.True(IsOpen("Door_K"));

        // A linked deactivation relocks it, and the next save keeps it locked.
        GameObject.Find("Keyhole").GetComponent<Recordable>().CallDeactivation();
        SaveAndLoad("Mech 2");
        Play("tap Keyhole");
        Assert.True(Saw("The Keyhole is locked."));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChestsShowTheirLootGiveItToThePartyAndOpenToARogueWithTools()
    {
        Arrive("Mech_Items");
        Play("tap Chest_Locked");
        Assert.True(Saw("The Chest is locked."));
        Give("Itm_Thieves_Tools");
        Play(Hold(0));
        Play("tap Chest_Locked", "wait 1.5");
        Assert.True(Saw("The Chest lock has been picked"));
        Assert.Equal(new[] { 0, 0, 15, 0 }, Xp);

        Play("tap Chest", "wait 1.2", "show", "hover Itm_Totem", "hover");
        Assert.True(Saw("The Chest opened."));
        // Leaving an entry hides its tooltip rather than showing it again.
        Assert.Equal(1, Count("Tooltip: Totem"));
        Assert.All(new[] { "Itm_Gold_Small", "Itm_Arrows", "Itm_Totem", "Itm_Potion_Health" },
            item => Assert.True(Saw("GridChestContent/" + item + ": enabled, sprite " + item)));
        Play("click Itm_Gold_Small", "wait 0.3", "click ButtonChestContentTake", "wait 0.3");
        Assert.True(Party.Instance.GoldCount >= 5);

        // A full inventory refuses an item, and Take All, but not gold, arrows or statues.
        while (Party.Instance.Inventory.Count < Global.InventoryLimit) Give("Itm_Mech_Gem");
        Play("click Itm_Potion_Health", "wait 0.3", "click ButtonChestContentTake", "wait 0.3", "click ButtonChestContentTakeAll", "wait 0.3");
        Assert.True(Saw("The Party cannot carry any more items!"));
        Assert.True(Saw("The Party cannot carry that many items!"));
        Party.Instance.Inventory.RemoveAll(i => i.PrefabName == "Itm_Mech_Gem");
        // Of two like items, taking one leaves the other's row.
        Play("click Itm_Potion_Health", "wait 0.3", "click ButtonChestContentTake", "wait 0.3");
        Assert.NotNull(GameObject.Find("GridChestContent/Itm_Potion_Health"));
        Play("click ButtonChestContentTakeAll", "wait 1.5");
        Assert.Equal(2, Party.Instance.Inventory.Count(i => i.PrefabName == "Itm_Potion_Health"));
        Assert.Equal(6, Party.Instance.ArrowCount);
        Assert.Equal(1, Party.Instance.TotemCount);
        Assert.True(Saw("The Chest closed."));
        Play("tap Chest");
        Assert.True(Saw("This Chest has been emptied."));

        SaveAndLoad();
        Play("tap Chest", "wait 0.5", "tap Chest_Locked", "wait 1.2", "show");
        Assert.True(Saw("This Chest has been emptied."));
        Assert.True(Saw("GridChestContent/Itm_Mech_Key_Iron"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void NichesGiveUpTheirItemTakeTheTriggerItemAndFireTheirTargets()
    {
        Arrive("Mech_Items");
        // Taking the starting item fires its niche's targets.
        Play("drag Itm_Mech_Gem", "drop ButtonCharacter0Portrait", "wait 4");
        Assert.Equal(new[] { "Itm_Mech_Gem" }, Party.Instance.Inventory.Select(i => i.PrefabName));
        Assert.True(IsOpen("Door_T"));

        // Put in the secret niche, the gem is its trigger item: 50 XP and its targets.
        Play(Hold(0));
        Play("tap Niche_Secret", "wait 4");
        Assert.True(Saw("The Party put down a Red Gem."));
        Assert.Empty(Party.Instance.Inventory);
        Assert.Equal(new[] { 50, 50, 50, 50 }, Xp);
        Assert.True(IsOpen("Door_N"));

        SaveAndLoad();
        Assert.NotNull(GameObject.Find("Niche_Secret/Itm_Mech_Gem"));
        Assert.Null(GameObject.Find("Niche_Start/Itm_Mech_Gem"));
        // The trigger item stays put.
        Play("drag Itm_Mech_Gem", "drop ButtonCharacter0Portrait");
        Assert.Empty(Party.Instance.Inventory);
        Assert.Empty(Engine.Errors);
    }
}
