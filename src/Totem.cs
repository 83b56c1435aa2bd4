/*
 * A collectible statue: one tap adds to the party's TotemCount, reports the new XP bonus, plays an
 * extra sound when the count reaches Global.TotemMaximum, tells its parent the spawn was taken,
 * and destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Totem : MonoBehaviour
{
    public Transform MyTransform { get; set; }

    private bool _blockAdditionalTaps;

    public void Action()
    {
        // Destroy is deferred to the end of the frame, so this flag stops a second tap in the
        // meantime from counting twice.
        _blockAdditionalTaps = true;
        SoundManager.PlaySFX("Totem", position: Player.Instance.MyTransform.position);
        Party.Instance.TotemCount++;
        // The bonus shown is TotemCount itself, e.g. a third statue reports 3%.
        Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] found a [{1}]Statue Of Andokost[-]! [{2}]Party[-] [{3}]XP[-] bonus is now [{4}]{5}[-]%.",
                                                     Global.Instance.ColorPrimary,
                                                     Global.Instance.ColorSecondary,
                                                     Global.Instance.ColorPrimary,
                                                     Global.Instance.ColorSecondary,
                                                     Global.Instance.ColorPositive,
                                                     Party.Instance.TotemCount));
        // Equality plays the fanfare once, exactly when the count reaches the maximum.
        if (Party.Instance.TotemCount == Global.TotemMaximum)
            SoundManager.PlaySFX("FoundAllStatues", delay: 1.5f, position: Player.Instance.MyTransform.position);

        // DontRequireReceiver lets a parent without a SpawnTaken method pass silently.
        if (MyTransform.parent != null)
            MyTransform.parent.SendMessage("SpawnTaken", "Totem", SendMessageOptions.DontRequireReceiver);

        Destroy(gameObject);
    }

    private void Awake()
    {
        MyTransform = transform;
    }

    private void OnTap(TapGesture gesture)
    {
        if (!Player.Instance.IsMoving)
        {
            if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled())
            {
                if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
                {
                    if (!_blockAdditionalTaps)
                        Action();
                }
            }
        }
    }
}
