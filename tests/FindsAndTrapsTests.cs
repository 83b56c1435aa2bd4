/*
 * Drives the game through scripted input on small test levels and checks how finds, traps and
 * triggers behave, using printed lines, engine errors and live scene objects. Each test calls
 * Arrive for one level and plays commands such as tap, click, key, drag, drop, show and wait
 * through Play. It then asserts on Printed, through Saw or the local Count, and on objects looked
 * up by name. Loot reads the item a spawner currently holds as a child, and TakeAndHold scripts
 * taking a floor item into a hand. Every test ends by requiring Engine.Errors to be empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Finds, traps and triggers in a location, each on a small level of tests/Content
/// (Find_*.scene) where the party arrives facing N.
/// </summary>
public class FindsAndTrapsTests : GameTest
{
    /// <summary>
    /// Matches by substring, so a short text also counts every longer line that contains it;
    /// several tests compare this count before and after a step rather than against zero.
    /// </summary>
    private int Count(string text) => Printed.Count(line => line.Contains(text));

    /// <summary>
    /// Looks only at direct children of the named object and returns the first whose name starts
    /// with Itm_, or null once nothing like that hangs under it any more, which is how the tests
    /// see that loot was taken.
    /// </summary>
    private static Transform Loot(string spawner) => GameObject.Find(spawner).transform.Cast<Transform>().FirstOrDefault(t => t.name.StartsWith("Itm_"));

    /// <summary>Drags a floor item onto a portrait, then holds it from the first inventory slot.</summary>
    private void TakeAndHold(string item, int character)
    {
        // The sequence ends with the character sheet still open, so callers click
        // ButtonCharacterSheetClose before acting in the level again; afterwards
        // Player.Instance.ActiveItemIndex is expected to be 0.
        Play("drag " + item, "drop ButtonCharacter" + character + "Portrait", "click ButtonCharacter" + character + "Portrait", "wait 0.5",
            "click ButtonInventoryItem_0", "click ButtonInventoryItem_0");
    }

    [Fact]
    public void SpawnersPutTheirLootOnTheirSpawnPointsAndTakingItFiresTheTargets()
    {
        Arrive("Find_Spawners");
        // Each spawner's loot must sit exactly on its spawn point: the pedestal and bookshelf on
        // named child points, the gold spawner on its own position.
        Assert.Equal(GameObject.Find("Prop_Pedestal/PedestalSpawnPoint").transform.position, Loot("Prop_Pedestal").position);
        Assert.Equal(GameObject.Find("Prop_Bookshelf/BookShelfSpawn2").transform.position, Loot("Prop_Bookshelf").position);
        Assert.Equal(GameObject.Find("Prop_GoldSpawner").transform.position, Loot("Prop_GoldSpawner").position);
        Assert.Equal("Itm_Potion_Health", Loot("Prop_ItemSpawner").name);
        // Exactly one Itm_ child per spawner, and no water hole holds anything right after
        // arrival.
        Assert.All(new[] { "Prop_Pedestal", "Prop_Bookshelf", "Prop_GoldSpawner", "Prop_ItemSpawner" },
            s => Assert.Single(GameObject.Find(s).transform.Cast<Transform>(), t => t.name.StartsWith("Itm_")));
        string[] holes = { "Prop_WaterHole_1", "Prop_WaterHole_2", "Prop_WaterHole_3" };
        Assert.All(holes, h => Assert.Empty(GameObject.Find(h).transform.Cast<Transform>()));

        // The quantity is read before the tap because the pile leaves the pedestal once taken;
        // with an empty purse, both numbers in the pickup line equal it.
        int gold = Loot("Prop_Pedestal").GetComponent<Gold>().Quantity;
        // The path names the pedestal's child so that the gold itself is tapped, not the pedestal.
        Play("tap Prop_Pedestal/" + Loot("Prop_Pedestal").name, "wait 0.5");
        Assert.InRange(gold, 28, 32);
        Assert.True(Saw("The Party picked up " + gold + " Gold. Now carrying " + gold + "."));
        Assert.True(Saw("The target fired."));
        Assert.True(GameObject.Find("Prop_Pedestal").GetComponent<Pedestal>().IsTaken);
        Assert.Null(Loot("Prop_Pedestal"));

        // A reed grows on a hole's rim at 40% a try (from 15-29 s, then every 45-59 s), up to the
        // hole's limit, here 1: seven tries or more in 450 s, so all three holes stay dry 1 time in 40000.
        Play("wait 450");
        foreach (string hole in holes)
        {
            // A hole may hold at most one child, always a reed, lying 0.37 to 0.57 units from the
            // hole's centre.
            Transform[] reeds = GameObject.Find(hole).transform.Cast<Transform>().ToArray();
            Assert.InRange(reeds.Length, 0, 1);
            Assert.All(reeds, r => Assert.StartsWith("Itm_Reed_", r.name));
            Assert.All(reeds, r => Assert.InRange((r.position - GameObject.Find(hole).transform.position).magnitude, 0.37f, 0.57f));
        }
        // Even at the longest waits, seven tries fit into 450 s (29 + 6 × 59 = 383 s). A hole
        // therefore stays dry with odds of 0.6^7 ≈ 0.028, and that figure cubed for three holes is
        // why this can be required.
        Assert.Contains(holes, h => GameObject.Find(h).transform.childCount > 0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TakenLootStaysTakenWhenThePartyComesBack()
    {
        Arrive("Find_Spawners");
        int pile = Loot("Prop_GoldSpawner").GetComponent<Gold>().Quantity;
        // Stepping forward after taking the gold and the arrows is expected to leave the level and
        // load it again, which the two Scene loaded lines confirm.
        Play("tap Prop_Pedestal/" + Loot("Prop_Pedestal").name, "tap Itm_Arrows", "wait 0.5", "key TDP Move Forward", "wait 12");
        Assert.Equal(2, Count("Scene loaded: Find_Spawners"));
        // After the return, the taken pedestal loot and the bookshelf loot stay gone, while the
        // untouched gold pile keeps its quantity and the item spawner still holds its health
        // potion.
        Assert.Null(Loot("Prop_Pedestal"));
        Assert.Null(Loot("Prop_Bookshelf"));
        Assert.Equal(pile, Loot("Prop_GoldSpawner").GetComponent<Gold>().Quantity);
        Assert.Equal("Itm_Potion_Health", Loot("Prop_ItemSpawner").name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BooksTurnOnceForXpTheTorchIsPlainTheTapestryTearsAndTheOrnamentSpeaks()
    {
        Arrive("Find_Decor");
        // The books are tapped twice, with 2 s between the taps: both play the page sound, but
        // only one XP gain and one target fire may follow.
        Play("tap Prop_Torch", "tap Prop_Books", "wait 2", "tap Prop_Books", "wait 2", "tap Prop_Tapestry", "tap Prop_Ornament", "wait 0.5");
        Assert.True(Saw("There's nothing unusual about this particular Torch."));
        Assert.Equal(2, Count("Sound: BooksTurn"));
        Assert.True(Saw("The target fired."));
        Assert.Equal(1, Count("The Party gained 50 XP."));
        Assert.Equal(50, Party.Instance.Characters[0].Xp);
        Assert.True(Saw("The Party tore down a Tapestry."));
        Assert.False(GameObject.Find("Prop_Tapestry/Prop_Tapestry_Actual").GetComponent<Renderer>().enabled);
        // Ornament text is expected as a feedback paragraph wrapped in the narration colour tag
        // and closed by [-].
        Assert.Contains("[" + Global.Instance.ColorNarration + "]A grinning skull.[-]", Location.Instance.Feedback.paragraphs);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFighterWithAPickaxeClearsRubble()
    {
        Arrive("Find_Floor");
        // Without a tool, the tap only prints a hint and clears nothing.
        Play("tap Env_Rubble");
        Assert.True(Saw("The Rubble could be broken up with the right tool."));
        TakeAndHold("Itm_Pickaxe", 1);
        Play("click ButtonCharacterSheetClose", "wait 0.5", "tap Env_Rubble", "wait 0.5");
        // Only one character gains the 15 XP, and the sum over Fighters shows it was a Fighter.
        Assert.Equal(1, Printed.Count(line => line.EndsWith(" gained 15 XP.")));
        Assert.Equal(15, Party.Instance.Characters.Where(c => c.Profession == "Fighter").Sum(c => c.Xp));
        // Whether the pickaxe breaks is left to chance, so either message is accepted, and the
        // inventory must then agree: the pickaxe is still carried only if it did not break.
        bool broke = Saw("The Rubble has been cleared, but the Pickaxe broke!");
        Assert.True(broke || Saw("The Rubble has been cleared."));
        Assert.Equal(!broke, Party.Instance.HasItem("Itm_Pickaxe"));
        Assert.Equal(-1, Player.Instance.ActiveItemIndex);
        Assert.True(Saw("Destroying the Rubble revealed a Potion Of Health."));
        Assert.NotNull(GameObject.Find("Itm_Potion_Health"));
        // A cleared rubble stops blocking (collider off), shows its dust and lets items drop on
        // the floor tile again.
        Assert.False(GameObject.Find("Env_Rubble").GetComponent<Collider>().enabled);
        Assert.True(GameObject.Find("Env_RubbleDust").GetComponent<Renderer>().enabled);
        Assert.False(GameObject.Find("Env_Floor_1").GetComponent<FloorTile>().PreventDrops);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ABlockIsCarriedAndPutDownOnlyWhereAllowed()
    {
        Arrive("Find_Block");
        Play("tap Prop_Block");
        // The click count is taken after the block is picked up, so the attack click and the step
        // that follow must add no Click sound but exactly one Negative.
        int clicks = Count("Sound: Click");
        Play("click ButtonCharacter1Primary", "wait 0.5", "key TDP Move Forward", "wait 1");
        Assert.True(Saw("The Party picked up a Block."));
        Assert.Equal(1, Count("Sound: Negative"));
        Assert.Equal(clicks, Count("Sound: Click"));
        // While carried, the block is a child of the player.
        Assert.Equal(Player.Instance.transform, GameObject.Find("Prop_Block").transform.parent);
        Play("tap Prop_Block");
        // Tapping it on this cell is refused with a second Negative, and nothing is put down.
        Assert.Equal(2, Count("Sound: Negative"));
        Assert.False(Saw("The Party put down the Block."));
        Play("key TDP Move Forward", "wait 1", "tap Prop_Block");
        Assert.True(Saw("The Party put down the Block."));
        // After one more step, it can be put down at (0, 0, -2) and returns under Env_Root, and
        // the player no longer holds a carried block.
        Assert.Equal(new Vector3(0, 0, -2), GameObject.Find("Prop_Block").transform.position);
        Assert.Equal("Env_Root", GameObject.Find("Prop_Block").transform.parent.name);
        Assert.Null(Player.Instance.CarriedBlock);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ACoinSlotTakesItsPriceOnceAndFiresItsTargets()
    {
        Arrive("Find_Slot");
        Play("tap Prop_CoinSlot", "tap Prop_CoinSlot_Ornament", "tap Prop_CoinSlot_Sign", "wait 1", "show LabelSign", "click LabelSign", "wait 1");
        // With no gold, the slot only states its price; the sign then shows the price text both in
        // print and in the sign label.
        Assert.True(Saw("The Party does not have 20 Gold."));
        Assert.True(Saw("`20 GOLD`"));
        Assert.True(Saw("LabelSign: \" /  /  /  /  /  / 20 GOLD\""));
        int gold = Loot("Prop_GoldSpawner").GetComponent<Gold>().Quantity;
        // Gold comes from the spawner's pile, read first so that the remainder after paying 20 can
        // be checked.
        Play("tap Prop_GoldSpawner/" + Loot("Prop_GoldSpawner").name, "tap Prop_CoinSlot", "wait 2.5");
        Assert.True(Saw("The Party inserted 20 Gold. Now carrying " + (gold - 20) + "."));
        // The target does not fire within 2.5 s of paying; after a further second, a tap finds it
        // fired and the slot jammed, and the gold was taken once only.
        Assert.False(Saw("The target fired."));
        Play("wait 1", "tap Prop_CoinSlot");
        Assert.True(Saw("The target fired."));
        Assert.True(Saw("The Coin Slot is jammed."));
        Assert.Equal(gold - 20, Party.Instance.GoldCount);

        // Saved jammed, then un-jammed by a linked deactivation: the next save keeps it free.
        SaveLoad.Instance.ExecuteSaveGame("Jammed");
        // The deactivation comes between the two saves, so only the second save holds the unjammed
        // slot.
        GameObject.Find("Prop_CoinSlot").GetComponent<Recordable>().CallDeactivation();
        SaveLoad.Instance.ExecuteSaveGame("Free");
        SaveLoad.Instance.ExecuteLoadGame(SaveLoad.Instance.SaveGames.Single(s => s.Caption == "Free").Id);
        // Clearing Printed makes Saw see only lines printed after the load.
        Printed.Clear();
        // After loading the free save, the slot asks for its price again instead of reporting that
        // it is jammed.
        Play("wait 7", "tap Prop_CoinSlot");
        Assert.True(Saw("The Party does not have 20 Gold."));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ABullseyeHitByAnArrowOrTappedFiresItsTargets()
    {
        Arrive("Find_Bullseye");
        // Three quivers make the 18 arrows required below.
        Play("tap Itm_Arrows", "tap Itm_Arrows_2", "tap Itm_Arrows_3");
        TakeAndHold("Itm_Find_Bow", 1);
        Play("click ButtonEquipmentSecondary", "click ButtonCharacterSheetClose", "wait 0.5");
        string archer = Party.Instance.Characters[1].Caption;
        // A level 1 Fighter hits it 9 shots in 20; all 18 arrows miss 1 time in 50000.
        Assert.Equal(18, Party.Instance.ArrowCount);
        // Shooting stops at the first hit, so the number of shots varies between runs; at most one
        // shot is fired per arrow.
        for (int shot = 0; shot < 18 && !Saw("hit the Bullseye!"); shot++) Play("click ButtonCharacter1Secondary", "wait 5.5");
        Assert.True(Saw(archer + "'s attack hit the Bullseye!"));
        Assert.True(Saw(archer + " gained 25 XP."));
        Assert.True(Saw("The target fired."));
        // Once fired, a tap no longer sets it off, until a second deactivation turns it back on.
        Play("tap Prop_Bullseye", "wait 0.5");
        // A tap after the bullseye has fired triggers nothing.
        Assert.False(Saw("The Party manually triggered the Bullseye."));
        GameObject.Find("Prop_Bullseye").GetComponent<Bullseye>().Deactivate();
        Play("tap Prop_Bullseye", "wait 0.5");
        Assert.True(Saw("The Party manually triggered the Bullseye."));
        // Every arrow hit plays the bullseye sound, and so does the one manual trigger, hence the
        // one extra sound.
        Assert.Equal(Count("hit the Bullseye!") + 1, Count("Sound: Bullseye"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ASentryMaskShootsWhileOnUntilDeactivated()
    {
        Arrive("Find_Mask");
        // Tapping the ornament turns the sentry on, and within 7 s it fires twice, each fireball
        // bursting.
        Play("tap Prop_Ornament", "wait 7");
        Assert.True(Saw("A Sentry activated."));
        Assert.Equal(2, Count("Sound: FireballFire"));
        Assert.Equal(2, Count("Sound: FireballBurst"));
        Play("key TDP Move Forward", "wait 10");
        Assert.True(Saw("The Party hit a Tripwire!"));
        Assert.True(Saw("A Sentry deactivated."));
        // After the tripwire turns the sentry off, the fire count stays at two for the next 10 s.
        Assert.Equal(2, Count("Sound: FireballFire"));
        Assert.False(GameObject.Find("Prop_Mask").GetComponent<Mask>().IsOn);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ImpalersHurtThePartyAndAMonsterUntilDeactivated()
    {
        Arrive("Find_Spears");
        string first = Party.Instance.Characters[0].Caption;
        float hp = Party.Instance.Characters[0].HpRemaining;
        Play("key TDP Move Forward", "wait 3");
        // Impaler damage on the first member lies between 2 and 5, and the hit-point loss must
        // fall in the same range.
        Assert.Matches("Impaler inflicted [2-5] damage on " + first + "!", string.Join("\n", Printed));
        Assert.InRange(hp - Party.Instance.Characters[0].HpRemaining, 2, 5);
        // Tapping the ornament deactivates the impaler, so stepping back and onto it again adds no
        // second damage line.
        Play("tap Env_Ornament", "key TDP Move Backward", "wait 1", "key TDP Move Forward", "wait 3");
        Assert.True(Saw("An Impaler deactivated."));
        Assert.Equal(1, Count("damage on " + first + "!"));

        // The rat wanders in its pen, out of the party's notice, and steps into impaler B.
        Play("wait 45");
        Monster rat = Object.FindObjectOfType<Monster>();
        // The rat's own impaler hit shows in print, and its hit points end below 13.
        Assert.Matches("Impaler inflicted [2-5] damage on Rat!", string.Join("\n", Printed));
        Assert.True(rat.HpRemaining < 13);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TrapdoorsOpenAndCloseWhenTargetedAndWhatStandsOnThemFalls()
    {
        Arrive("Find_Trapdoor");
        // Auto trapdoor C goes on ticking after a pause (the settings open) longer than its longest wait.
        Play("key Escape", "wait 6", "click ButtonSettingsClose", "wait 0.5");
        int ticks = Count("Sound: Trapdoor_");
        Play("wait 6");
        Assert.True(Count("Sound: Trapdoor_") > ticks);
        Monster rat = Object.FindObjectOfType<Monster>();
        // The rat is expected to stand at (0, 0, -8) before it falls.
        Assert.Equal(new Vector3(0, 0, -8), rat.transform.position);
        // Two taps on ornament B, 2 s apart, open and then close trapdoor B, and the rat falls
        // through in between, taking 500 damage.
        Play("tap Env_Ornament_B", "wait 2", "tap Env_Ornament_B", "wait 1");
        Assert.True(Saw("A Trapdoor opened."));
        Assert.True(Saw("Falling inflicted 500 damage on Rat!"));
        Assert.True(Saw("A Trapdoor closed."));
        // Once closed, the trapdoor is back on layer 0.
        Assert.Equal(0, GameObject.Find("Env_Trapdoor_B").layer);
        Assert.Equal(0, rat.HpRemaining);
        // Ornament A drops the whole party: each member takes 500 falling damage and dies, and the
        // player ends below y = 0.
        Play("tap Env_Ornament_A", "wait 1");
        Assert.All(Party.Instance.Characters, c => Assert.True(Saw("Falling inflicted 500 damage on " + c.Caption + "!")));
        Assert.All(Party.Instance.Characters, c => Assert.True(c.IsDead));
        Assert.True(Player.Instance.transform.position.y < 0);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WalkInTriggersFireAsThePartyPasses()
    {
        Arrive("Find_Walk");
        // Party separation is enabled here before moving, so that one member can be left out of
        // the party further on.
        Global.Instance.AllowPartySeparation = true;
        Play("key TDP Move Forward", "wait 2");
        Assert.True(Saw("The Party hit a Tripwire!"));
        Assert.True(Saw("The target fired."));
        Play("key TDP Move Backward", "wait 2", "key TDP Move Forward", "wait 2");
        // Passing the tripwire cell again does not fire it a second time.
        Assert.Equal(1, Count("The Party hit a Tripwire!"));
        Play("key TDP Move Forward", "wait 2", "key TDP Move Forward", "wait 2", "key TDP Move Forward", "wait 2", "show ButtonCharacter1Portrait");
        string narration = "[" + Global.Instance.ColorNarration + "]";
        Assert.Contains(narration + "A cold wind blows.[-]", Location.Instance.Feedback.paragraphs);
        Assert.Contains(narration + "Something stirs below.[-]", Location.Instance.Feedback.paragraphs);
        Assert.True(Saw("The barrier's target fired."));
        Assert.False(GameObject.Find("Env_MonsterBarrier").GetComponent<Collider>().enabled);
        // Member 1 is expected to be out of the party, with status Absent and a disabled portrait,
        // while members 0, 2 and 3 stay present.
        Assert.False(Party.Instance.Characters[1].IsPresentInParty);
        Assert.Equal("Absent", Party.Instance.Characters[1].Status);
        Assert.True(Saw("ButtonCharacter1Portrait: disabled"));
        Assert.All(new[] { 0, 2, 3 }, i => Assert.True(Party.Instance.Characters[i].IsPresentInParty));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void GoldQuiversAndAllFourteenStatuesAreCollectedWithinReach()
    {
        Arrive("Find_Collect");
        // The far quiver is tapped first but is out of reach, so only one quiver of 6 arrows is
        // added.
        Play("tap Itm_Arrows_Far", "tap Itm_Gold_Small", "tap Itm_Arrows");
        Assert.True(Saw("The Party picked up 25 Gold. Now carrying 25."));
        Assert.Equal(1, Count("The Party added 6 Arrows to their supply."));
        Assert.Equal(6, Party.Instance.ArrowCount);
        // Each tap takes the next statue found by that name, TotemMaximum times; the bonus climbs
        // from 1% to 14%, one percent for each statue.
        for (int i = 0; i < Global.TotemMaximum; i++) Play("tap Itm_Totem");
        Assert.True(Saw("The Party found a Statue Of Andokost! Party XP bonus is now 1%."));
        Assert.True(Saw("The Party found a Statue Of Andokost! Party XP bonus is now 14%."));
        Assert.Equal(1, Count("Sound: FoundAllStatues"));
        Assert.Equal(14, Party.Instance.TotemCount);
        Play("wait 3");
        // Three seconds after the last statue, the indicator light is on.
        Assert.True(GameObject.Find("Prop_TotemIndicator/Light").GetComponent<Light>().enabled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void FloorItemsAreNamedTakenWhenThereIsRoomAndPutDown()
    {
        Arrive("Find_Floor");
        // The inventory is filled to its limit first, so the dragged pickaxe is refused and stays
        // visible on the floor.
        for (int i = 0; i < Global.InventoryLimit; i++) Party.Instance.Inventory.Add(Global.Instance.CreateItemDataFromPrefab("Itm_Potion_Health"));
        Play("tap Itm_Pickaxe", "drag Itm_Pickaxe", "drop ButtonCharacter1Portrait");
        Assert.True(Saw("It's a Pickaxe."));
        Assert.True(Saw("The Party cannot carry any more items!"));
        Assert.True(GameObject.Find("Itm_Pickaxe").GetComponent<Renderer>().enabled);
        Party.Instance.Inventory.Clear();
        TakeAndHold("Itm_Pickaxe", 1);
        Assert.True(Saw("The Party picked up a Pickaxe."));
        // The pickaxe is held at once, but it leaves the floor only after the half-second wait.
        Assert.Equal(0, Player.Instance.ActiveItemIndex);
        Play("wait 0.5");
        Assert.Null(GameObject.Find("Itm_Pickaxe"));
        // Tapping floor tile 0 with the item held puts it down within half a unit of the origin on
        // x and z, and the inventory ends empty.
        Play("click ButtonCharacterSheetClose", "wait 0.5", "tap Env_Floor_0");
        Assert.True(Saw("The Party put down a Pickaxe."));
        Assert.Empty(Party.Instance.Inventory);
        Vector3 dropped = GameObject.Find("Itm_Pickaxe").transform.position;
        Assert.InRange(dropped.x, -0.5f, 0.5f);
        Assert.InRange(dropped.z, -0.5f, 0.5f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALetterOrASignOpensOnATapAndFiresItsTargetsWhenClosed()
    {
        Arrive("Find_Slot");
        Play("tap Itm_Letter", "wait 1", "show LabelLetterText", "tap Prop_Sign", "wait 1");
        Assert.True(Saw("LabelLetterText: \"Dear finder, / the key is under the mat.\""));
        // While the letter is open, tapping the sign leaves the sign interface closed.
        Assert.False(GameObject.Find("UI Root").transform.Find("InterfaceSign").gameObject.activeSelf);
        Play("click ButtonLetterClose", "wait 0.5");
        // Closing the letter fires its target, but only after more than half a second.
        Assert.False(Saw("The letter's target fired."));
        Play("wait 1", "tap Prop_Sign", "wait 1", "show LabelSign");
        Assert.True(Saw("The letter's target fired."));
        Assert.True(Saw("LabelSign: \"Beware the pit.\""));
        // The sign's targets are expected to be just Find_Note, and they fire only when the sign
        // is closed by clicking its label.
        Assert.Equal(new[] { "Find_Note" }, Global.Instance.SignTargets);
        Assert.False(Saw("The target fired."));
        Play("click LabelSign", "wait 1");
        Assert.True(Saw("The target fired."));
        Assert.False(GameObject.Find("UI Root").transform.Find("InterfaceSign").gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AWallMapGivesTheLocationsMap()
    {
        Arrive("Find_Map");
        // The no-map label shows until the map is taken.
        Assert.True(InterfaceResponse.Instance.LabelNoMap.activeSelf);
        Play("tap Prop_Map", "tap Prop_Map");
        Assert.True(Saw("The Party has found a Map of Find Map!"));
        Assert.True(Saw("The Map has been removed."));
        // Two taps give the map and 50 XP only once; the location's map then becomes known, the
        // marker shows and the wall map disappears.
        Assert.Equal(1, Count("The Party gained 50 XP."));
        Assert.Contains("Find_Map", Party.Instance.Maps);
        Assert.False(InterfaceResponse.Instance.LabelNoMap.activeSelf);
        Assert.True(InterfaceResponse.Instance.SpriteMapMarker.enabled);
        Assert.False(GameObject.Find("Prop_Map_Actual").GetComponent<Renderer>().enabled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AConversationShowsItsLinesFilledInAndClosingItSavesOrTravels()
    {
        Arrive("Find_Talk");
        Play("key TDP Move Forward", "wait 2", "show");
        string[] names = Party.Instance.Characters.Select(c => c.Caption).ToArray();
        Assert.True(Saw("LabelConversationTitle: \"Old Man\""));
        // Speaker and party names are filled in from the party captions, members 0, 3 and 1 here.
        Assert.True(Saw("LabelConversationDialog: \"Welcome, " + names[0] + ". Is " + names[3] + " with you? Is she well?\""));
        Assert.True(Saw("LabelConversationProgress: \"1/3\""));
        // Progress starts at 1/3 with Prev disabled on the first line.
        Assert.True(Saw("ButtonConversationPrev: disabled"));
        Play("click ButtonConversationNext", "wait 0.5", "show LabelConversationDialog", "show LabelConversationTitle");
        Assert.True(Saw("LabelConversationDialog: \"Yes, and he is " + names[1] + ".\""));
        Assert.True(Saw("LabelConversationTitle: \"" + names[1] + "\""));
        // On the second line, the leading word is wrapped in the primary colour tag.
        Assert.StartsWith("[" + Global.Instance.ColorPrimary + "]Yes[-]", InterfaceResponse.Instance.LabelConversationDialog.text);
        // Going back and then forward twice shows 1/3 a second time and ends on the last line,
        // where Next is disabled.
        Play("click ButtonConversationPrev", "wait 0.5", "show LabelConversationProgress", "click ButtonConversationNext", "wait 0.5",
            "click ButtonConversationNext", "wait 0.5", "show ButtonConversationNext", "click ButtonConversationClose", "wait 2", "show LabelConversationDialog");
        Assert.Equal(2, Count("LabelConversationProgress: \"1/3\""));
        Assert.True(Saw("ButtonConversationNext: disabled"));
        // Closing the conversation saves under an AutoSave caption made from the level name and
        // opens a follow-up line; closing that one travels to FinalLoader.
        Assert.Contains(SaveLoad.Instance.SaveGames, g => g.Caption == "AutoSave - Find Talk");
        Assert.True(Saw("LabelConversationDialog: \"Off you go.\""));
        Play("click ButtonConversationClose", "wait 10");
        Assert.True(Saw("Scene loaded: FinalLoader"));
        Assert.Equal("0", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AMonsterSpawnerBringsItsMonsterBackWhereItLastStood()
    {
        Arrive("Find_Spawn");
        Play("wait 30");
        Monster rat = Object.FindObjectOfType<Monster>();
        // The rat has wandered for 30 s under the TurnManager, so stood holds where it last stood,
        // somewhere in front of z = -3.
        Vector3 stood = rat.transform.position;
        Assert.Equal("Mon_Find_Rat", rat.name);
        Assert.Equal(TurnManager.Instance.transform, rat.transform.parent);
        Assert.True(stood.z > -3f);
        // Stepping back leaves and reloads the level, as the second Scene loaded line shows.
        Play("key TDP Move Backward", "wait 12");
        Assert.Equal(2, Count("Scene loaded: Find_Spawn"));
        Monster back = Object.FindObjectOfType<Monster>();
        // A new rat instance is expected, placed at the old x and z to three decimals and again
        // under the TurnManager.
        Assert.NotSame(rat, back);
        Assert.Equal(stood.x, back.transform.position.x, 3);
        Assert.Equal(stood.z, back.transform.position.z, 3);
        Assert.Equal(TurnManager.Instance.transform, back.transform.parent);
        Assert.Empty(Engine.Errors);
    }
}
