/*
 * Tests the character sheet, inventory, equipment and potions in the level Inv_Sheet. Each test
 * reaches the level through GameTest.Arrive, then either plays host commands (click, hover, key,
 * drag and drop, select) or calls Party methods directly. It then checks label texts, button
 * states and party data. The helpers find UI objects by name at the moment they run, so they work
 * only while the sheet or HUD shows them. Printed is not cleared between steps, so the counts of
 * refusal sounds grow through a test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The character sheet, the inventory, equipment and potions, in the level Inv_Sheet: a chest
/// within reach holds the items (Take All hands them over) and a lantern lies on the floor.
/// </summary>
public class InventoryTests : GameTest
{
    /// <summary>
    /// Reads the named label's text with NGUI symbol markup stripped, so assertions compare plain
    /// words; the object has to be active in the scene for GameObject.Find to return it.
    /// </summary>
    private static string Text(string name) => NGUIText.StripSymbols(GameObject.Find(name).GetComponent<UILabel>().text);

    private static bool Enabled(string name) => GameObject.Find(name).GetComponent<UIButton>().isEnabled;

    /// <summary>The inventory slot that shows the item (a stack shows once).</summary>
    private static string Slot(string prefabName) => "ButtonInventoryItem_" + Enumerable.Range(0, Global.InventoryLimit).First(i => GameObject.Find("ButtonInventoryItem_" + i).GetComponent<UIButton>().normalSprite == prefabName);

    /// <summary>Two clicks in a row on the item's slot: a double click, which grabs (or uses) it.</summary>
    private static string[] Grab(string prefabName) => new[] { "click " + Slot(prefabName), "click " + Slot(prefabName) };

    /// <summary>
    /// Counts whole printed lines that match exactly, unlike Saw's substring match; the "Sound:
    /// Negative" totals rely on this.
    /// </summary>
    private int Count(string line) => Printed.Count(l => l == line);

    /// <summary>
    /// Heroes sit in creation order from ToLocation: 0 is the Mage Alda, 1 a Fighter, 2 a Rogue and
    /// 3 the female Fighter.
    /// </summary>
    private static Character Hero(int index) => Party.Instance.Characters[index];

    private void ArriveAndEmptyTheChest()
    {
        Arrive("Inv_Sheet");
        // The waits let the chest open and the items arrive; afterwards the inventory holds the
        // chest's load (12 of 40 in the first test).
        Play("tap Inv_Chest", "wait 1.5", "click ButtonChestContentTakeAll", "wait 1.5");
    }

    private static ItemData Data(string prefabName) => Global.Instance.CreateItemDataFromPrefab(prefabName);

    [Fact]
    public void PortraitOpensTheSheetAndNextPrevCloseAndTheKeyGoRoundTheFour()
    {
        ArriveAndEmptyTheChest();
        // The tooltip shows only in the printed output, so it is checked with Saw rather than
        // through a label.
        Play("hover ButtonCharacter0Portrait", "hover", "click ButtonCharacter0Portrait", "wait 0.5");
        Assert.True(Saw("Tooltip: Alda"));
        Character mage = Hero(0);
        Assert.Equal("Alda", Text("LabelCharacterSheetTitle"));
        Assert.Equal("CLASS: Mage", Text("LabelCharacterSheetClass"));
        Assert.Equal("LEVEL: 1", Text("LabelCharacterSheetLevel"));
        // Health and mana print as remaining/total, and both numbers are equal because the party
        // has not been hurt yet.
        Assert.Equal(string.Format("HEALTH: {0}/{0}", mage.EffectiveHpTotal), Text("LabelCharacterSheetHealth"));
        Assert.Equal(string.Format("MANA: {0}/{0}", mage.EffectiveMpTotal), Text("LabelCharacterSheetMana"));
        Assert.Equal("PROTECTION: " + mage.EffectiveAc, Text("LabelCharacterSheetAc"));
        // Only the text up to " (" is pinned; whatever the parentheses hold is left unchecked.
        Assert.StartsWith("STRENGTH: " + mage.EffectiveStrength + " (", Text("LabelCharacterSheetStrength"));
        Assert.StartsWith("DEXTERITY: " + mage.EffectiveDexterity + " (", Text("LabelCharacterSheetDexterity"));
        Assert.StartsWith("VITALITY: " + mage.EffectiveVitality + " (", Text("LabelCharacterSheetVitality"));
        Assert.StartsWith("INTELLECT: " + mage.EffectiveIntellect + " (", Text("LabelCharacterSheetIntellect"));
        Assert.Equal("6", Text("LabelCharacterSheetArrows"));
        Assert.Equal(Party.Instance.GoldCount.ToString(), Text("LabelCharacterSheetGold"));
        Assert.Equal("1/14", Text("LabelCharacterSheetTotems"));
        Assert.Equal("12/40", Text("LabelInventoryCount"));
        // An empty slot shows the "Trans" sprite over a background named by profession: the Mage's
        // primary is SwordWand, and the Fighter's is Sword.
        Assert.Equal("Trans", GameObject.Find("SpriteEquipmentPrimary").GetComponent<UISprite>().spriteName);
        Assert.Equal("EquipmentSlot_SwordWand", GameObject.Find("ButtonEquipmentPrimary").GetComponent<UIButton>().normalSprite);
        // A stack's count label shares its slot's index, so ButtonInventoryItem_5, for example,
        // becomes LabelInventoryItemCount_5.
        Assert.Equal("3", Text(Slot("Itm_Potion_Health").Replace("ButtonInventoryItem", "LabelInventoryItemCount")));

        Play("hover ButtonEquipmentPrimary", "hover ButtonStrengthPlus", "hover " + Slot("Itm_Inv_Sword"));
        Assert.True(Saw("Tooltip: Primary"));
        Assert.True(Saw("Tooltip: New Bonus"));
        Assert.True(Saw("Tooltip: Short Sword"));

        Play("click ButtonCharacterSheetNext", "wait 0.5");
        Assert.Equal("CLASS: Fighter", Text("LabelCharacterSheetClass"));
        Assert.Equal("EquipmentSlot_Sword", GameObject.Find("ButtonEquipmentPrimary").GetComponent<UIButton>().normalSprite);
        // From the Fighter (index 1), one Prev reaches the Mage and a second wraps to index 3; one
        // Next then wraps back to Alda.
        Play("click ButtonCharacterSheetPrev", "wait 0.5", "click ButtonCharacterSheetPrev", "wait 0.5");
        Assert.Equal(Hero(3).Caption, Text("LabelCharacterSheetTitle"));
        Play("click ButtonCharacterSheetNext", "wait 0.5");
        Assert.Equal("Alda", Text("LabelCharacterSheetTitle"));
        Play("click ButtonCharacterSheetClose", "wait 0.5");
        Assert.Null(GameObject.Find("InterfaceCharacterSheet"));
        Assert.True(Global.Instance.IsInteractionEnabled());
        // With the sheet closed, the third sheet key opens the sheet for index 2, the Rogue.
        Play("key TDP Character Sheet 3", "wait 0.5");
        Assert.Equal("CLASS: Rogue", Text("LabelCharacterSheetClass"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AfterALevelUpPlusRaisesAStatUntilNoPointIsLeft()
    {
        Arrive("Inv_Sheet");
        // A full level's XP takes the Fighter to level 2, and the sheet then offers every plus
        // button.
        Party.Instance.AwardXp(Global.XpPerLevel, false, 1);
        int strength = Hero(1).BaseStrength;
        Play("click ButtonCharacter1Portrait", "wait 0.5");
        Assert.Equal("LEVEL: 2", Text("LabelCharacterSheetLevel"));
        Assert.All(new[] { "ButtonStrengthPlus", "ButtonDexterityPlus", "ButtonVitalityPlus", "ButtonIntellectPlus" }, b => Assert.True(Enabled(b)));

        // Two clicks spend the whole pool, so this level-up granted exactly two points.
        Play("click ButtonStrengthPlus", "wait 0.5", "click ButtonVitalityPlus", "wait 0.5");
        Assert.Equal(strength + 1, Hero(1).BaseStrength);
        Assert.Equal(0, Hero(1).PointPool);
        Assert.StartsWith("STRENGTH: " + (strength + 1) + " (", Text("LabelCharacterSheetStrength"));
        Assert.True(Saw("ButtonVitalityPlus is disabled"));
        Assert.All(new[] { "ButtonStrengthPlus", "ButtonDexterityPlus", "ButtonVitalityPlus", "ButtonIntellectPlus" }, b => Assert.False(Enabled(b)));
    }

    [Fact]
    public void HeldArmourGoesIntoItsSlotAWrongSlotRefusesAndAnEmptyHandTakesItOff()
    {
        ArriveAndEmptyTheChest();
        Play("click ButtonCharacter1Portrait", "wait 0.5");
        int protection = Hero(1).EffectiveAc;

        // A double click puts the armour in the hand; the next click on an equipment slot tries to
        // place it there.
        Play(Grab("Itm_Inv_Armour"));
        Play("click ButtonEquipmentRing");
        // The ring slot refuses the armour with one refusal sound and stays empty.
        Assert.Equal(1, Count("Sound: Negative"));
        Assert.Null(Hero(1).EquipmentRing);
        Play("click ButtonEquipmentArmour");
        Assert.Equal("Itm_Inv_Armour", Hero(1).EquipmentArmour.PrefabName);
        Assert.True(Hero(1).EquipmentArmour.IsEquipped);
        // This armour adds 3 to protection, and the label follows at once.
        Assert.Equal("PROTECTION: " + (protection + 3), Text("LabelCharacterSheetAc"));
        Assert.Equal("Itm_Inv_Armour_Trans", GameObject.Find("SpriteEquipmentArmour").GetComponent<UISprite>().spriteName);
        // While equipped, the item's own slot is disabled and the hand is empty again.
        Assert.False(Enabled(Slot("Itm_Inv_Armour")));
        Assert.Equal(-1, Player.Instance.ActiveItemIndex);

        // A click with an empty hand on a filled slot takes the item off; it stays in the
        // inventory, no longer marked equipped.
        Play("click ButtonEquipmentArmour");
        Assert.Null(Hero(1).EquipmentArmour);
        Assert.False(Party.Instance.Inventory.Single(i => i.PrefabName == "Itm_Inv_Armour").IsEquipped);
        Assert.Equal("PROTECTION: " + protection, Text("LabelCharacterSheetAc"));
        Assert.True(Enabled(Slot("Itm_Inv_Armour")));
    }

    [Fact]
    public void SlotsKeepShieldAndSecondaryApartAndTheProfessionRules()
    {
        ArriveAndEmptyTheChest();
        Play("click ButtonCharacter1Portrait", "wait 0.5");
        // A Fighter's bow is no primary weapon; it goes to the secondary slot.
        Play(Grab("Itm_Inv_Bow"));
        // The primary slot refuses (refusal 1), and the secondary slot then takes the bow still in
        // hand.
        Play("click ButtonEquipmentPrimary", "click ButtonEquipmentSecondary");
        Assert.Equal(1, Count("Sound: Negative"));
        Assert.Null(Hero(1).EquipmentPrimary);
        Assert.Equal("Itm_Inv_Bow", Hero(1).EquipmentSecondary.PrefabName);
        // No shield beside a secondary weapon, and no secondary weapon beside a shield.
        Play(Grab("Itm_Inv_Shield"));
        // A shield beside the bow is refused (refusal 2).
        Play("click ButtonEquipmentShield");
        Assert.Equal(2, Count("Sound: Negative"));
        Assert.Null(Hero(1).EquipmentShield);
        // The right button drops the shield from the hand, and an empty-hand click takes the bow
        // off, so the shield can then go in.
        Play("key Mouse1", "click ButtonEquipmentSecondary");
        Play(Grab("Itm_Inv_Shield"));
        Play("click ButtonEquipmentShield");
        Assert.Equal("Itm_Inv_Shield", Hero(1).EquipmentShield.PrefabName);
        // The armour slot still shows empty while the shield slot shows the shield, so the two
        // slots' sprites are kept apart.
        Assert.Equal("Trans", GameObject.Find("SpriteEquipmentArmour").GetComponent<UISprite>().spriteName);
        Assert.Equal("Itm_Inv_Shield_Trans", GameObject.Find("SpriteEquipmentShield").GetComponent<UISprite>().spriteName);
        Play(Grab("Itm_Inv_Bow"));
        Play("click ButtonEquipmentSecondary");
        // A bow beside the shield is refused as well (refusal 3).
        Assert.Equal(3, Count("Sound: Negative"));
        Assert.Null(Hero(1).EquipmentSecondary);

        // The Mage: no Fighter's armour; a wand in the primary slot; a ring's Strength counts.
        Play("key Mouse1", "click ButtonCharacterSheetPrev", "wait 0.5");
        int strength = Hero(0).EffectiveStrength;
        Play(Grab("Itm_Inv_Armour"));
        Play("click ButtonEquipmentArmour");
        // Fighter's armour is refused for the Mage (refusal 4).
        Assert.Equal(4, Count("Sound: Negative"));
        Assert.Null(Hero(0).EquipmentArmour);
        Play("key Mouse1");
        Play(Grab("Itm_Wand_Fireball"));
        Play("click ButtonEquipmentPrimary");
        Assert.Equal("Itm_Wand_Fireball", Hero(0).EquipmentPrimary.PrefabName);
        Play(Grab("Itm_Inv_Ring"));
        Play("click ButtonEquipmentRing");
        // The ring adds 2 to the Mage's effective strength.
        Assert.Equal(strength + 2, Hero(0).EffectiveStrength);
        Assert.StartsWith("STRENGTH: " + (strength + 2) + " (", Text("LabelCharacterSheetStrength"));
        // The count is still 4, so the wand and the ring went in without a refusal.
        Assert.Equal(4, Count("Sound: Negative"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InventoryExaminesGrabsOperatesKeepsItsSortAndTheRightButtonEmptiesTheHand()
    {
        ArriveAndEmptyTheChest();
        // Dropping the floor lantern on Alda's portrait picks it up into the inventory.
        Play("drag Itm_Lantern", "drop ButtonCharacter0Portrait", "wait 0.5");
        Play("click ButtonCharacter0Portrait", "wait 0.5");

        // A single click only examines: the info label shows the description, and nothing is held.
        Play("click " + Slot("Itm_Inv_Sword"));
        Assert.StartsWith("A plain short sword. [Damage: ", Text("LabelItemInformation"));
        Assert.Equal(-1, Player.Instance.ActiveItemIndex);
        // Double-clicking a usable item operates it in place (the lantern is lit), and the hand
        // stays empty.
        Play(Grab("Itm_Lantern"));
        Assert.True(Saw("ignited the Lantern"));
        Assert.Equal(-1, Player.Instance.ActiveItemIndex);
        // Double-clicking gear grabs it: ActiveItemIndex points into the inventory, and the drag
        // cursor shows the item's "_Trans" sprite.
        Play(Grab("Itm_Inv_Sword"));
        Assert.Equal("Itm_Inv_Sword", Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName);
        Assert.Equal("Itm_Inv_Sword_Trans", GameObject.Find("DragCursor").GetComponent<UISprite>().spriteName);
        Play("key Mouse1");
        Assert.Equal(-1, Player.Instance.ActiveItemIndex);
        Assert.Equal("Trans", GameObject.Find("DragCursor").GetComponent<UISprite>().spriteName);

        // The chosen sort order is stored on Global and applied at once, putting the armour in
        // slot 0.
        Play("select SpriteSortOrder Sort By Name");
        Assert.Equal("Sort By Name", Global.Instance.SettingLastInventorySortOrder);
        Assert.Equal("Itm_Inv_Armour", GameObject.Find("ButtonInventoryItem_0").GetComponent<UIButton>().normalSprite);
        // Closing and reopening through the second sheet key (the Fighter) shows the stored order
        // kept, with captions in case-insensitive ordinal order.
        Play("click ButtonCharacterSheetClose", "wait 0.5", "key TDP Character Sheet 2", "wait 0.5");
        List<string> captions = Party.Instance.Inventory.Select(i => i.Caption).ToList();
        Assert.Equal(captions.OrderBy(c => c, System.StringComparer.OrdinalIgnoreCase), captions);
        Assert.Equal("Itm_Inv_Armour", GameObject.Find("ButtonInventoryItem_0").GetComponent<UIButton>().normalSprite);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PotionsHealFromTheSheetAndTheShortcutsAndAMageBrewsAReed()
    {
        ArriveAndEmptyTheChest();
        Play("show ButtonHealthPotionShortcut");
        Assert.True(Saw("ButtonHealthPotionShortcut: disabled"));
        // Each of the first three heroes drops to 2 HP, which enables the shortcut with three
        // potions to spend.
        for (int i = 0; i < 3; i++) Party.Instance.LoseHP(Hero(i).EffectiveHpTotal - 2, string.Empty, i);
        Assert.True(Enabled("ButtonHealthPotionShortcut"));
        Assert.Equal("3", Text("LabelHealthPotionShortcutCount"));

        Play("click ButtonCharacter0Portrait", "wait 0.5");
        Play(Grab("Itm_Potion_Health"));
        Play("click SpriteCharacterSheetPortrait");
        Assert.Equal(Hero(0).EffectiveHpTotal, Hero(0).HpRemaining);
        // The flask survives or shatters at random, so either message passes.
        Assert.True(Saw("Alda consumed a Potion Of Health, and kept the Potion Flask.") || Saw("Alda consumed a Potion Of Health, but the fragile Potion Flask shattered!"));
        Assert.Equal(2, Party.Instance.CountItemByCaption("Potion Of Health"));

        Play("click ButtonCharacterSheetClose", "wait 0.5");
        Assert.Equal("2", Text("LabelHealthPotionShortcutCount"));
        // The shortcut spends the last two potions on heroes 1 and 2 and is disabled once none
        // remain.
        Play("click ButtonHealthPotionShortcut", "wait 0.5");
        Assert.Equal(Hero(1).EffectiveHpTotal, Hero(1).HpRemaining);
        Assert.Equal(Hero(2).EffectiveHpTotal, Hero(2).HpRemaining);
        Assert.Equal(0, Party.Instance.CountItemByCaption("Potion Of Health"));
        Assert.False(Enabled("ButtonHealthPotionShortcut"));

        // Flasks are counted before brewing because the earlier potions may or may not have left
        // one.
        int flasks = Party.Instance.CountItemByPrefabName("Itm_Potion_Empty");
        int xp = Hero(0).Xp;
        Play("click ButtonCharacter0Portrait", "wait 0.5");
        Play(Grab("Itm_Reed_Red"));
        // Using the held red reed on an empty flask brews a health potion and gives 15 XP. The
        // reed and one flask are used up.
        Play("click " + Slot("Itm_Potion_Empty"));
        Assert.True(Saw("Alda brewed a Potion Of Health."));
        Assert.Equal(xp + 15, Hero(0).Xp);
        Assert.Equal(1, Party.Instance.CountItemByCaption("Potion Of Health"));
        Assert.Equal(0, Party.Instance.CountItemByCaption("Reed (Red)"));
        Assert.Equal(flasks - 1, Party.Instance.CountItemByPrefabName("Itm_Potion_Empty"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AHealthPotionOnTheSheetPortraitLeavesTheNextManaPotionAndMayBeTheLastItem()
    {
        Arrive("Inv_Sheet");
        Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Mana"));
        Hero(0).HpRemaining = 1;
        Hero(0).MpRemaining = 1;
        Play("click ButtonCharacter0Portrait", "wait 0.5");
        Play(Grab("Itm_Potion_Health"));
        Play("click SpriteCharacterSheetPortrait");
        // A health potion fills only HP; MP stays low, and the mana potion is left untouched.
        Assert.Equal(Hero(0).EffectiveHpTotal, Hero(0).HpRemaining);
        Assert.True(Hero(0).MpRemaining < Hero(0).EffectiveMpTotal);
        Assert.Equal(1, Party.Instance.CountItemByCaption("Potion Of Mana"));

        // The potion as the only item: the flask breaks half the time, leaving nothing behind it.
        Printed.Clear();
        // The loop stops at the first shatter; if a break comes half the time, twenty kept flasks
        // in a row is about a one-in-a-million chance.
        for (int i = 0; i < 20 && !Saw("shattered"); i++)
        {
            Party.Instance.Inventory.Clear();
            Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
            Hero(0).HpRemaining = 1;
            Play("click ButtonInventoryReset", "wait 0.5");
            Play(Grab("Itm_Potion_Health"));
            Play("click SpriteCharacterSheetPortrait");
        }
        Assert.True(Saw("Alda consumed a Potion Of Health, but the fragile Potion Flask shattered!"));
        // With the potion gone and its flask broken, nothing is left in the inventory.
        Assert.Empty(Party.Instance.Inventory);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CountsTellCaptionFromPrefabAndTheFortiethItemFillsTheInventory()
    {
        Arrive("Inv_Sheet");
        ItemData armour = Data("Itm_Inv_Armour");
        // An equipped item still counts as carried: the prefab count is 1 and the total is 4.
        armour.IsEquipped = true;
        Party.Instance.Inventory.Add(armour);
        Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Empty"));
        Assert.Equal(2, Party.Instance.CountItemByCaption("Potion Of Health"));
        // Caption and prefab counts do not cross over, so a prefab name passed as a caption finds
        // nothing.
        Assert.Equal(0, Party.Instance.CountItemByCaption("Itm_Potion_Health"));
        Assert.Equal(1, Party.Instance.CountItemByPrefabName("Itm_Potion_Empty"));
        Assert.Equal(1, Party.Instance.CountItemByPrefabName("Itm_Inv_Armour"));
        Assert.Equal(4, Party.Instance.GetInventoryCount());

        while (Party.Instance.GetInventoryCount() < Global.InventoryLimit - 1) Party.Instance.Inventory.Add(Data("Itm_Potion_Mana"));
        Assert.False(Party.Instance.IsInventoryFull());
        // The item that reaches Global.InventoryLimit makes the party full, and the count after
        // the refusals below confirms the limit of 40.
        Party.Instance.Inventory.Add(Data("Itm_Potion_Mana"));
        Assert.True(Party.Instance.IsInventoryFull());

        // A full party refuses the lantern on the floor and the chest's load.
        Play("drag Itm_Lantern", "drop ButtonCharacter0Portrait", "wait 0.5");
        // Pickups are refused while the inventory is full, and so is the chest's whole load,
        // leaving the count at 40.
        Assert.True(Saw("The Party cannot carry any more items!"));
        Assert.False(Party.Instance.HasItem("Itm_Lantern"));
        Play("tap Inv_Chest", "wait 1.5", "click ButtonChestContentTakeAll", "wait 0.5");
        Assert.True(Saw("The Party cannot carry that many items!"));
        Assert.Equal(40, Party.Instance.GetInventoryCount());
    }

    [Fact]
    public void SortsAreStableInPlaceAndKeepTheEquippedItems()
    {
        Arrive("Inv_Sheet");
        List<ItemData> inventory = Party.Instance.Inventory;
        ItemData sword = Data("Itm_Inv_Sword"), first = Data("Itm_Potion_Health"), armour = Data("Itm_Inv_Armour"), second = Data("Itm_Potion_Health"), ring = Data("Itm_Inv_Ring");
        inventory.AddRange(new[] { sword, first, armour, second, ring });
        Hero(1).EquipmentArmour = armour;
        armour.IsEquipped = true;
        Hero(1).EquipmentRing = ring;
        ring.IsEquipped = true;

        // The sorts reorder the list in place, so references held elsewhere, such as equipment,
        // still point into it.
        Party.Instance.InventorySortAlpha();
        Assert.Same(inventory, Party.Instance.Inventory);
        // The alphabetical sort is stable: the two equal-caption potions keep their added order,
        // first before second.
        Assert.Equal(new[] { armour, first, second, ring, sword }, inventory);
        Party.Instance.InventorySortEquipped();
        // The equipped items go to the front, and the rest keep their previous order.
        Assert.Equal(new[] { armour, ring, first, second, sword }, inventory);
        Party.Instance.InventorySortCategory();
        // Sorting by category separates potions and weapons from the ring, and equipment still
        // refers to the same instances.
        Assert.Equal(new[] { armour, first, second, sword, ring }, inventory);
        Assert.Same(Hero(1).EquipmentArmour, inventory[0]);
        Assert.Same(Hero(1).EquipmentRing, inventory[4]);

        // The equipment still points into the inventory: unequipping through the sheet frees the entry.
        Play("click ButtonCharacter1Portrait", "wait 0.5", "click ButtonEquipmentRing");
        Assert.False(ring.IsEquipped);
        Assert.Null(Hero(1).EquipmentRing);
    }

    [Fact]
    public void PotionShortcutsServeOnlyThoseAtHalfOrBelowAndManaOnlyMagesWhilePotionsLast()
    {
        Arrive("Inv_Sheet");
        Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Health"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Mana"));
        Party.Instance.Inventory.Add(Data("Itm_Potion_Mana"));
        // At exactly half HP, hero 0 is served; hero 1 at half plus one is not; the dead hero 2 is
        // skipped; hero 3 at 1 HP is served. That spends both potions.
        Hero(0).HpRemaining = Hero(0).EffectiveHpTotal / 2f;
        Hero(1).HpRemaining = Hero(1).EffectiveHpTotal / 2f + 1;
        Party.Instance.LoseHP(Hero(2).EffectiveHpTotal, string.Empty, 2);
        Hero(3).HpRemaining = 1;
        Party.Instance.ApplyHealthPotionShortcut();
        Assert.Equal(Hero(0).EffectiveHpTotal, Hero(0).HpRemaining);
        Assert.Equal(Hero(1).EffectiveHpTotal / 2f + 1, Hero(1).HpRemaining);
        Assert.True(Hero(2).IsDead);
        Assert.Equal(Hero(3).EffectiveHpTotal, Hero(3).HpRemaining);
        Assert.Equal(0, Party.Instance.CountItemByCaption("Potion Of Health"));

        Hero(0).HpRemaining = 1;
        Party.Instance.ApplyHealthPotionShortcut();
        // With no health potion left, the shortcut changes nothing.
        Assert.Equal(1, Hero(0).HpRemaining);

        Hero(0).MpRemaining = Hero(0).EffectiveMpTotal / 2f;
        Party.Instance.ApplyManaPotionShortcut();
        Assert.Equal(Hero(0).EffectiveMpTotal, Hero(0).MpRemaining);
        Assert.Equal(1, Party.Instance.CountItemByCaption("Potion Of Mana"));
        // The Mage is now full, so the second call spends no potion, and no other hero draws on
        // the mana potions.
        Party.Instance.ApplyManaPotionShortcut();
        Assert.Equal(1, Party.Instance.CountItemByCaption("Potion Of Mana"));
        Assert.Empty(Engine.Errors);
    }
}
