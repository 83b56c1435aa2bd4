/*
 * A switchable teleporter that fires when the player walks into it while it is on. With CausesLoad
 * it plays a sound, blocks interaction and loads a scene or location two seconds later. Otherwise
 * it finds the other teleporter with the same PairId and, if that one is on, the Teleport
 * coroutine moves the player onto it. Landing in the partner's trigger fires its OnTriggerEnter,
 * and the shared Global.Teleporting flag makes that landing end the jump and unblock interaction
 * instead of sending the player back. The on/off state is saved on every Save and restored in
 * Start, falling back to StartsOn.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Teleporter : MonoBehaviour
{
    public bool CausesLoad; // If one of a pair causes a load, indicate that here.
    public string DestinationFacing;
    public string DestinationLocation;
    public string DestinationScene;
    public int DestinationSpawnPoint;
    public string PairId;
    public bool StartsOn;
    /// <summary>
    /// Facing given to the player on arrival at this teleporter; it is read by the partner that
    /// sends the player here.
    /// </summary>
    public string ArrivalFacing = "N";

    public bool IsOn { get; set; }
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    public void Action()
    {
        // Toggles the state with sound and feedback, unlike the silent calls from Start.
        if (IsOn)
            TurnOff(false);
        else
            TurnOn(false);
    }

    public void Save()
    {
        // Written every time, on or off, so a saved state always overrides StartsOn.
        SaveLoad.Instance.SaveBool(string.Format("{0}:IsOn", MyRecordable.GlobalId), IsOn);
    }

    private void Awake()
    {
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
    }

    private void LoadNewLocation()
    {
        Global.Instance.LoadLocation(DestinationLocation, DestinationSpawnPoint, DestinationFacing, true);
    }

    private void LoadNewScene()
    {
        SceneManager.LoadScene(DestinationScene);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "_Player" && IsOn)
        {
            if (CausesLoad)
            {
                Global.Instance.BlockInteraction("Teleporter");
                SoundManager.PlaySFX("Teleport", position: MyTransform.position);

                // A nonempty DestinationScene takes priority; otherwise the location destination
                // is stored in Global's loader fields and then loaded.
                if (DestinationScene.Length > 0)
                    Invoke("LoadNewScene", 2f);
                else
                {
                    Global.Instance.LoaderLocation = DestinationLocation;
                    Global.Instance.LoaderSpawnPoint = DestinationSpawnPoint;
                    Global.Instance.LoaderFacing = DestinationFacing;
                    Invoke("LoadNewLocation", 2f);
                }
            }
            else
            {
                // Searches every Teleporter in the scene for the partner.
                Teleporter[] teleporterList = FindObjectsOfType<Teleporter>();
                foreach (Teleporter t in teleporterList)
                {
                    // Comparing GlobalId skips this teleporter itself, which shares its own
                    // PairId.
                    if (t.PairId == PairId && t.MyRecordable.GlobalId != MyRecordable.GlobalId)
                    {
                        if (t.IsOn)
                        {
                            // The flag is true when the player has just landed here from the
                            // partner, so the jump ends: the flag is cleared and the block set by
                            // Teleport is lifted.
                            if (Global.Instance.Teleporting)
                            {
                                Global.Instance.UnblockInteraction("Teleporter");
                                Global.Instance.Teleporting = false;
                            }
                            else
                                StartCoroutine(Teleport(new Vector3(t.MyTransform.position.x, Player.Instance.MyTransform.position.y, t.MyTransform.position.z), t.ArrivalFacing));
                        }
                        else
                            Location.Instance.Feedback.Add(string.Format("This [{0}]Teleporter[-]'s destination is not active.", Global.Instance.ColorSecondary));

                        // Stops after the first partner found, whether it was on or off.
                        break;
                    }
                }
            }
        }
    }

    private void Start()
    {
        // Start runs after Awake, so MyRecordable is set before the key is built.
        if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:IsOn", MyRecordable.GlobalId)))
            IsOn = SaveLoad.Instance.LoadBool(string.Format("{0}:IsOn", MyRecordable.GlobalId));
        else
            IsOn = StartsOn;

        // Silent calls apply the visuals to match the state without sound or feedback.
        if (IsOn)
            TurnOn(true);
        else
            TurnOff(true);
    }

    /// <summary>
    /// Blocks interaction, waits one second, then moves the player and sets Teleporting;
    /// interaction is unblocked only when the partner's trigger sees that flag.
    /// </summary>
    private IEnumerator Teleport(Vector3 destination, string arrivalFacing)
    {
        Global.Instance.BlockInteraction("Teleporter");
        SoundManager.PlaySFX("Teleport", position: MyTransform.position);

        yield return new WaitForSeconds(1f);

        Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] teleported.", Global.Instance.ColorPrimary));

        Global.Instance.Teleporting = true;
        Player.Instance.MyTransform.position = destination;

        // Maps the facing to yaw: S to 0, W to 90, N to 180, E to -90; any other string leaves the
        // rotation unchanged but is still stored as Facing.
        switch (arrivalFacing)
        {
            case "S":
                Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x,
                                                                      0f,
                                                                      Player.Instance.MyTransform.eulerAngles.z);
                break;
            case "W":
                Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x,
                                                                      90f,
                                                                      Player.Instance.MyTransform.eulerAngles.z);
                break;
            case "N":
                Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x,
                                                                      180f,
                                                                      Player.Instance.MyTransform.eulerAngles.z);
                break;
            case "E":
                Player.Instance.MyTransform.eulerAngles = new Vector3(Player.Instance.MyTransform.eulerAngles.x,
                                                                      -90f,
                                                                      Player.Instance.MyTransform.eulerAngles.z);
                break;
        }
        Player.Instance.Facing = arrivalFacing;
        InterfaceResponse.Instance.UpdateCompassSprite(arrivalFacing);

        yield return null;
    }

    private void TurnOff(bool silent)
    {
        Global.Instance.ParticlesOff(MyTransform);
        Global.Instance.LightsOff(MyTransform);
        Global.Instance.RenderersOff(MyTransform);
        IsOn = false;

        if (!silent)
        {
            // Off and on sounds carry further than the Spears sounds, up to AudioOcclusionLong.
            if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionLong)
                SoundManager.PlaySFX("TeleporterOff", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);

            Location.Instance.Feedback.Add(string.Format("A [{0}]Teleporter[-] deactivated.", Global.Instance.ColorSecondary));
        }
    }

    private void TurnOn(bool silent)
    {
        Global.Instance.RenderersOn(MyTransform);
        Global.Instance.LightsOn(MyTransform);
        Global.Instance.ParticlesOn(MyTransform);
        IsOn = true;

        if (!silent)
        {
            if (Vector3.Distance(Player.Instance.MyTransform.position, MyTransform.position) <= Global.AudioOcclusionLong)
                SoundManager.PlaySFX("TeleporterOn", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);

            Location.Instance.Feedback.Add(string.Format("A [{0}]Teleporter[-] activated.", Global.Instance.ColorSecondary));
        }
    }
}
