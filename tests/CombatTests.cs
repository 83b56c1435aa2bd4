using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Fights between the party and the monsters, in the levels Fight_Range (ogres that
/// stand still and a bullseye), Fight_Melee (a rat next to the party) and Fight_Lair (a spell
/// caster down a corridor). Rolls are made repeatable with Random.InitState: in Fight_Range nothing
/// but the attack rolls between the seed and the roll, elsewhere the seed comes before the party
/// is made, so the whole run repeats.
/// </summary>
public class CombatTests : GameTest
{
    private static Character Member(int index) => Party.Instance.Characters[index];

    private static Monster Ogre(string name) => GameObject.Find(name).GetComponent<Monster>();

    /// <summary>The damage in the last "CAUSE inflicted N ... damage on TARGET!" line.</summary>
    private int Damage(string cause, string target)
    {
        Regex line = new Regex(Regex.Escape(cause) + " inflicted (\\d+) .*damage on " + Regex.Escape(target) + "!");
        return int.Parse(line.Match(Printed.Last(l => line.IsMatch(l))).Groups[1].Value);
    }

    [Fact]
    public void PrimaryAttackCastsOrSwingsAtWhatIsInReachThenCoolsDown()
    {
        Arrive("Fight_Range");
        Member(0).EquipmentPrimary = Global.Instance.CreateItemDataFromPrefab("Itm_Wand_Fireball");
        Member(1).EquipmentPrimary = Global.Instance.CreateItemDataFromPrefab("Itm_Fight_Sword");
        InterfaceResponse.Instance.SetStateCombatIcons();
        float mana = Member(0).MpRemaining;

        // The wand reaches the ogre three cells ahead and costs level 1 + 2 for a Fireball; the
        // sword reaches one cell only. The spell flies over a potion lying one cell ahead.
        (Object.Instantiate(Resources.Load("Items/Itm_Potion_Mana", typeof(Transform))) as Transform).position = new Vector3(0f, 0f, -1f);
        Play("click ButtonCharacter0Primary", "wait 0.5", "key TDP Combat Shortcut 2", "wait 1.5");
        Assert.Equal(mana - 3, Member(0).MpRemaining);
        Assert.Equal(40 - Damage("Fireball", "Ogre"), Ogre("Mon_Ogre_Front").HpRemaining);
        Assert.True(Saw("No target."));
        Play("show ButtonCharacter0Primary", "show ButtonCharacter1Secondary", "wait 3.5", "show ButtonCharacter0Primary");
        Assert.True(Saw("ButtonCharacter0Primary: disabled"));
        Assert.True(Saw("ButtonCharacter1Secondary: disabled"));
        Assert.True(Saw("ButtonCharacter0Primary: enabled"));

        // Facing the ogre's back the sword backstabs; the seed rolls a natural 20, a Fighter's
        // critical: twice, and twice again for the backstab.
        Play("key TDP Turn Left", "wait 1");
        Random.InitState(4);
        Play("key TDP Combat Shortcut 2", "wait 0.5");
        Assert.True(Saw("Critical Backstab damage on Ogre!"));
        Assert.Equal(40 - Damage(Member(1).Caption, "Ogre"), Ogre("Mon_Ogre_Back").HpRemaining);

        // Weakened, the blow is halved, rounded up: 2 from the die, no strength bonus and half of
        // level 1 rounded up make 3, so 2, and the backstab doubles it.
        Member(1).EffectiveStrength = 10;
        Member(1).EquipmentPrimary.DamageDice = "1d1+1";
        Party.Instance.AddStatusEffect(Global.Statuses.Weakened, 1, 1);
        Play("wait 5");
        Random.InitState(2);
        Play("key TDP Combat Shortcut 2", "wait 0.5");
        Assert.Equal(4, Damage(Member(1).Caption, "Ogre"));

        // The ogre was placed in the level, with no spawner to tell: it dies all the same.
        Ogre("Mon_Ogre_Back").HpRemaining = 1;
        Play("wait 5");
        Random.InitState(2);
        Play("key TDP Combat Shortcut 2", "wait 0.5");
        Assert.True(Saw("Sound: Ogre_Die"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SecondaryAttackSpendsAnArrowOrManaAndABlindedArcherMissesMore()
    {
        Arrive("Fight_Range");
        Member(0).EquipmentSecondary = Global.Instance.CreateItemDataFromPrefab("Itm_Wand_Iceball");
        Member(2).EquipmentSecondary = Global.Instance.CreateItemDataFromPrefab("Itm_Fight_Bow");
        Member(3).EquipmentSecondary = Global.Instance.CreateItemDataFromPrefab("Itm_Fight_Bow");
        Party.Instance.ArrowCount = 2;
        InterfaceResponse.Instance.SetStateCombatIcons();
        float mana = Member(0).MpRemaining;
        string rogue = Member(2).Caption;

        // The seed rolls a 6: the Rogue (THAC0 5) hits the ogre's AC -3 from 2 up.
        Random.InitState(5);
        Play("click ButtonCharacter2Secondary", "wait 0.5", "click ButtonCharacter0Secondary", "wait 1.5");
        Assert.Equal(1, Party.Instance.ArrowCount);
        int shot = Damage(rogue, "Ogre");
        Assert.Equal(mana - 2, Member(0).MpRemaining);
        Assert.Equal(40 - shot - Damage("Iceball", "Ogre"), Ogre("Mon_Ogre_Front").HpRemaining);

        // Blinded, the same roll misses: blindness adds 6 to his THAC0.
        Party.Instance.AddStatusEffect(Global.Statuses.Blind, 3, 2);
        Play("wait 3.5");
        Random.InitState(5);
        Play("click ButtonCharacter2Secondary", "wait 0.5");
        Assert.True(Saw(rogue + "'s attack missed the Ogre."));
        Assert.Equal(0, Party.Instance.ArrowCount);

        // Out of arrows and out of mana.
        Member(0).MpRemaining = 0;
        Play("wait 5", "click ButtonCharacter2Secondary", "wait 0.5", "click ButtonCharacter0Secondary", "wait 0.5");
        Assert.True(Saw("Weapon requires Arrows!"));
        Assert.True(Saw(Member(0).Caption + " does not have enough Mana to cast that."));

        // The bullseye two cells to the right: AC 2 + 8, hit by the Fighter's (THAC0 3) roll of 18.
        Party.Instance.ArrowCount = 1;
        int xp = Member(3).Xp;
        Play("key TDP Turn Right", "wait 1");
        Random.InitState(3);
        Play("click ButtonCharacter3Secondary", "wait 0.5");
        Assert.True(Saw(Member(3).Caption + "'s attack hit the Bullseye!"));
        Assert.Equal(xp + 25, Member(3).Xp);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SpellsFlyAndBurstOnWhatTheyHitWithDamageOrAStatus()
    {
        Random.InitState(1);
        Arrive("Fight_Lair");
        Member(0).EquipmentPrimary = Global.Instance.CreateItemDataFromPrefab("Itm_Wand_Poison");
        InterfaceResponse.Instance.SetStateCombatIcons();
        Monster shade = Object.FindObjectOfType<Monster>();

        // Alda's poison flies from her side of the party toward the shade three cells ahead.
        Play("click ButtonCharacter0Primary", "wait 0.35");
        Transform spell = GameObject.Find("Effect_Projectile_Poison(Clone)").transform;
        Assert.InRange(spell.position.z, -2f, -1f);
        Play("wait 1");
        Assert.True(spell == null);
        Assert.NotNull(GameObject.Find("Effect_Explosion_Poison(Clone)"));
        Assert.True(Saw("Shade has been Poisoned (3 turns)!"));

        // The shade's own spells burst on the party: damage to every member, or a status.
        Play("wait 12");
        // Each tick is a fifth of a fireball's damage, rounded up.
        Assert.Equal(3, Printed.Count(l => l == "Poison inflicted 2 damage on Shade!"));
        Assert.True(Saw("The Poison effect expired on Shade!"));
        Assert.Equal(shade.TrueHpTotal - 6, shade.HpRemaining);
        Assert.All(Party.Instance.Characters, c => Assert.True(Saw("Spell inflicted 5 damage on " + c.Caption + "!")));
        Play("wait 6");
        Assert.All(Party.Instance.Characters, c => Assert.True(Saw(c.Caption + " has been Weakened (3 turns)!")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MonsterTakesATurnEveryThreeSecondsButNotWhileTheGameIsPaused()
    {
        Random.InitState(5);
        Arrive("Fight_Melee");
        Transform rat = GameObject.Find("Mon_Fight_Rat").transform;

        // The map pauses the game: no turn for the rat.
        Play("click ButtonMap", "wait 1");
        int before = Printed.Count;
        Play("wait 9");
        Assert.DoesNotContain(Printed.Skip(before), l => l.Contains("Rat"));

        // Back in the game the rat bites, teleports to the far point and comes back.
        Play("click ButtonMapClose", "wait 2");
        Assert.Contains(Printed.Skip(before), l => l.StartsWith("Rat inflicted 1 damage on "));
        Play("wait 2");
        Assert.True(Saw("Rat teleported!"));
        Assert.Equal(-3f, rat.position.z, 2);
        Play("wait 4");
        Assert.Equal(-2f, rat.position.z, 2);
        Play("wait 6");
        Assert.Equal(-1f, rat.position.z, 2);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KilledMonsterGivesXpFiresItsSpawnerAndMayDropAReed()
    {
        Random.InitState(1);
        Arrive("Fight_Melee");
        Monster rat = Object.FindObjectOfType<Monster>();

        Play("key TDP Combat Shortcut 2", "wait 0.5");
        Assert.True(Saw(Member(1).Caption + " inflicted"));
        Assert.True(Saw("The Party gained 100 XP."));
        Assert.All(Party.Instance.Characters, c => Assert.Equal(100, c.Xp));
        Assert.True(Saw("Rat dropped a Reed (Red)!"));
        Transform reed = GameObject.Find("Itm_Reed_Red").transform;
        Assert.Equal(-1f, reed.position.z, 0);
        Assert.NotNull(GameObject.Find("Effect_ReedCreation(Clone)"));
        Play("wait 2.5");
        Assert.True(Saw("The way ahead lies open."));
        Assert.False(rat.MyRenderer.enabled);
        Play("key TDP Combat Shortcut 3", "wait 0.5");
        Assert.True(Saw("No target."));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PartyStatusesTickAndExpireTheFallenRegenerateAndAllDownIsGameOver()
    {
        Random.InitState(19);
        Arrive("Fight_Lair");
        string fighter = Member(1).Caption;

        // A poison spell reaches the party; each turn (5 s) it hurts, and after three it expires.
        Play("wait 12.5", "hover SpriteCharacter1StatusPoison");
        Assert.True(Saw(fighter + " has been Poisoned (3 turns)!"));
        Assert.True(Saw("Tooltip: Poisoned"));
        Play("wait 11.5");
        Assert.Equal(3, Printed.Count(l => Regex.IsMatch(l, "^Poison inflicted [1-9]\\d* damage on " + fighter + "!$")));
        Assert.True(Saw("The Poison effect expired on " + fighter + "!"));

        // Alda has fallen, and the fallen regenerate too.
        Assert.True(Saw("Alda has been defeated!"));
        Assert.True(Member(0).IsDead);
        Assert.InRange(Member(0).HpRemaining, 1f, Member(0).EffectiveHpTotal - 1);

        // When the last one falls the game is over, and nobody regenerates any more.
        Play("wait 16");
        Assert.NotNull(GameObject.Find("InterfaceGameOver"));
        float[] hp = Party.Instance.Characters.Select(c => c.HpRemaining).ToArray();
        Play("wait 10");
        Assert.Equal(hp, Party.Instance.Characters.Select(c => c.HpRemaining).ToArray());
        Assert.Empty(Engine.Errors);
    }
}
