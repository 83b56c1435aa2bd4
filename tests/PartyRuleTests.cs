using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of Party (src/Party.cs) that the fights rest on, in location "0": levelling, status
/// effects and their expiry, death and recovery. Party is called directly for the case at hand;
/// the turns (every 5 s) pass through the game.
/// </summary>
public class PartyRuleTests : GameTest
{
    private static Character Member(int index) => Party.Instance.Characters[index];

    [Fact]
    public void XpGainsTheTotemBonusAndEveryXpPerLevelIsALevelWithAPoolPoint()
    {
        Play(ToLocation);
        Party.Instance.TotemCount = 3;
        Party.Instance.LoseHP(1000, "Falling", 3);

        // A party award goes to the living, each raised by 3 percent: 50 gives 52.
        Party.Instance.AwardXp(50);
        Assert.True(Saw("The Party gained 50 XP."));
        Assert.Equal(new[] { 52, 52, 52, 0 }, Party.Instance.Characters.Select(c => c.Xp).ToArray());

        // 2200 + 66 more to the Fighter makes 2318: levels 2 and 3, a pool point each, and the
        // damage taken stays taken.
        Character fighter = Member(1);
        fighter.HpRemaining -= 5;
        float hpTotal = fighter.EffectiveHpTotal;
        Party.Instance.AwardXp(2200, false, 1);
        Assert.True(Saw(fighter.Caption + " gained 2266 XP."));
        Assert.True(Saw(fighter.Caption + " has reached Level 2!"));
        Assert.True(Saw(fighter.Caption + " has reached Level 3!"));
        Assert.Equal(3, fighter.Level);
        Assert.Equal(2, fighter.PointPool);
        // A Fighter's THAC0 is 3 less half the level, rounded up.
        Assert.Equal(1, fighter.Thaco);
        Assert.True(fighter.EffectiveHpTotal > hpTotal);
        Assert.Equal(fighter.EffectiveHpTotal - 5, fighter.HpRemaining);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void StatusEffectsLastThreeToFiveTurnsAndPoisonHurtsEveryTurn()
    {
        Play(ToLocation);
        Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, 5, 1);
        Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, 5, 1);
        Party.Instance.AddStatusEffect(Global.Statuses.Blind, 1, 2);
        Party.Instance.AddStatusEffect(Global.Statuses.Weakened, 9, 3);
        string fighter = Member(1).Caption, rogue = Member(2).Caption, other = Member(3).Caption;
        Assert.True(Saw(fighter + " has been Poisoned (5 turns)!"));
        Assert.True(Saw(fighter + " is already Poisoned."));
        Assert.True(Saw(rogue + " has been Blinded (3 turns)!"));
        Assert.True(Saw(other + " has been Weakened (5 turns)!"));
        Assert.True(InterfaceResponse.Instance.SpriteCharacter1StatusPoison.enabled && InterfaceResponse.Instance.SpriteCharacter2StatusBlind.enabled);

        // Weakened, a character takes a quarter more damage.
        Party.Instance.LoseHP(4, "Trap", 3);
        Assert.True(Saw("Trap inflicted 5 damage on " + other + "!"));

        // Blindness lasts three turns, poison five, hurting every turn (power 5: 1d4 + 11, a fifth).
        Play("wait 15");
        Assert.True(Saw("The Blindness effect expired on " + rogue + "!"));
        Assert.False(Saw("The Poison effect expired"));
        Play("wait 10");
        Assert.True(Saw("The Poison effect expired on " + fighter + "!"));
        Assert.True(Saw("The Weakness effect expired on " + other + "!"));
        Assert.Equal(5, Printed.Count(l => l == "Poison inflicted 2 damage on " + fighter + "!" || l == "Poison inflicted 3 damage on " + fighter + "!"));
        Play("wait 5");
        Assert.False(InterfaceResponse.Instance.SpriteCharacter1StatusPoison.enabled);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheFallenRecoverAtFullHealthUnlessTheWholePartyIsDown()
    {
        Play(ToLocation);
        Character mage = Member(0);
        Party.Instance.LoseMP(3, 0);
        float mana = mage.MpRemaining;
        Play("wait 5");
        Assert.Equal(mana + 1, mage.MpRemaining);

        // Defeated: no statuses, no attacks, no new statuses; one HP back each turn.
        Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, 3, 0);
        Party.Instance.LoseHP(1000, "Falling", 0);
        Party.Instance.AddStatusEffect(Global.Statuses.Blind, 3, 0);
        Assert.True(Saw("Alda has been defeated!"));
        Assert.True(mage.IsDead);
        Assert.False(mage.IsPoisoned || mage.IsBlinded);
        Play("show ButtonCharacter0Primary", "wait 5");
        Assert.True(Saw("ButtonCharacter0Primary: disabled"));
        Assert.Equal(1f, mage.HpRemaining);

        // Back at full health she gets up again.
        Play("wait " + (TurnManager.TurnDuration * mage.EffectiveHpTotal), "show ButtonCharacter0Primary");
        Assert.True(Saw("Alda has recovered!"));
        Assert.False(mage.IsDead);
        Assert.Equal(mage.EffectiveHpTotal, mage.HpRemaining);
        Assert.True(Saw("ButtonCharacter0Primary: enabled"));

        // All down: game over, and no one recovers.
        Party.Instance.LoseHP(500, "Falling");
        Assert.NotNull(GameObject.Find("InterfaceGameOver"));
        Play("wait 10");
        Assert.All(Party.Instance.Characters, c => Assert.Equal(0f, c.HpRemaining));
        Assert.Empty(Engine.Errors);
    }
}
