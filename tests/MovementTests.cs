/*
 * Each test arrives at a level and sends held and released keys or on-screen buttons through Step.
 * It then compares the player's position, facing and rotation, the printed sounds and messages
 * counted by Count, the save captions and scene loads, and finally checks that Engine.Errors
 * stayed empty.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Moving through a location: steps, turns, the lantern, stairs, ladders and teleporters, and the
/// physics the steps rest on. Levels Mech_Move, Mech_Travel and Mech_Floor: the party arrives at
/// (0, 0.5, 0) facing N, which is -z (E is -x, W +x, S +z); one cell is one unit.
/// </summary>
public class MovementTests : GameTest
{
    /// <summary>
    /// The player's world position; a step on level ground leaves y at the arrival height of 0.5.
    /// </summary>
    private static Vector3 Position => Player.Instance.MyTransform.position;

    /// <summary>A key or on-screen button held long enough for one step or turn.</summary>
    private static string[] Step(string button) => new[] { "hold " + button, "wait 0.2", "release " + button, "wait 0.5" };

    /// <summary>
    /// Counts exact matches only, so a sound that plays once per step can be checked as a number.
    /// </summary>
    private int Count(string line) => Printed.Count(printed => printed == line);

    [Fact]
    public void AStepPassesOtherLayersButStopsAtAnObstacle()
    {
        Arrive("Mech_Move");
        Play(Step("TDP Move Forward"));
        // The first step passes what lies on another layer and reaches z -1.
        Assert.Equal(new Vector3(0f, 0.5f, -1f), Position);
        Play(Step("TDP Move Forward"));
        Assert.Equal(new Vector3(0f, 0.5f, -1f), Position);
        // The second step is blocked and leaves the position unchanged; a blocked step prints no
        // footstep, so only one is counted.
        Assert.Equal(1, Count("Sound: Footstep1"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFloorSwitchFiresOnceWhenSteppedOn()
    {
        Arrive("Mech_Floor");
        Play(Step("TDP Move Forward"));
        Play("wait 3");
        // Stepping onto the switch presses it once and opens one door.
        Assert.Equal(1, Count("Sound: Floorswitch_Down"));
        Assert.Equal(1, Count("A Door opened."));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KeysAndButtonsStepBackAndSidewaysButNotIntoAMonsterNorTowardStairsWithABlock()
    {
        Arrive("Mech_Move");
        Play(Step("TDP Move Backward"));
        // Facing N, a step back goes to +z.
        Assert.Equal(new Vector3(0f, 0.5f, 1f), Position);
        Play(Step("ButtonMoveForward"));
        Play(Step("TDP Strafe Left"));
        // After the forward button returns to the origin, the strafe to the left (W, +x) is
        // refused, so the party stays put.
        Assert.Equal(Vector3.up * 0.5f, Position);
        Play(Step("ButtonMoveRight"));
        // Moving right is E, which is -x; the count of three footsteps covers back, forward and
        // right.
        Assert.Equal(new Vector3(-1f, 0.5f, 0f), Position);

        Play("tap Prop_Block");
        Play(Step("TDP Strafe Right"));
        Assert.True(Saw("The Party picked up a Block."));
        Assert.True(Saw("The Party cannot do that while carrying a Block."));
        // Carrying the block, the strafe toward the stairs is refused with a message and no move.
        Assert.Equal(new Vector3(-1f, 0.5f, 0f), Position);
        Assert.Equal(3, Count("Sound: Footstep1"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TurnsAboutFaceAndLookingDownMoveTheViewAndTheCompass()
    {
        Arrive("Mech_Move");
        Play("key TDP Turn Left", "wait 0.5", "show ButtonMap");
        Assert.Equal("W", Player.Instance.Facing);
        // Turning left from N gives W, a yaw of 90; about face from N later gives S, a yaw of 0.
        Assert.Equal(90f, Player.Instance.MyTransform.eulerAngles.y);
        Play(Step("ButtonTurnRight"));
        Play("click ButtonAboutFace", "wait 1", "show ButtonMap");
        Assert.True(Saw("ButtonMap: enabled, sprite Icon_West"));
        Assert.True(Saw("ButtonMap: enabled, sprite Icon_South"));
        Assert.Equal(0f, Player.Instance.MyTransform.eulerAngles.y);

        // Looking down tilts the view and allows no step until the party looks up again.
        Play("key TDP Toggle Look", "wait 0.5");
        // Looking down tilts the view 45 degrees about x, and the following step is ignored.
        Assert.Equal(45f, Player.Instance.MyTransform.eulerAngles.x);
        Play(Step("TDP Move Forward"));
        Assert.Equal(Vector3.up * 0.5f, Position);
        Play("click ButtonLookUpDown", "wait 1");
        Assert.Equal(0f, Player.Instance.MyTransform.eulerAngles.x);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheLanternTogglesOnlyWhenCarried()
    {
        Arrive("Mech_Move");
        Play("key TDP Toggle Lantern", "wait 0.1");
        Assert.True(Saw("The Party does not have the Lantern."));
        // Without the lantern in the inventory the toggle only prints a message.
        Assert.False(Player.Instance.LanternOn);

        Party.Instance.Inventory.Add(Global.Instance.CreateItemDataFromPrefab("Itm_Lantern"));
        Play("click ButtonLantern", "wait 0.5");
        Assert.True(Saw("The Party ignited the Lantern."));
        Assert.True(Player.Instance.LanternOn);
        Play("key TDP Toggle Lantern", "wait 0.1");
        Assert.True(Saw("The Party extinguished the Lantern."));
        Assert.False(Player.Instance.LanternOn);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WalkingIntoStairsAutosavesAndLoadsTheirDestination()
    {
        Arrive("Mech_Travel");
        Play(Step("TDP Move Forward"));
        // The stairs do not move the party.
        Assert.Equal(Vector3.up * 0.5f, Position);
        Play("wait 1");
        // After one second the autosave is the only save.
        Assert.Equal("AutoSave - Mech Travel", SaveLoad.Instance.SaveGames.Single().Caption);
        Play("wait 11");
        Assert.True(Saw("Scene loaded: Loader"));
        Assert.True(Saw("Scene loaded: 0"));
        // The destination scene named "0" puts the party facing E.
        Assert.Equal("E", Player.Instance.Facing);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void BackingIntoStairsTurnsThePartyToThemAndTheTurnHoldsOtherMoves()
    {
        Arrive("Mech_Travel");
        Play("click ButtonAboutFace", "wait 1", "key TDP Move Backward", "wait 0.1");
        // Backing into the stairs first turns the party, and IsMoving is set during that turn.
        Assert.True(Player.Instance.IsMoving);
        Play("wait 0.5");
        Assert.False(Player.Instance.IsMoving);
        // The party ends facing the stairs to the N without having stepped.
        Assert.Equal("N", Player.Instance.Facing);
        Assert.Equal(Vector3.up * 0.5f, Position);
        Play("wait 1");
        Assert.Equal("AutoSave - Mech Travel", SaveLoad.Instance.SaveGames.Single().Caption);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALadderTurnsThePartyAutosavesClimbsAndLoads()
    {
        Arrive("Mech_Travel");
        Play(Step("TDP Strafe Left"));
        Play("wait 1", "show ButtonMap");
        // The ladder turns the party to S before it autosaves and climbs.
        Assert.Equal("S", Player.Instance.Facing);
        Assert.True(Saw("ButtonMap: enabled, sprite Icon_South"));
        Play("wait 1");
        Assert.Equal("AutoSave - Mech Travel", SaveLoad.Instance.SaveGames.Single().Caption);
        Play("wait 2");
        Assert.True(Saw("Sound: Ladder"));
        // During the climb the party rises above its arrival height of 0.5.
        Assert.True(Position.y > 0.6f);
        Play("wait 8");
        Assert.True(Saw("Scene loaded: 0"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TeleportersJumpToTheirPairOrSayItIsOffKeepTheirStateAndOneLoadsItsScene()
    {
        Arrive("Mech_Travel");
        // The location's targets turn one pad off and another on.
        Assert.True(Saw("A Teleporter deactivated."));
        Assert.True(Saw("A Teleporter activated."));

        Play(Step("TDP Strafe Right"));
        Play("wait 0.5", "show ButtonMap");
        Assert.True(Saw("The Party teleported."));
        // Strafing right (E, -x) onto the active pad moves the party to its pair at (-1, 0.5, 3),
        // facing S.
        Assert.Equal(new Vector3(-1f, 0.5f, 3f), Position);
        Assert.Equal("S", Player.Instance.Facing);
        Assert.True(Saw("ButtonMap: enabled, sprite Icon_South"));

        Play(Step("TDP Move Forward"));
        Play("wait 1");
        Assert.True(Saw("This Teleporter's destination is not active."));
        // Stepping S onto a pad whose destination is off prints a message and leaves the party on
        // it at z 4.
        Assert.Equal(new Vector3(-1f, 0.5f, 4f), Position);

        SaveLoad.Instance.ExecuteSaveGame("Mech");
        SaveLoad.Instance.ExecuteLoadGame(SaveLoad.Instance.SaveGames.Single(s => s.Caption == "Mech").Id);
        Play("wait 7");
        // Both pads keep their on and off state through the save and load.
        Assert.False(GameObject.Find("Teleporter_D").GetComponent<Teleporter>().IsOn);
        Assert.True(GameObject.Find("Teleporter_Spare").GetComponent<Teleporter>().IsOn);

        Play(Step("TDP Move Forward"));
        Play("wait 2");
        // Stepping forward again reaches the pad that loads the Credits scene.
        Assert.True(Saw("Scene loaded: Credits"));
        Assert.Empty(Engine.Errors);
    }
}
