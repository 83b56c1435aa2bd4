/*
 * Drives one dungeon monster on a tile grid. Each call to TurnPassedMonster schedules PerformTurn,
 * which picks an action from the distance to the party, the tracking state and a stealth roll,
 * then ticks status effects. Movement is one tile per action: UpdateMovementOptions checks it with
 * raycasts from the monster and from four probe children, and MoveForward or a turn coroutine
 * plays it out while keeping the Facing letter and the spawner in step. An attack starts a clip
 * and is resolved a second later in DetermineAttackResult. Damage and statuses arrive through
 * LoseHP, AddStatusEffect and projectile collisions, and DeathCheck ends the monster once, when
 * HpRemaining reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The capsule collider is required because Awake caches it, MoveForward slides its center, and
/// DeathCheck disables it so raycasts stop hitting the body.
/// </summary>
[RequireComponent(typeof(CapsuleCollider))]
public class Monster : MonoBehaviour
{
    /// <summary>
    /// Distance in world units, compared in DetermineAction. Within it, a monster that is not yet
    /// tracking may notice the party through a stealth roll.
    /// </summary>
    public int AwarenessRange = 5;
    public int Ac;
    public float BaseHpTotal { get; set; }
    public float BaseMpTotal { get; set; }
    /// <summary>
    /// Blood is spawned only when a hit asks for it and Bleeds is set, at world height BloodHeight
    /// under the monster.
    /// </summary>
    public bool Bleeds;
    public float BloodHeight = 0.5f;
    public bool BypassesTraps;
    public bool CanBlind;
    public bool CanPoison;
    public bool CanTeleport;
    public bool CanWeaken;
    public string Caption;
    /// <summary>
    /// Passed to Party.CalculateXPBasedOnCR when the monster dies.
    /// </summary>
    public float ChallengeRating;
    /// <summary>
    /// Rolled once for each landed hit by Utility.DiceRoll, before the location power level is
    /// added.
    /// </summary>
    public string DamageDice;
    /// <summary>
    /// Compass letter N, E, S or W, kept in step with the rotation by the turn coroutines and
    /// reported to the spawner. Any other value is left unchanged by them.
    /// </summary>
    public string Facing;
    /// <summary>
    /// LoseHP never leaves this below zero, and DeathCheck relies on that.
    /// </summary>
    public float HpRemaining { get; set; }
    public bool HasAppearDisappear;
    public bool HasAttackAlt;
    public bool HasAttackAltAoe;
    public bool HasHitAlt;
    /// <summary>
    /// Rolled once in Start for the base hit points.
    /// </summary>
    public string HitDice;
    public bool ImmuneToBlind;
    public bool ImmuneToPoison;
    public bool ImmuneToWeaken;
    public bool IsBlinded { get; set; }
    public bool IsDead { get; set; }
    public bool IsFlying;
    /// <summary>
    /// Must be set before Awake for the projectile spawn point to be found. It also enables casting
    /// in ActionMoveTowardsParty.
    /// </summary>
    public bool IsSpellCaster;
    public bool IsTrackingPlayer { get; set; }
    public bool IsWeakened { get; set; }
    /// <summary>
    /// Compared against a d20 roll in two places. For status effects, a roll at or above it lets
    /// the effect land. For spell damage, a roll at or below it halves the damage. So a higher
    /// value favours the monster in both places.
    /// </summary>
    public int MagicResistance;
    public float MpRemaining { get; set; }
    public Animation MyAnimation { get; set; }
    /// <summary>
    /// Optional. Every use in this class checks it for null first.
    /// </summary>
    public MonsterSpawner MyMonsterSpawner { get; set; }
    public Renderer MyRenderer { get; set; }
    /// <summary>
    /// Cached in Awake and used in place of the transform property throughout.
    /// </summary>
    public Transform MyTransform { get; set; }
    /// <summary>
    /// When not empty, names the clip played instead of "Die".
    /// </summary>
    public string OverrideDie = string.Empty;
    /// <summary>
    /// Resting height of the transform. A teleport places the monster at this y, and MoveForward
    /// subtracts it from 0.5 in the collider offset.
    /// </summary>
    public float SpawnHeight;
    /// <summary>
    /// Progress per second through one tile step in MoveForward. A value of 2 finishes the step in
    /// about half a second.
    /// </summary>
    public float SpeedMovement;
    /// <summary>
    /// Same rate for the turn coroutines: t reaches 1 after roughly 1/SpeedTurning seconds.
    /// </summary>
    public float SpeedTurning;
    /// <summary>
    /// Live effects on this monster. ProcessStatusEffects marks entries expired and removes them at
    /// its end. Entries added here store CharacterIndex -1.
    /// </summary>
    public List<StatusEffect> StatusEffects = new List<StatusEffect>();
    /// <summary>
    /// Base attack value. Start derives _effectiveThaco from it, and attacks use only the derived
    /// value.
    /// </summary>
    public int Thaco;
    public float TrueHpTotal { get; set; }
    public float TrueMpTotal { get; set; }
    /// <summary>
    /// Set by PerformAttack or PerformAoeAttack and read a second later by DetermineAttackResult.
    /// It must keep its value until that delayed call fires.
    /// </summary>
    private bool _attackIsAoe;
    /// <summary>
    /// These four flags hold the results of the latest UpdateMovementOptions.
    /// ActionMoveTowardsParty and ActionWander call it first, so they always read fresh values.
    /// </summary>
    private bool _canMoveBackward;
    private bool _canMoveForward;
    private bool _canMoveLeft;
    private bool _canMoveRight;
    /// <summary>
    /// Thaco lowered by one for every three location power levels, computed once in Start.
    /// </summary>
    private int _effectiveThaco;
    /// <summary>
    /// The death flag this class checks. DeathCheck sets it, and the damage, animation and turn
    /// paths return early once it is true.
    /// </summary>
    private bool _isDead;
    /// <summary>
    /// Set by Fall. MoveForward stops sliding as soon as it sees this, leaving vertical movement to
    /// the iTween drop.
    /// </summary>
    private bool _isFalling;
    private CapsuleCollider _myCapsuleCollider;
    /// <summary>
    /// Child transforms found under "Probes" in Awake. The floor and dead-end checks cast from
    /// their positions, so the prefab must contain all four.
    /// </summary>
    private Transform _probeFront;
    private Transform _probeLeft;
    private Transform _probeRear;
    private Transform _probeRight;
    /// <summary>
    /// Origin of cast projectiles.
    /// </summary>
    private Transform _projectileSpawnPoint;

    /// <summary>
    /// Turns toward the party if it is to the side or behind. It then strikes only if the nearest
    /// non-trap collider within one unit ahead is the player.
    /// </summary>
    public void ActionAttackParty()
    {
        // Example: if AngleBetween gives 90 while the monster's y angle is 0, the difference is 90
        // and the monster turns right. 0 against a y angle of 270 gives -270, also a right turn.
        // Any other difference, such as 0, leaves the facing alone.
        int facingDifferential = Utility.AngleBetween(Player.Instance.MyTransform.position, MyTransform.position) - Mathf.RoundToInt(MyTransform.localEulerAngles.y);

        if (facingDifferential == 90 || facingDifferential == -270)
        {
            // A coroutine started by name runs to its first yield at once. It rotates to the end
            // pose, then Slerps back to the start at t 0, so the ray below still points along the
            // old facing. A turn here therefore leaves the strike to a later action.
            StartCoroutine("TurnRight");
        }
        else if (facingDifferential == -90 || facingDifferential == -450)
        {
            StartCoroutine("TurnLeft");
        }
        else if (facingDifferential == 180 || facingDifferential == -180)
        {
            StartCoroutine("TurnAround");
        }

        // The ray starts at height 0.5 and reaches one unit, the length of one tile step, so only
        // a party on the adjacent tile can be struck.
        RaycastHit[] hits = Physics.RaycastAll(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.forward, 1f);
        float closestDistance = 1000f;
        string objectName = string.Empty;

        if (hits.Length > 0)
        {
            foreach (RaycastHit hit in hits)
            {
                // Trapdoors, spears and teleporters are skipped so that such a collider, if
                // nearer, does not hide the player behind it.
                if (!hit.collider.name.Contains("Trapdoor") && !hit.collider.name.Contains("Spears") && !hit.collider.name.Contains("Teleporter"))
                {
                    if (hit.distance < closestDistance)
                    {
                        closestDistance = hit.distance;
                        objectName = hit.collider.name;
                    }
                }
            }

            // Only the nearest remaining hit counts: a wall or monster in between names itself,
            // and no attack is made. Queueing Idle with CompleteOthers returns to idle after the
            // attack clip.
            if (objectName.Contains("Player"))
            {
                PlayAnimationAttack(QueueMode.PlayNow);
                PlayAnimationIdle(QueueMode.CompleteOthers);
            }
        }
    }

    /// <summary>
    /// A spell caster that faces the party within five units may cast instead of moving. Otherwise
    /// the monster takes one step, or one turn, toward the open neighbour tile nearest the party.
    /// </summary>
    public void ActionMoveTowardsParty()
    {
        UpdateMovementOptions();

        bool PlayerInRange = false;
        if (IsSpellCaster)
        {
            // This five-unit ray does not skip trap colliders the way the melee ray does, so
            // whatever collider is nearest must be the player.
            RaycastHit[] hits = Physics.RaycastAll(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.forward, 5f);
            float closestDistance = 1000f;
            string objectName = string.Empty;

            if (hits.Length > 0)
            {
                foreach (RaycastHit hit in hits)
                {
                    if (hit.distance < closestDistance)
                    {
                        closestDistance = hit.distance;
                        objectName = hit.collider.name;
                    }
                }

                if (objectName.Contains("Player"))
                {
                    PlayerInRange = true;
                }
            }
        }

        // The cast also needs a d100 roll at or below MonsterSpellCastChance. When that roll
        // fails, the monster moves instead of casting.
        if (PlayerInRange && Utility.RollD100() <= Global.MonsterSpellCastChance)
        {
            // AttackAlt is started directly here, not through PlayAnimationAttack, so no attack
            // sound plays and no melee result is scheduled.
            MyAnimation.CrossFadeQueued("AttackAlt", 0f, QueueMode.PlayNow);

            Transform projectileTransform = null;

            // Integer Random.Range excludes its upper bound, so this picks one of the five cases 1
            // to 5 with equal chance.
            switch (Random.Range(1, 6))
            {
                case 1:
                    projectileTransform = Instantiate(Resources.Load("Effects/Effect_Projectile_Blindness", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
                    Projectile blindnessProjectile = projectileTransform.GetComponent<Projectile>();
                    // Status spells carry no damage. The Damage field encodes the effect as a band
                    // base plus the power level: 10000 for blindness, 11000 for poison and 12000
                    // for weakness. These are the same bands OnCollisionEnter decodes, so power
                    // level 4 gives 10004.
                    blindnessProjectile.Damage = 10000 + Location.Instance.LocationPowerLevel;
                    blindnessProjectile.Effect = "Blindness";
                    blindnessProjectile.ProjectileForce = Global.ProjectileSpeedCast;
                    blindnessProjectile.Begin(MyTransform);
                    break;

                case 2:
                    projectileTransform = Instantiate(Resources.Load("Effects/Effect_Projectile_Fireball", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
                    Projectile fireballProjectile = projectileTransform.GetComponent<Projectile>();
                    // Fireball and iceball carry real damage from InterfaceResponse at the
                    // location's power level. OnCollisionEnter on a monster treats only values
                    // below 10000 as damage.
                    fireballProjectile.Damage = InterfaceResponse.Instance.GetFireballDamage(Location.Instance.LocationPowerLevel, 0);
                    fireballProjectile.Effect = "Fireball";
                    fireballProjectile.ProjectileForce = Global.ProjectileSpeedCast;
                    fireballProjectile.Begin(MyTransform);
                    break;

                case 3:
                    projectileTransform = Instantiate(Resources.Load("Effects/Effect_Projectile_Iceball", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
                    Projectile iceballProjectile = projectileTransform.GetComponent<Projectile>();
                    iceballProjectile.Damage = InterfaceResponse.Instance.GetIceballDamage(Location.Instance.LocationPowerLevel, 0);
                    iceballProjectile.Effect = "Iceball";
                    iceballProjectile.ProjectileForce = Global.ProjectileSpeedCast;
                    iceballProjectile.Begin(MyTransform);
                    break;

                case 4:
                    projectileTransform = Instantiate(Resources.Load("Effects/Effect_Projectile_Poison", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
                    Projectile poisonProjectile = projectileTransform.GetComponent<Projectile>();
                    poisonProjectile.Damage = 11000 + Location.Instance.LocationPowerLevel;
                    poisonProjectile.Effect = "Poison";
                    poisonProjectile.ProjectileForce = Global.ProjectileSpeedCast;
                    poisonProjectile.Begin(MyTransform);
                    break;

                case 5:
                    projectileTransform = Instantiate(Resources.Load("Effects/Effect_Projectile_Weakness", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
                    Projectile weaknessProjectile = projectileTransform.GetComponent<Projectile>();
                    weaknessProjectile.Damage = 12000 + Location.Instance.LocationPowerLevel;
	                weaknessProjectile.Effect = "Weakness";
                    weaknessProjectile.ProjectileForce = Global.ProjectileSpeedCast;
                    weaknessProjectile.Begin(MyTransform);
                    break;
            }
        }
        else
        {
            // Greedy choice: each open neighbour one unit away is scored by its distance to the
            // party, and the closest wins. Because the test is strict, a tie keeps the earlier of
            // forward, backward, left, right.
            Vector3 testPosition = Vector3.zero;
            float testDistance = 0f;
            // The start value is large enough that any open direction beats it. If none is open,
            // optimalDirection stays "None" and nothing happens this action.
            float closestDistance = 500000f;
            string optimalDirection = "None";

            if (_canMoveForward)
            {
                testPosition = MyTransform.position + (MyTransform.forward * 1f);
                testDistance = Vector3.Distance(testPosition, Player.Instance.MyTransform.position);
                if (testDistance < closestDistance)
                {
                    closestDistance = testDistance;
                    optimalDirection = "Forward";
                }
            }

            if (_canMoveBackward)
            {
                testPosition = MyTransform.position + (MyTransform.forward * -1f);
                testDistance = Vector3.Distance(testPosition, Player.Instance.MyTransform.position);
                if (testDistance < closestDistance)
                {
                    closestDistance = testDistance;
                    optimalDirection = "Backward";
                }
            }

            if (_canMoveLeft)
            {
                testPosition = MyTransform.position + (MyTransform.right * -1f);
                testDistance = Vector3.Distance(testPosition, Player.Instance.MyTransform.position);
                if (testDistance < closestDistance)
                {
                    closestDistance = testDistance;
                    optimalDirection = "Left";
                }
            }

            if (_canMoveRight)
            {
                testPosition = MyTransform.position + (MyTransform.right * 1f);
                testDistance = Vector3.Distance(testPosition, Player.Instance.MyTransform.position);
                if (testDistance < closestDistance)
                {
                    closestDistance = testDistance;
                    optimalDirection = "Right";
                }
            }

            // Only forward changes tiles; the other choices just rotate. A party to the left costs
            // one action to turn left. On a later action, forward now faces that same tile and can
            // be chosen.
            switch (optimalDirection)
            {
                case "Forward":
                    StartCoroutine(MoveForward());
                    break;

                case "Backward":
                    StartCoroutine(TurnAround());
                    break;

                case "Left":
                    StartCoroutine(TurnLeft());
                    break;

                case "Right":
                    StartCoroutine(TurnRight());
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing, so the monster keeps its tile and current clip for this action.
    /// </summary>
    public void ActionRemainIdle()
    {
    }

    /// <summary>
    /// Picks uniformly among the open directions: with forward and left open, each has a one in two
    /// chance. As in pursuit, only forward steps and the others turn in place.
    /// </summary>
    public void ActionWander()
    {
        UpdateMovementOptions();

        // With every direction blocked it falls back to idling, which also keeps the indexing
        // below from running on an empty list.
        if (_canMoveForward || _canMoveBackward || _canMoveLeft || _canMoveRight)
        {
            List<string> movementOptions = new List<string>();

            if (_canMoveForward)
            {
                movementOptions.Add("Forward");
            }

            if (_canMoveBackward)
            {
                movementOptions.Add("Backward");
            }

            if (_canMoveLeft)
            {
                movementOptions.Add("Left");
            }

            if (_canMoveRight)
            {
                movementOptions.Add("Right");
            }

            switch (movementOptions[Random.Range(0, movementOptions.Count)])
            {
                case "Forward":
                    StartCoroutine(MoveForward());
                    break;

                case "Backward":
                    StartCoroutine(TurnAround());
                    break;

                case "Left":
                    StartCoroutine(TurnLeft());
                    break;

                case "Right":
                    StartCoroutine(TurnRight());
                    break;
            }
        }
        else
        {
            ActionRemainIdle();
        }
    }

    /// <summary>
    /// Applies a blind, poison or weakness effect unless one of the same type is still active, the
    /// monster is immune, or it passes its resistance roll. It reports each outcome in the feedback
    /// log.
    /// </summary>
    public void AddStatusEffect(Global.Statuses statusType, int powerLevel)
    {
        bool effectAlreadyExists = false;

        foreach (StatusEffect effect in StatusEffects)
        {
            // Only unexpired entries count. A second effect of a type already active is refused,
            // not stacked or refreshed.
            if (effect.StatusType == statusType && !effect.IsExpired)
            {
                effectAlreadyExists = true;
                break;
            }
        }

        if (!effectAlreadyExists)
        {
            // The duration clamps the power level to 3 through 5 turns: power 1 gives 3, power 4
            // gives 4, power 9 gives 5. PowerLevel itself is stored unclamped and later scales
            // poison damage.
            int turnsRemaining = (powerLevel < 3 ? 3 : (powerLevel > 5 ? 5 : powerLevel));
            // A status type other than these three is never immune. It is added with no feedback
            // line, since the switches below have no case for it.
            bool immune = ((statusType == Global.Statuses.Blind && ImmuneToBlind) || (statusType == Global.Statuses.Poisoned && ImmuneToPoison) || (statusType == Global.Statuses.Weakened && ImmuneToWeaken) ? true : false);
            if (!immune)
            {
                var resistRoll = Utility.RollD20();
                // The effect lands on a roll at or above MagicResistance, on any 20, or whenever
                // the monster is weakened. With MagicResistance 15, a roll of 14 resists.
                if (resistRoll >= MagicResistance || resistRoll == 20 || IsWeakened)
                {
                    // The entry is added now, but IsBlinded and IsWeakened follow it only after
                    // the next ProcessStatusEffects tick.
                    StatusEffects.Add(new StatusEffect() { StatusType = statusType, PowerLevel = powerLevel, IsExpired = false, TurnsRemaining = turnsRemaining, CharacterIndex = -1 });
                    switch (statusType)
                    {
                        case Global.Statuses.Blind:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] has been [" + Global.Instance.ColorSecondary + "]Blinded[-] (" + turnsRemaining + " turns)!");
                            break;

                        case Global.Statuses.Poisoned:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] has been [" + Global.Instance.ColorSecondary + "]Poisoned[-] (" + turnsRemaining + " turns)!");
                            break;

                        case Global.Statuses.Weakened:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] has been [" + Global.Instance.ColorSecondary + "]Weakened[-] (" + turnsRemaining + " turns)!");
                            break;
                    }
                }
                else
                {
                    switch (statusType)
                    {
                        case Global.Statuses.Blind:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] resisted the [" + Global.Instance.ColorSecondary + "]Blindness[-] effect.");
                            break;

                        case Global.Statuses.Poisoned:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] resisted the [" + Global.Instance.ColorSecondary + "]Poison[-] effect.");
                            break;

                        case Global.Statuses.Weakened:
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] resisted the [" + Global.Instance.ColorSecondary + "]Weakness[-] effect.");
                            break;
                    }
                }
            }
            else
            {
                switch (statusType)
                {
                    case Global.Statuses.Blind:
                        Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is immune to [" + Global.Instance.ColorSecondary + "]Blindness[-]!");
                        break;

                    case Global.Statuses.Poisoned:
                        Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is immune to [" + Global.Instance.ColorSecondary + "]Poison[-]!");
                        break;

                    case Global.Statuses.Weakened:
                        Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is immune to [" + Global.Instance.ColorSecondary + "]Weakness[-]!");
                        break;
                }
            }
        }
        else
        {
            switch (statusType)
            {
                case Global.Statuses.Blind:
                    Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is already [" + Global.Instance.ColorSecondary + "]Blinded[-].");
                    break;

                case Global.Statuses.Poisoned:
                    Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is already [" + Global.Instance.ColorSecondary + "]Poisoned[-].");
                    break;

                case Global.Statuses.Weakened:
                    Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] is already [" + Global.Instance.ColorSecondary + "]Weakened[-].");
                    break;
            }
        }
    }

    /// <summary>
    /// Drops the monster to y -1 over one second and applies FallingDamage with the cause Falling.
    /// Setting _isFalling first stops any MoveForward that is under way.
    /// </summary>
    public void Fall()
    {
        _isFalling = true;
        iTween.MoveTo(gameObject, iTween.Hash("y", -1f, "time", 1f, "easetype", iTween.EaseType.easeInOutQuad));
        LoseHP(Global.FallingDamage, "Falling", false, false, false, false);
    }

    /// <summary>
    /// Scales the damage by the critical, backstab and weakness multipliers and a spell resistance
    /// roll, then clamps HP at zero. It plays hit feedback and hands off to DeathCheck. Calls after
    /// death are ignored.
    /// </summary>
    public void LoseHP(float amount, string cause, bool isSpell = false, bool withAnimation = false, bool withBlood = false, bool isBackstab = false, bool isCritical = false)
    {
        if (!_isDead)
        {
            // Any damage, even from a trap or a fall, makes the monster pursue the party from its
            // next action.
            IsTrackingPlayer = true;

            if (withBlood && Bleeds)
            {
                Transform blood = Instantiate(Resources.Load("Effects/Effect_Blood", typeof(Transform))) as Transform;
                blood.name = "Effect_Blood";
                blood.position = new Vector3(MyTransform.position.x, BloodHeight, MyTransform.position.z);
                blood.eulerAngles = new Vector3(MyTransform.eulerAngles.x, Random.Range(0f, 360f), MyTransform.eulerAngles.z);
            }

            // Multipliers stack. 10 damage that is both critical and a backstab becomes 40; if the
            // monster is weakened, that becomes CeilToInt(50) = 50. 7 with weakness alone becomes
            // 8.75, rounded up to 9.
            float damage = (isCritical ? amount * 2f : amount);
            damage = (isBackstab ? (damage * 2f) : damage);
            damage = (IsWeakened ? Mathf.CeilToInt(damage * 1.25f) : damage);

            int roll = Utility.RollD20();

            // Spell resistance is a separate d20 roll. A roll at or below MagicResistance halves
            // the damage rounded up, so 9 becomes 5, but a weakened monster cannot resist.
            if (isSpell && roll <= MagicResistance && !IsWeakened)
            {
                Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] resisted some [" + Global.Instance.ColorSecondary + "]Spell[-] damage.");
                HpRemaining -= Mathf.CeilToInt(damage / 2f);
            }
            else
            {
                HpRemaining -= damage;
            }

            // HP is clamped so that DeathCheck's exact test against zero also catches overkill.
            // Without the clamp, a hit that goes below zero would never kill.
            if (HpRemaining <= 0)
            {
                HpRemaining = 0;
            }

            // The hit sound plays only on a hit the monster survives; DeathCheck plays the die
            // sound instead.
            if (HpRemaining > 0f)
            {
                SoundManager.PlaySFX(Caption + "_Hit", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
            }

            // An empty cause suppresses the feedback line. The named environmental and spell
            // causes below use the secondary colour, and every other cause uses the primary
            // colour.
            if (cause.Length > 0)
            {
                if (isBackstab)
                {
                    if (isCritical)
                    {
                        Location.Instance.Feedback.Add("[" + Global.Instance.ColorPrimary + "]" + cause + "[-] inflicted [" + Global.Instance.ColorNegative + "]" + (roll <= MagicResistance && isSpell ? Mathf.CeilToInt(damage / 2f) : damage) + "[-] [" + Global.Instance.ColorSecondary + "]Critical Backstab[-] damage on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                    }
                    else
                    {
                        Location.Instance.Feedback.Add("[" + Global.Instance.ColorPrimary + "]" + cause + "[-] inflicted [" + Global.Instance.ColorNegative + "]" + (roll <= MagicResistance && isSpell ? Mathf.CeilToInt(damage / 2f) : damage) + "[-] [" + Global.Instance.ColorSecondary + "]Backstab[-] damage on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                    }
                }
                else if (isCritical)
                {
                    Location.Instance.Feedback.Add("[" + (cause == "Poison" || cause == "Fireball" || cause == "Iceball" || cause == "Falling" || cause == "Impaler" ? Global.Instance.ColorSecondary : Global.Instance.ColorPrimary) + "]" + cause + "[-] inflicted [" + Global.Instance.ColorNegative + "]" + (roll <= MagicResistance && isSpell ? Mathf.CeilToInt(damage / 2f) : damage) + "[-] [" + Global.Instance.ColorSecondary + "]Critical[-] damage on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                }
                else
                {
                    Location.Instance.Feedback.Add("[" + (cause == "Poison" || cause == "Fireball" || cause == "Iceball" || cause == "Falling" || cause == "Impaler" ? Global.Instance.ColorSecondary : Global.Instance.ColorPrimary) + "]" + cause + "[-] inflicted [" + Global.Instance.ColorNegative + "]" + (roll <= MagicResistance && isSpell ? Mathf.CeilToInt(damage / 2f) : damage) + "[-] damage on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                }
            }

            // The hit reaction is skipped while walking or attacking, so it does not cut those
            // clips short.
            if (withAnimation && !MyAnimation.IsPlaying("Walk") && !MyAnimation.IsPlaying("Attack") && !MyAnimation.IsPlaying("AttackAlt"))
            {
                PlayAnimationHit(QueueMode.PlayNow);
                PlayAnimationIdle(QueueMode.CompleteOthers);
            }

            // Only a hit of exactly 500 is treated as destruction, and Fall deals exactly that
            // amount. Death then hides the renderers instead of playing the die animation. Any
            // other source that deals 500 is treated the same way, also a 500 spell hit that
            // MagicResistance halves, since the amount is tested before any multiplier.
            DeathCheck((amount == Global.FallingDamage ? true : false), withBlood);
        }
    }

    /// <summary>
    /// Slides the monster one unit along its facing over several frames while the collider stays on
    /// the destination tile. It then returns to idle and reports the new position to the spawner.
    /// </summary>
    public IEnumerator MoveForward()
    {
        Vector3 startPosition = MyTransform.position;
        Vector3 endPosition = MyTransform.position + (MyTransform.forward * 1f);
        float movementDuration = 0f;

        // The walk sound plays only when the party is within AudioOcclusionMedium.
        if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionMedium)
        {
            SoundManager.PlaySFX(Caption + "_Walk", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        PlayAnimationWalk(QueueMode.PlayNow);
        while (movementDuration <= 1f)
        {
            if (_isFalling)
            {
                break;
            }

            // Progress advances by deltaTime times SpeedMovement. The last pass pushes the value
            // past 1, and Mathf.SmoothStep clamps it, so the monster lands exactly on endPosition.
            movementDuration += Time.deltaTime * SpeedMovement;
            MyTransform.position = Vector3.Lerp(startPosition, endPosition, Mathf.SmoothStep(0f, 1f, movementDuration));
            // Both lerps share one factor. As the body moves forward by s, the collider's local
            // offset shrinks from 1 to 1 minus s. With unit scale, the collider therefore sits
            // over the destination tile for the whole step, and rays from other monsters see that
            // tile as taken.
            _myCapsuleCollider.center = Vector3.Lerp(new Vector3(0, 0.5f - SpawnHeight, 1), new Vector3(0, 0.5f - SpawnHeight, 0), Mathf.SmoothStep(0f, 1f, movementDuration));
            yield return null;
        }

        // A fall breaks the loop early and leaves the monster part way. Idle and the spawner
        // update still run.
        PlayAnimationIdle(QueueMode.PlayNow);

        if (MyMonsterSpawner != null)
        {
            MyMonsterSpawner.UpdateLastPosition(MyTransform.position);
        }

        yield return 0;
    }

    /// <summary>
    /// Plays the attack sound and clip, and schedules hit resolution one second later through
    /// PerformAttack or PerformAoeAttack. A dead monster does nothing.
    /// </summary>
    public void PlayAnimationAttack(QueueMode immediacy)
    {
        if (!_isDead)
        {
            SoundManager.PlaySFX(Caption + "_Attack", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);

            if (HasAttackAlt)
            {
                // With HasAttackAlt, a d100 roll above MonsterAoeChance uses the normal attack. At
                // or below it, the alternate clip plays, and that is an area attack only when
                // HasAttackAltAoe is set.
                if (Utility.RollD100() > Global.MonsterAoeChance)
                {
                    // The crossfade lasts 0.25 seconds when played at once and 0.5 when queued
                    // behind another clip. The other animation helpers share this rule.
                    MyAnimation.CrossFadeQueued("Attack", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
                    PerformAttack();
                }
                else
                {
                    MyAnimation.CrossFadeQueued("AttackAlt", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
                    if (HasAttackAltAoe)
                    {
                        PerformAoeAttack();
                    }
                    else
                    {
                        PerformAttack();
                    }
                }
            }
            else
            {
                MyAnimation.CrossFadeQueued("Attack", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
                PerformAttack();
            }
        }
    }

    /// <summary>
    /// Unlike the other helpers, this one has no _isDead guard. It needs none, because DeathCheck
    /// sets _isDead before calling it.
    /// </summary>
    public void PlayAnimationDie(QueueMode immediacy)
    {
        MyAnimation.CrossFadeQueued((OverrideDie.Length > 0 ? OverrideDie : "Die"), (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
    }

    /// <summary>
    /// With HasHitAlt, picks Hit or HitAlt on a coin flip.
    /// </summary>
    public void PlayAnimationHit(QueueMode immediacy)
    {
        if (!_isDead)
        {
            if (HasHitAlt)
            {
                if (Utility.FiftyFifty())
                {
                    MyAnimation.CrossFadeQueued("Hit", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
                }
                else
                {
                    MyAnimation.CrossFadeQueued("HitAlt", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
                }
            }
            else
            {
                MyAnimation.CrossFadeQueued("Hit", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
            }
        }
    }

    public void PlayAnimationIdle(QueueMode immediacy)
    {
        if (!_isDead)
        {
            MyAnimation.CrossFadeQueued("Idle", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
        }
    }

    public void PlayAnimationWalk(QueueMode immediacy)
    {
        if (!_isDead)
        {
            MyAnimation.CrossFadeQueued("Walk", (immediacy == QueueMode.PlayNow ? 0.25f : 0.5f), immediacy);
        }
    }

    /// <summary>
    /// Ticks every live effect once per monster turn and rebuilds the blinded and weakened flags
    /// from them. It also deals poison damage and removes expired entries.
    /// </summary>
    public void ProcessStatusEffects()
    {
        // The flags are cleared and rebuilt on each tick, so they are true only while a matching
        // effect was live at this tick.
        IsBlinded = false;
        IsWeakened = false;

        if (StatusEffects.Count > 0)
        {
            foreach (StatusEffect effect in StatusEffects)
            {
                if (!effect.IsExpired)
                {
                    // The decrement happens before the effect applies, so a 3-turn effect acts on
                    // three ticks: 2, 1, then 0, when it also expires. The flag is still set on
                    // the expiring tick, so the effect covers one more action.
                    effect.TurnsRemaining--;

                    if (effect.TurnsRemaining == 0)
                    {
                        effect.IsExpired = true;
                    }

                    switch (effect.StatusType)
                    {
                        case Global.Statuses.Blind:
                            IsBlinded = true;
                            if (effect.IsExpired)
                            {
                                Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Blindness[-] effect expired on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                            }
                            break;

                        case Global.Statuses.Poisoned:
                            // Poison damage is a fifth of a fireball computed at twice the
                            // effect's power, rounded up. It goes through LoseHP as non-spell
                            // damage, so resistance never halves it, and it can kill the monster
                            // in the middle of this loop.
                            LoseHP(Mathf.CeilToInt((InterfaceResponse.Instance.GetFireballDamage(effect.PowerLevel * 2, Location.Instance.LocationPowerLevel) / 5f)), "Poison", false, false, false, false);
                            if (effect.IsExpired)
                            {
                                Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Poison[-] effect expired on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                            }
                            break;

                        case Global.Statuses.Weakened:
                            IsWeakened = true;
                            if (effect.IsExpired)
                            {
                                Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Weakness[-] effect expired on [" + Global.Instance.ColorSecondary + "]" + Caption + "[-]!");
                            }
                            break;
                    }
                }
            }
        }

        // Expired entries are removed after the loop, since removing from the list inside foreach
        // would throw.
        StatusEffects.RemoveAll(x => x.IsExpired);
    }

    /// <summary>
    /// Rolls hit points from HitDice plus a bonus per power level, and derives the effective attack
    /// value. It relies on Awake's cached animation and collider, which Unity provides by calling
    /// Awake before Start.
    /// </summary>
    public void Start()
    {
        BaseHpTotal = Utility.DiceRoll(HitDice, 1);
        // Example: a HitDice roll of 12 at power level 2, with a multiplier of 3, gives 18 hit
        // points. Reduced difficulty halves that, rounded up, to 9. BaseHpTotal keeps the raw
        // roll.
        TrueHpTotal = BaseHpTotal + (Location.Instance.LocationPowerLevel * Global.MonsterHPMultiplier);
        HpRemaining = TrueHpTotal;

        if (Global.Instance.SettingReducedDifficulty)
        {
            TrueHpTotal = Mathf.CeilToInt(TrueHpTotal / 2f);
            HpRemaining = TrueHpTotal;
        }

        // Example: Thaco 18 at power level 7 drops by 2, to 16. DetermineAttackResult adds 6 to
        // that while the monster is blinded.
        _effectiveThaco = Thaco - Mathf.FloorToInt(Location.Instance.LocationPowerLevel / 3);

        PlayAnimationIdle(QueueMode.PlayNow);

        if (Global.Instance.DebugModeMonsters)
        {
            // Debug mode disables the collider, so the monster no longer blocks rays or receives
            // projectile collisions.
            _myCapsuleCollider.enabled = false;
        }
    }

    /// <summary>
    /// Rotates 180 degrees over several frames. Rotate is applied first only to capture the end
    /// rotation; the Slerp at t 0 restores the start before the frame is drawn. Unlike the side
    /// turns, this one plays no turn sound.
    /// </summary>
    public IEnumerator TurnAround()
    {
        float t = 0f;

        Quaternion startRotation = MyTransform.rotation;
        MyTransform.Rotate(0f, 180f, 0f);
        Quaternion endRotation = MyTransform.rotation;

        PlayAnimationWalk(QueueMode.PlayNow);
        t = 0f;
        // The loop exits with t just past 1, but its last Slerp used a smaller value, so the
        // rotation is snapped to the exact end afterwards.
        while (t <= 1f)
        {
            MyTransform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
            yield return null;
            t += (SpeedTurning * Time.deltaTime);
        }

        PlayAnimationIdle(QueueMode.PlayNow);
        MyTransform.rotation = endRotation;

        // Facing is updated only after the rotation completes, so during the turn it still names
        // the old direction.
        switch (Facing)
        {
            case "N":
                Facing = "S";
                break;

            case "E":
                Facing = "W";
                break;

            case "S":
                Facing = "N";
                break;

            case "W":
                Facing = "E";
                break;
        }

        if (MyMonsterSpawner != null)
        {
            MyMonsterSpawner.UpdateLastFacing(Facing);
        }

        yield return 0;
    }

    /// <summary>
    /// A quarter turn to the left seen from above, so N becomes W. It has the same structure as
    /// TurnAround, plus a turn sound when the party is near.
    /// </summary>
    public IEnumerator TurnLeft()
    {
        float t = 0f;

        Quaternion startRotation = MyTransform.rotation;
        MyTransform.Rotate(0f, -90f, 0f);
        Quaternion endRotation = MyTransform.rotation;

        if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionMedium)
        {
            SoundManager.PlaySFX(Caption + "_Turn", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        PlayAnimationWalk(QueueMode.PlayNow);
        t = 0f;
        while (t <= 1f)
        {
            MyTransform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
            yield return null;
            t += (SpeedTurning * Time.deltaTime);
        }

        PlayAnimationIdle(QueueMode.PlayNow);
        MyTransform.rotation = endRotation;

        switch (Facing)
        {
            case "N":
                Facing = "W";
                break;

            case "E":
                Facing = "N";
                break;

            case "S":
                Facing = "E";
                break;

            case "W":
                Facing = "S";
                break;
        }

        if (MyMonsterSpawner != null)
        {
            MyMonsterSpawner.UpdateLastFacing(Facing);
        }

        yield return 0;
    }

    /// <summary>
    /// Schedules this monster's turn after a random delay of 0.1 to 1 second, so monsters that get
    /// the call together act at staggered moments.
    /// </summary>
    public void TurnPassedMonster()
    {
        if (!_isDead)
        {
            Invoke("PerformTurn", Random.Range(0.1f, 1f));
        }
    }

    /// <summary>
    /// A quarter turn the other way, so N becomes E; otherwise the same as TurnLeft.
    /// </summary>
    public IEnumerator TurnRight()
    {
        float t = 0f;

        Quaternion startRotation = MyTransform.rotation;
        MyTransform.Rotate(0f, 90f, 0f);
        Quaternion endRotation = MyTransform.rotation;

        if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionMedium)
        {
            SoundManager.PlaySFX(Caption + "_Turn", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
        }

        PlayAnimationWalk(QueueMode.PlayNow);
        t = 0f;
        while (t <= 1f)
        {
            MyTransform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
            yield return null;
            t += (SpeedTurning * Time.deltaTime);
        }

        PlayAnimationIdle(QueueMode.PlayNow);
        MyTransform.rotation = endRotation;

        switch (Facing)
        {
            case "N":
                Facing = "E";
                break;

            case "E":
                Facing = "S";
                break;

            case "S":
                Facing = "W";
                break;

            case "W":
                Facing = "N";
                break;
        }

        if (MyMonsterSpawner != null)
        {
            MyMonsterSpawner.UpdateLastFacing(Facing);
        }

        yield return 0;
    }

    /// <summary>
    /// Caches components and child transforms for every later method. The renderer is the first one
    /// found among the children, and it is the only one HideMe turns off.
    /// </summary>
    private void Awake()
    {
        MyTransform = transform;
        MyRenderer = GetComponentInChildren<Renderer>();
        MyAnimation = GetComponent<Animation>();
        _myCapsuleCollider = GetComponent<CapsuleCollider>();

        // Other monsters leave _projectileSpawnPoint null. It is read only on the casting branch,
        // which needs IsSpellCaster.
        if (IsSpellCaster)
        {
            _projectileSpawnPoint = MyTransform.Find("ProjectileSpawnPoint");
        }

        _probeFront = MyTransform.Find("Probes/ProbeFront");
        _probeRear = MyTransform.Find("Probes/ProbeRear");
        _probeLeft = MyTransform.Find("Probes/ProbeLeft");
        _probeRight = MyTransform.Find("Probes/ProbeRight");
    }

    /// <summary>
    /// Judges the tile behind the monster, at the rear probe, while the party is more than 1.5
    /// units from that probe. Four one-unit rays from the probe find its exits. It cancels when
    /// there are none, or when the only one is Forward, which leads back to the monster's own tile
    /// when the probe is aligned with the monster. Within 1.5 units it never cancels.
    /// </summary>
    private bool CancelBackwardPosition()
    {
        bool cancel = false;

        List<string> surroundingExits = new List<string>();
        bool checkForward = true;
        bool checkBackward = true;
        bool checkLeft = true;
        bool checkRight = true;

        float distance = Vector3.Distance(_probeRear.position, Player.Instance.MyTransform.position);
        if (distance > 1.5f)
        {
            RaycastHit hit;

            if (Physics.Raycast(new Vector3(_probeRear.position.x, 0.5f, _probeRear.position.z), _probeRear.forward, out hit, 1f))
            {
                // Layers 9 through 12 count as blocking here; a collider on any other layer leaves
                // the exit open.
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkForward = false;
                }

                // A flying monster treats a collider whose name contains _Shaft_ as open,
                // overriding the layer test.
                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkForward = true;
                }
            }

            if (checkForward)
            {
                surroundingExits.Add("Forward");
            }

            if (Physics.Raycast(new Vector3(_probeRear.position.x, 0.5f, _probeRear.position.z), -_probeRear.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkBackward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkBackward = true;
                }
            }

            if (checkBackward)
            {
                surroundingExits.Add("Backward");
            }

            if (Physics.Raycast(new Vector3(_probeRear.position.x, 0.5f, _probeRear.position.z), -_probeRear.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkLeft = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkLeft = true;
                }
            }

            if (checkLeft)
            {
                surroundingExits.Add("Left");
            }

            if (Physics.Raycast(new Vector3(_probeRear.position.x, 0.5f, _probeRear.position.z), _probeRear.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkRight = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkRight = true;
                }
            }

            if (checkRight)
            {
                surroundingExits.Add("Right");
            }

            // Example: walls to the left, right and behind the probe leave only Forward, and the
            // move is cancelled. One open side exit keeps the move allowed.
            if (surroundingExits.Count == 0 || (surroundingExits.Count == 1 && surroundingExits.Contains("Forward")))
            {
                cancel = true;
            }
            else
            {
                cancel = false;
            }
        }

        return cancel;
    }

    /// <summary>
    /// The same test for the tile ahead, at the front probe. Here the exit back to the monster is
    /// Backward, so a tile open only toward the monster is refused.
    /// </summary>
    private bool CancelForwardPosition()
    {
        bool cancel = false;

        List<string> surroundingExits = new List<string>();
        bool checkForward = true;
        bool checkBackward = true;
        bool checkLeft = true;
        bool checkRight = true;

        float distance = Vector3.Distance(_probeFront.position, Player.Instance.MyTransform.position);
        if (distance > 1.5f)
        {
            RaycastHit hit;

            if (Physics.Raycast(new Vector3(_probeFront.position.x, 0.5f, _probeFront.position.z), _probeFront.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkForward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkForward = true;
                }
            }

            if (checkForward)
            {
                surroundingExits.Add("Forward");
            }

            if (Physics.Raycast(new Vector3(_probeFront.position.x, 0.5f, _probeFront.position.z), -_probeFront.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkBackward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkBackward = true;
                }
            }

            if (checkBackward)
            {
                surroundingExits.Add("Backward");
            }

            if (Physics.Raycast(new Vector3(_probeFront.position.x, 0.5f, _probeFront.position.z), -_probeFront.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkLeft = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkLeft = true;
                }
            }

            if (checkLeft)
            {
                surroundingExits.Add("Left");
            }

            if (Physics.Raycast(new Vector3(_probeFront.position.x, 0.5f, _probeFront.position.z), _probeFront.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkRight = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkRight = true;
                }
            }

            if (checkRight)
            {
                surroundingExits.Add("Right");
            }

            if (surroundingExits.Count == 0 || (surroundingExits.Count == 1 && surroundingExits.Contains("Backward")))
            {
                cancel = true;
            }
            else
            {
                cancel = false;
            }
        }

        return cancel;
    }

    /// <summary>
    /// The same test at the left probe, where Right is the exit back to the monster.
    /// </summary>
    private bool CancelLeftPosition()
    {
        bool cancel = false;

        List<string> surroundingExits = new List<string>();
        bool checkForward = true;
        bool checkBackward = true;
        bool checkLeft = true;
        bool checkRight = true;

        float distance = Vector3.Distance(_probeLeft.position, Player.Instance.MyTransform.position);
        if (distance > 1.5f)
        {
            RaycastHit hit;

            if (Physics.Raycast(new Vector3(_probeLeft.position.x, 0.5f, _probeLeft.position.z), _probeLeft.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkForward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkForward = true;
                }
            }

            if (checkForward)
            {
                surroundingExits.Add("Forward");
            }

            if (Physics.Raycast(new Vector3(_probeLeft.position.x, 0.5f, _probeLeft.position.z), -_probeLeft.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkBackward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkBackward = true;
                }
            }

            if (checkBackward)
            {
                surroundingExits.Add("Backward");
            }

            if (Physics.Raycast(new Vector3(_probeLeft.position.x, 0.5f, _probeLeft.position.z), -_probeLeft.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkLeft = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkLeft = true;
                }
            }

            if (checkLeft)
            {
                surroundingExits.Add("Left");
            }

            if (Physics.Raycast(new Vector3(_probeLeft.position.x, 0.5f, _probeLeft.position.z), _probeLeft.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkRight = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkRight = true;
                }
            }

            if (checkRight)
            {
                surroundingExits.Add("Right");
            }

            if (surroundingExits.Count == 0 || (surroundingExits.Count == 1 && surroundingExits.Contains("Right")))
            {
                cancel = true;
            }
            else
            {
                cancel = false;
            }
        }

        return cancel;
    }

    /// <summary>
    /// The same test at the right probe, where Left is the exit back to the monster.
    /// </summary>
    private bool CancelRightPosition()
    {
        bool cancel = false;

        List<string> surroundingExits = new List<string>();
        bool checkForward = true;
        bool checkBackward = true;
        bool checkLeft = true;
        bool checkRight = true;

        float distance = Vector3.Distance(_probeRight.position, Player.Instance.MyTransform.position);
        if (distance > 1.5f)
        {
            RaycastHit hit;

            if (Physics.Raycast(new Vector3(_probeRight.position.x, 0.5f, _probeRight.position.z), _probeRight.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkForward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkForward = true;
                }
            }

            if (checkForward)
            {
                surroundingExits.Add("Forward");
            }

            if (Physics.Raycast(new Vector3(_probeRight.position.x, 0.5f, _probeRight.position.z), -_probeRight.forward, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkBackward = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkBackward = true;
                }
            }

            if (checkBackward)
            {
                surroundingExits.Add("Backward");
            }

            if (Physics.Raycast(new Vector3(_probeRight.position.x, 0.5f, _probeRight.position.z), -_probeRight.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkLeft = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkLeft = true;
                }
            }

            if (checkLeft)
            {
                surroundingExits.Add("Left");
            }

            if (Physics.Raycast(new Vector3(_probeRight.position.x, 0.5f, _probeRight.position.z), _probeRight.right, out hit, 1f))
            {
                if (hit.collider.gameObject.layer == 9 || hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 11 || hit.collider.gameObject.layer == 12)
                {
                    checkRight = false;
                }

                if (hit.collider.gameObject.name.Contains("_Shaft_") && IsFlying)
                {
                    checkRight = true;
                }
            }

            if (checkRight)
            {
                surroundingExits.Add("Right");
            }

            if (surroundingExits.Count == 0 || (surroundingExits.Count == 1 && surroundingExits.Contains("Left")))
            {
                cancel = true;
            }
            else
            {
                cancel = false;
            }
        }

        return cancel;
    }

    /// <summary>
    /// Runs the death sequence once, when HP is exactly zero: it disables the collider, awards
    /// experience, tells the spawner and plays the die sound. With destroyed set, the renderers are
    /// hidden at once. Otherwise the die clip plays and DissolveMe may drop a reed, then hides the
    /// body.
    /// </summary>
    private void DeathCheck(bool destroyed, bool withBlood = true)
    {
        if (HpRemaining == 0 && !_isDead)
        {
            _isDead = true;

            // Disabling the collider first means the body no longer blocks movement rays or
            // catches projectiles while the die clip plays.
            _myCapsuleCollider.enabled = false;

            // Experience is awarded at the moment of death, from ChallengeRating, before any clip
            // finishes.
            Party.Instance.AwardXp(Party.Instance.CalculateXPBasedOnCR(ChallengeRating));

            // A monster placed in the level has no spawner to tell.
            if (MyMonsterSpawner != null)
            {
                MyMonsterSpawner.UpdateMonsterDied();
            }
            SoundManager.PlaySFX(Caption + "_Die", false, 0f, Random.Range(Global.AudioVariationLowThreshold, 1f), Random.Range(Global.AudioVariationLowThreshold, 1f), MyTransform.position, null, SoundDuckingSetting.DoNotDuck);

            if (destroyed)
            {
                Global.Instance.RenderersOff(MyTransform);
            }
            else
            {
                PlayAnimationDie(QueueMode.PlayNow);
                DissolveMe();
            }

            // Check if the monster is hovering over a shaft
            if (IsFlying)
            {
                // If a 1.5-unit ray straight down finds nothing, the flying monster drops to y -1
                // in half a second.
                RaycastHit[] hits = Physics.RaycastAll(MyTransform.position, -MyTransform.up, 1.5f);
                if (hits.Length == 0)
                {
                    iTween.MoveTo(gameObject, iTween.Hash("y", -1f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
                }
            }
        }
    }

    /// <summary>
    /// Chooses one action per turn by distance. An adjacent party means attack, or possibly
    /// teleport. Within AwarenessRange, the monster pursues if tracking, or makes a stealth check
    /// if not. Farther away, it pursues if tracking, or else idles or wanders at even odds.
    /// </summary>
    private void DetermineAction()
    {
        if (!_isDead)
        {
            var distance = Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position);

            // 1.25 covers the four tiles next to the monster, not the diagonal ones, which are
            // about 1.41 away.
            if (distance <= 1.25f)
            {
                // Adjacency alone starts tracking, without a stealth roll.
                IsTrackingPlayer = true;

                // A teleporter beside the party rolls MonsterTeleportChance. On success it jumps
                // to the tagged point farthest from itself. With no such point, or after a failed
                // roll, it attacks.
                if (CanTeleport)
                {
                    if (Utility.RollD100() <= Global.MonsterTeleportChance)
                    {
                        GameObject[] teleportPoints = GameObject.FindGameObjectsWithTag("MonsterTeleportPoint");
                        float farthestDistance = 0f;
                        GameObject teleportPoint = null;

                        foreach (GameObject go in teleportPoints)
                        {
                            // Strict greater-than keeps the first of several equally distant
                            // points.
                            if (Vector3.Distance(go.transform.position, MyTransform.position) > farthestDistance)
                            {
                                farthestDistance = Vector3.Distance(go.transform.position, MyTransform.position);
                                teleportPoint = go;
                            }
                        }

                        if (teleportPoint != null)
                        {
                            SoundManager.PlaySFX("Teleport", false, 0f, 1f, 1f, MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
                            // The new y is SpawnHeight, not the height of the point.
                            MyTransform.position = new Vector3(teleportPoint.transform.position.x, SpawnHeight, teleportPoint.transform.position.z);
                            Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] teleported!");
                        }
                        else
                        {
                            ActionAttackParty();
                        }
                    }
                    else
                    {
                        ActionAttackParty();
                    }
                }
                else
                {
                    ActionAttackParty();
                }
            }
            else if (distance <= AwarenessRange && IsTrackingPlayer)
            {
                ActionMoveTowardsParty();
            }
            else if (distance <= AwarenessRange && !IsTrackingPlayer)
            {
                // A d100 roll at or below the party's StealthRating keeps the party unnoticed. A
                // higher roll starts tracking, and the monster moves at once.
                if (Utility.RollD100() <= Party.Instance.StealthRating())
                {
                    if (Utility.FiftyFifty())
                    {
                        ActionRemainIdle();
                    }
                    else
                    {
                        ActionWander();
                    }
                }
                else
                {
                    IsTrackingPlayer = true;
                    ActionMoveTowardsParty();
                }
            }
            else if (IsTrackingPlayer)
            {
                // Once tracking, the monster pursues at any range; no code in this class sets
                // IsTrackingPlayer back to false.
                ActionMoveTowardsParty();
            }
            else if (!IsTrackingPlayer)
            {
                // Reached only when not tracking, since the branch above takes every tracking
                // case. Idle and wander each have an even chance.
                if (Utility.FiftyFifty())
                {
                    ActionRemainIdle();
                }
                else
                {
                    ActionWander();
                }
            }
        }
    }

    /// <summary>
    /// Resolves an attack one second after it began, against the party members alive at that
    /// moment. An area attack tests each of them; a normal attack picks one target. Blindness
    /// shifts the roll by 6: a blinded monster gets 6 added to its attack value, and a blinded
    /// target gets 6 taken from its armour value.
    /// </summary>
    private void DetermineAttackResult()
    {
        int target = -1;
        List<int> livingCharacters = new List<int>();

        // Party indices are kept, so 0 and 1 act as the front row and 2 and 3 as the back row
        // below.
        for (int i = 0; i < Party.Instance.Characters.Count; i++)
        {
            if (!Party.Instance.Characters[i].IsDead)
            {
                livingCharacters.Add(i);
            }
        }

        // With the whole party dead, nothing happens, not even the camera shake.
        if (livingCharacters.Count > 0)
        {
            if (_attackIsAoe)
            {
                // The camera shakes once per area attack, even if every roll misses.
                Player.Instance.ShakeCamera();

                foreach (var characterIndex in livingCharacters)
                {
                    HitResult result = Utility.Hits((IsBlinded ? _effectiveThaco + 6 : _effectiveThaco), (Party.Instance.Characters[characterIndex].IsBlinded ? Party.Instance.Characters[characterIndex].EffectiveAc - 6 : Party.Instance.Characters[characterIndex].EffectiveAc));

                    if (result.hit)
                    {
                        // Area attacks deal half of the dice plus power, rounded up: 7+2 = 9 gives 5.
                        int damage = Mathf.CeilToInt(((float)(Utility.DiceRoll(DamageDice, 1) + Location.Instance.LocationPowerLevel) / 2));
                        if (IsWeakened)
                        {
                            // The halving rounds up: 9 becomes 5.
                            damage = Mathf.CeilToInt(damage / 2f);
                        }
                        Party.Instance.LoseHP(damage, Caption, characterIndex);
                    }
                }
            }
            else
            {
                int roll = Utility.RollD100();

                // One d100 roll both chooses the row and applies FrontRowAttackChance. With a
                // chance of 60, a roll of 45 targets a living front member, picked at even odds
                // when both live. A roll of 80 with only member 3 alive in the back row targets 3.
                // When the chosen row is empty, any living member is picked at random.
                if ((livingCharacters.Contains(0) || livingCharacters.Contains(1)) && (roll <= Global.FrontRowAttackChance))
                {
                    if (livingCharacters.Contains(0) && livingCharacters.Contains(1))
                    {
                        if (Utility.FiftyFifty())
                        {
                            target = 0;
                        }
                        else
                        {
                            target = 1;
                        }
                    }
                    else if (livingCharacters.Contains(0))
                    {
                        target = 0;
                    }
                    else if (livingCharacters.Contains(1))
                    {
                        target = 1;
                    }
                }
                else if ((livingCharacters.Contains(2) || livingCharacters.Contains(3)) && (roll > Global.FrontRowAttackChance))
                {
                    if (livingCharacters.Contains(2) && livingCharacters.Contains(3))
                    {
                        if (Utility.FiftyFifty())
                        {
                            target = 2;
                        }
                        else
                        {
                            target = 3;
                        }
                    }
                    else if (livingCharacters.Contains(2))
                    {
                        target = 2;
                    }
                    else if (livingCharacters.Contains(3))
                    {
                        target = 3;
                    }
                }
                else
                {
                    target = livingCharacters[Random.Range(0, livingCharacters.Count)];
                }

                // With at least one living member, every branch above assigns a target, so this
                // test acts only as a guard.
                if (target != -1)
                {
                    HitResult result = Utility.Hits((IsBlinded ? _effectiveThaco + 6 : _effectiveThaco), (Party.Instance.Characters[target].IsBlinded ? Party.Instance.Characters[target].EffectiveAc - 6 : Party.Instance.Characters[target].EffectiveAc));

                    if (result.hit)
                    {
                        // Example: a damage roll of 6 at power level 3 deals 9. If the monster is
                        // weakened, 9 halves, rounded up, to 5.
                        int damage = Utility.DiceRoll(DamageDice, 1) + Location.Instance.LocationPowerLevel;
                        if (IsWeakened)
                        {
                            damage = Mathf.CeilToInt(damage / 2f);
                        }
                        // A separate d100 roll may knock the party's torch on each landed hit.
                        if (Utility.RollD100() <= Global.CombatBumpTorchChance)
                        {
                            Player.Instance.BumpTorch();
                        }
                        Party.Instance.LoseHP(damage, Caption, target);
                        // Each of the three statuses rolls on its own against
                        // MonsterStatusChanceBase plus the power level, so one hit can inflict
                        // more than one.
                        if (CanBlind && Utility.RollD100() <= Global.MonsterStatusChanceBase + Location.Instance.LocationPowerLevel) { Party.Instance.AddStatusEffect(Global.Statuses.Blind, Location.Instance.LocationPowerLevel, target); }
                        if (CanPoison && Utility.RollD100() <= Global.MonsterStatusChanceBase + Location.Instance.LocationPowerLevel) { Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, Location.Instance.LocationPowerLevel, target); }
                        if (CanWeaken && Utility.RollD100() <= Global.MonsterStatusChanceBase + Location.Instance.LocationPowerLevel) { Party.Instance.AddStatusEffect(Global.Statuses.Weakened, Location.Instance.LocationPowerLevel, target); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// May drop a reed, by MonsterDropChance, and plays the dissolve sound. It hides the renderer
    /// after two seconds, without destroying the object here.
    /// </summary>
    private void DissolveMe()
    {
        if (Utility.RollD100() <= Global.MonsterDropChance)
        {
            PerformSpawn();
        }
        SoundManager.PlaySFX("Dissolve", false, 0f, 1f, 1f, MyTransform.position, null, SoundDuckingSetting.DoNotDuck);
        // Invoke by name requires HideMe to keep that exact name.
        Invoke("HideMe", 2f);
    }

    private void HideMe()
    {
        MyRenderer.enabled = false;
    }

    /// <summary>
    /// Handles any collider whose name contains Projectile, which is expected to carry a Projectile
    /// component. It decodes status bands from Damage, or else applies spell damage, then removes
    /// the projectile and starts pursuit.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.name.Contains("Projectile"))
        {
            Projectile projectile = collision.collider.GetComponent<Projectile>();

            // Band decoding: 10000 to 10999 is blindness, 11000 to 11999 poison, and 12000 or more
            // weakness, each using the excess as the power level. So 12004 gives weakness at power
            // 4.
            if (projectile.Damage >= 10000 && projectile.Damage < 11000)
            {
                AddStatusEffect(Global.Statuses.Blind, (projectile.Damage - 10000));
            }
            else if (projectile.Damage >= 11000 && projectile.Damage < 12000)
            {
                AddStatusEffect(Global.Statuses.Poisoned, (projectile.Damage - 11000));
            }
            else if (projectile.Damage >= 12000)
            {
                AddStatusEffect(Global.Statuses.Weakened, (projectile.Damage - 12000));
            }
            else
            {
                // Values below 10000 are damage, passed as a spell so MagicResistance may halve
                // them. The projectile's Effect becomes the cause shown in feedback.
                LoseHP(projectile.Damage, projectile.Effect, true, false, false, false);
            }

            // The projectile is removed in every branch, including when a status is resisted or
            // the monster is immune.
            projectile.SelfDestruct();

            IsTrackingPlayer = true;
        }
    }

    /// <summary>
    /// Sets the area flag and delays resolution by one second after the clip starts; PerformAttack
    /// below does the same for a single target.
    /// </summary>
    private void PerformAoeAttack()
    {
        _attackIsAoe = true;
        Invoke("DetermineAttackResult", 1f);
    }

    private void PerformAttack()
    {
        _attackIsAoe = false;
        Invoke("DetermineAttackResult", 1f);
    }

    /// <summary>
    /// Drops a red or blue reed at the monster's position, nudged slightly and randomly rotated. No
    /// reed is dropped if the first FloorTile found below the party has PreventDrops set.
    /// </summary>
    private void PerformSpawn()
    {
        // The floor ray starts at the party's position, not the monster's, and reaches five units
        // down.
        RaycastHit[] floorHits = Physics.RaycastAll(Player.Instance.MyTransform.position, Vector3.down, 5f);

        if (floorHits.Length > 0)
        {
            FloorTile floorTile = null;
            foreach (RaycastHit floorHit in floorHits)
            {
                floorTile = floorHit.collider.gameObject.GetComponent<FloorTile>();
                if (floorTile)
                {
                    break;
                }
            }

            if (floorTile && !floorTile.PreventDrops)
            {
                Transform reed = null;

                // A d100 roll at or below RedReedRatio gives red; otherwise blue.
                if (Utility.RollD100() <= Global.RedReedRatio)
                {
                    reed = Instantiate(Resources.Load("Items/Itm_Reed_Red", typeof(Transform))) as Transform;
                    reed.name = "Itm_Reed_Red";
                }
                else
                {
                    reed = Instantiate(Resources.Load("Items/Itm_Reed_Blue", typeof(Transform))) as Transform;
                    reed.name = "Itm_Reed_Blue";
                }

                if (reed != null)
                {
                    // Each offset is 0 to 0.1 or 0 to -0.1 on a coin flip, so the reed lands
                    // within a 0.2-unit square around the monster's centre.
                    float randomX = (Utility.FiftyFifty() ? Random.Range(0f, 0.1f) : Random.Range(-0f, -0.1f));
                    float randomZ = (Utility.FiftyFifty() ? Random.Range(0f, 0.1f) : Random.Range(-0f, -0.1f));
                    reed.position = new Vector3(MyTransform.position.x + randomX, 0f, MyTransform.position.z + randomZ);
                    reed.eulerAngles = new Vector3(MyTransform.eulerAngles.x, Random.Range(0f, 360f), MyTransform.eulerAngles.z);
                    Instantiate(Resources.Load("Effects/Effect_ReedCreation", typeof(Transform)), reed.position, Quaternion.identity);
                }

                Location.Instance.Feedback.Add("[" + Global.Instance.ColorSecondary + "]" + Caption + "[-] dropped a [" + Global.Instance.ColorSecondary + "]" + reed.GetComponent<Item>().Caption + "[-]!");
            }
        }
    }

    /// <summary>
    /// Acts first and ticks effects second. A status added since the last turn therefore changes
    /// behaviour only from the following turn, once the tick has set its flag.
    /// </summary>
    private void PerformTurn()
    {
        if (!_isDead)
        {
            DetermineAction();
            ProcessStatusEffects();
        }
    }

    /// <summary>
    /// Recomputes the four movement flags from scratch. For each direction, a one-unit ray at
    /// height 0.5 against the named layers blocks it, unless a flying monster meets a Shaft-tagged
    /// collider. Next, a downward ray from that side's probe looks for floor obstacles. Last, while
    /// tracking, the dead-end test may cancel the move.
    /// </summary>
    private void UpdateMovementOptions()
    {
        // All four flags start open and are closed by the checks below, so each call forgets
        // earlier results.
        _canMoveForward = true;
        _canMoveBackward = true;
        _canMoveLeft = true;
        _canMoveRight = true;

        RaycastHit hit;
        // Walls, obstacles, barriers, the party and other monsters on these five named layers stop
        // a step; colliders on other layers do not.
        LayerMask monsterCollisionLayerMask = (1 << LayerMask.NameToLayer("Obstacle")) | (1 << LayerMask.NameToLayer("Environment")) | (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Monster")) | (1 << LayerMask.NameToLayer("Barrier"));

        // Check for walls, secrets, monsters, teleporters, etc., forward
        if (Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.forward, out hit, 1f, monsterCollisionLayerMask))
        {
            _canMoveForward = false;

            // Check for shafts
            if (hit.collider.gameObject.tag == "Shaft" && IsFlying)
            {
                _canMoveForward = true;
            }
        }

        // Check for rubble, blocks, raised tiles, floor switches, and pressure plates
        if (_canMoveForward)
        {
            // A one-unit ray down from the front probe finds floor pieces on the tile ahead,
            // recognised by collider name.
            RaycastHit[] allHits = Physics.RaycastAll(_probeFront.position, -_probeFront.up, 1f);

            if (allHits.Length > 0)
            {
                for (int i = 0; i < allHits.Length; i++)
                {
                    // && binds tighter than ||, so the party-distance test applies only to
                    // _Floormat. Floor mats block only while the party is more than 5 units away;
                    // the other named pieces block at any distance.
                    if (allHits[i].collider.name.Contains("Rubble") || allHits[i].collider.name.Contains("Block") || allHits[i].collider.name.Contains("_Raised") || allHits[i].collider.name.Contains("_Floorswitch") || allHits[i].collider.name.Contains("_Floormat") && Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) > 5f)
                    {
                        _canMoveForward = false;
                        break;
                    }
                }
            }
        }

        // Check for nearness to the party and line of sight obstruction, and don't move if going to move between the party and the monster and reduce visibility
        if (IsTrackingPlayer && _canMoveForward && CancelForwardPosition())
        {
            // Evaluated last and only while the step is still open, so the dead-end rays run only
            // for directions that are otherwise usable.
            _canMoveForward = false;
        }

        // Check for walls, secrets, monsters, teleporters, etc., backward
        if (Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), -MyTransform.forward, out hit, 1f, monsterCollisionLayerMask))
        {
            // A backward move is answered with TurnAround rather than a step by both callers.
            _canMoveBackward = false;

            // Check for shafts
            if (hit.collider.gameObject.tag == "Shaft" && IsFlying)
            {
                _canMoveBackward = true;
            }
        }

        // Check for rubble, blocks, raised tiles, floor switches, and pressure plates
        if (_canMoveBackward)
        {
            RaycastHit[] allHits = Physics.RaycastAll(_probeRear.position, -_probeRear.up, 1f);

            if (allHits.Length > 0)
            {
                for (int i = 0; i < allHits.Length; i++)
                {
                    // The same precedence as forward: only floor mats depend on the party's
                    // distance.
                    if (allHits[i].collider.name.Contains("Rubble") || allHits[i].collider.name.Contains("Block") || allHits[i].collider.name.Contains("_Raised") || allHits[i].collider.name.Contains("_Floorswitch") || allHits[i].collider.name.Contains("_Floormat") && Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) > 5f)
                    {
                        _canMoveBackward = false;
                        break;
                    }
                }
            }
        }

        // Check for nearness to the party and line of sight obstruction, and don't move if going to move between the party and the monster and reduce visibility
        if (IsTrackingPlayer && _canMoveBackward && CancelBackwardPosition())
        {
            _canMoveBackward = false;
        }

        // Check for walls, secrets, monsters, teleporters, etc., left
        if (Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), -MyTransform.right, out hit, 1f, monsterCollisionLayerMask))
        {
            _canMoveLeft = false;

            // Check for shafts
            if (hit.collider.gameObject.tag == "Shaft" && IsFlying)
            {
                _canMoveLeft = true;
            }
        }

        // Check for rubble, blocks, raised tiles, floor switches, and pressure plates
        if (_canMoveLeft)
        {
            RaycastHit[] allHits = Physics.RaycastAll(_probeLeft.position, -_probeLeft.up, 1f);

            if (allHits.Length > 0)
            {
                for (int i = 0; i < allHits.Length; i++)
                {
                    // The same precedence as forward: only floor mats depend on the party's
                    // distance.
                    if (allHits[i].collider.name.Contains("Rubble") || allHits[i].collider.name.Contains("Block") || allHits[i].collider.name.Contains("_Raised") || allHits[i].collider.name.Contains("_Floorswitch") || allHits[i].collider.name.Contains("_Floormat") && Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) > 5f)
                    {
                        _canMoveLeft = false;
                        break;
                    }
                }
            }
        }

        // Check for nearness to the party and line of sight obstruction, and don't move if going to move between the party and the monster and reduce visibility
        if (IsTrackingPlayer && _canMoveLeft && CancelLeftPosition())
        {
            _canMoveLeft = false;
        }

        // Check for walls, secrets, monsters, teleporters, etc., right
        if (Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.right, out hit, 1f, monsterCollisionLayerMask))
        {
            _canMoveRight = false;

            // Check for shafts
            if (hit.collider.gameObject.tag == "Shaft" && IsFlying)
            {
                _canMoveRight = true;
            }
        }

        // Check for rubble, blocks, raised tiles, floor switches, and pressure plates
        if (_canMoveRight)
        {
            RaycastHit[] allHits = Physics.RaycastAll(_probeRight.position, -_probeRight.up, 1f);

            if (allHits.Length > 0)
            {
                for (int i = 0; i < allHits.Length; i++)
                {
                    // The same precedence as forward: only floor mats depend on the party's
                    // distance.
                    if (allHits[i].collider.name.Contains("Rubble") || allHits[i].collider.name.Contains("Block") || allHits[i].collider.name.Contains("_Raised") || allHits[i].collider.name.Contains("_Floorswitch") || allHits[i].collider.name.Contains("_Floormat") && Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) > 5f)
                    {
                        _canMoveRight = false;
                        break;
                    }
                }
            }
        }

        // Check for nearness to the party and line of sight obstruction, and don't move if going to move between the party and the monster and reduce visibility
        if (IsTrackingPlayer && _canMoveRight && CancelRightPosition())
        {
            _canMoveRight = false;
        }
    }
}
