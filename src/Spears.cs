/*
 * A floor trap that damages whoever sets off its trigger. The party sets it off at once; a monster
 * that does not bypass traps sets it off one second later, and that monster is held in _monster so
 * RaiseSpears hurts it instead of the party. Raising tweens every child whose name contains
 * "Spear", and the tween callbacks mark the Recordable busy, then schedule a retraction half a
 * second after the raise ends; retraction's completion clears busy again. Disarming turns the
 * collider off, and the disarmed state is saved by Save and restored in Start.
 */
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Spears : MonoBehaviour
{
    public CapsuleCollider MyCollider { get; set; }
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    /// <summary>
    /// Set only by Action or loaded in Start; while true, both OnTriggerEnter and RaiseSpears
    /// return without doing anything.
    /// </summary>
    private bool _isDeactivated;
    /// <summary>
    /// The monster waiting on a delayed raise; null means the next RaiseSpears damages the party
    /// instead.
    /// </summary>
    private Monster _monster;

    /// <summary>
    /// Disarms the trap for good: the flag stops later triggers and pending raises, and the
    /// disabled collider stops new trigger events. Nothing checks whether it was already disarmed,
    /// so a repeat call plays the sound and feedback again.
    /// </summary>
    public void Action()
    {
        _isDeactivated = true;
        MyCollider.enabled = false;
        SoundManager.PlaySFX("TrapDeactivate", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);
        Location.Instance.Feedback.Add(string.Format("An [{0}]Impaler[-] deactivated.", Global.Instance.ColorSecondary));
    }

    public void Deactivate()
    {
        Action();
    }

    public void Save()
    {
        // A key is written only once disarmed, because Start treats a missing key as armed.
        if (_isDeactivated)
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
    }

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
        MyCollider = GetComponent<CapsuleCollider>();
    }

    /// <summary>
    /// Runs when the raise tween completes and delays the retraction by 0.5 s so the spears stay up
    /// briefly.
    /// </summary>
    private void CallRetractSpears()
    {
        Invoke("RetractSpears", .5f);
    }

    private void OnTriggerEnter(Collider other)
    {
        // IsBusy is true while a raise or retract tween runs, so entries during an animation are
        // ignored.
        if (!_isDeactivated && !MyRecordable.IsBusy)
        {
            if (other.name == "_Player")
                RaiseSpears();
            else if (other.tag == "Monster")
            {
                // Stored so the delayed raise damages this monster; another monster entering
                // before that raise replaces it.
                _monster = other.GetComponent<Monster>();
                if (!_monster.BypassesTraps)
                    Invoke("RaiseSpears", 1f);
                else
                    _monster = null;
            }
        }
    }

    private void PostAction()
    {
        // Completion callback of the retract tween; the trap can fire again after this.
        MyRecordable.IsBusy = false;
    }

    private void PreAction()
    {
        // Start callback of both tweens; blocks new triggers and makes a pending delayed raise
        // return early.
        MyRecordable.IsBusy = true;
    }

    private void RaiseSpears()
    {
        // A monster's raise comes a second late, so the trap may have been deactivated or set off
        // by the party meanwhile.
        if (_isDeactivated || MyRecordable.IsBusy)
            return;

        // The raise sound plays only when the player is within AudioOcclusionMedium of the trap.
        if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionMedium)
            SoundManager.PlaySFX("SpearsRaise", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);

        foreach (Transform child in MyTransform)
        {
            if (child.name.Contains("Spear"))
            {
                // Moves each spear child to y = -0.25 over 0.25 s; PreAction runs at the start and
                // CallRetractSpears at the end.
                iTween.MoveTo(child.gameObject,
                    iTween.Hash("y", -0.25f,
                                "time", 0.25f,
                                "onstart", "PreAction",
                                "onstarttarget", gameObject,
                                "oncomplete", "CallRetractSpears",
                                "oncompletetarget", gameObject,
                                "easetype", iTween.EaseType.easeInOutQuad
                               )
                   );
            }
        }

        // The dice expression uses the location power level as the number of d4, e.g. power level
        // 3 gives "3d4+lvl", and the same level is passed alongside.
        var damage = Utility.DiceRoll(string.Format("{0}d4+lvl", Location.Instance.LocationPowerLevel), Location.Instance.LocationPowerLevel);

        // _monster is null when the party set off the trap, so the party takes the damage.
        if (_monster == null)
            Party.Instance.LoseHP(damage, "Impaler");
        else
        {
            _monster.LoseHP(damage, "Impaler");
            // Cleared so the next raise targets the party unless another monster is stored first.
            _monster = null;
        }
    }

    private void RetractSpears()
    {
        if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionMedium)
            SoundManager.PlaySFX("SpearsRetract", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);

        foreach (Transform child in MyTransform)
        {
            if (child.name.Contains("Spear"))
            {
                // Lowers each spear to y = -1 over 1 s; busy is set again at the start and cleared
                // by PostAction at the end.
                iTween.MoveTo(child.gameObject,
                    iTween.Hash("y", -1f,
                                "time", 1f,
                                "onstart", "PreAction",
                                "onstarttarget", gameObject,
                                "oncomplete", "PostAction",
                                "oncompletetarget", gameObject,
                                "easetype", iTween.EaseType.easeInOutQuad
                               )
                   );
            }
        }
    }

    private void Start()
    {
        // Runs after Awake, so MyRecordable is set; the flag is read under the same GlobalId-based
        // key that Save writes.
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
            _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
        else
            _isDeactivated = false;
    }
}
