/*
 * A wall tapestry that the party tears down with a tap, which hides the child mesh
 * "Prop_Tapestry_Actual" and disables this object's collider so it can't be tapped again. The torn
 * state is saved under the Recordable's GlobalId and applied again in Start, so a torn tapestry
 * stays hidden after a reload.
 */
using UnityEngine;

[RequireComponent(typeof(Recordable), typeof(BoxCollider))]
public class Tapestry : MonoBehaviour {
    public Recordable MyRecordable { get; set; }
    public Transform MyTransform { get; set; }

    private bool _isDeactivated;
    private Transform _tapestryActual;

    public void Action() {
        // Guards against a second tear playing the sound and feedback again.
        if(!_isDeactivated) {
            SoundManager.PlaySFX("TapestryTear", newDuckingSetting: SoundDuckingSetting.DoNotDuck, position: MyTransform.position);

            _isDeactivated = true;
            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] tore down a [{1}]Tapestry[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));

            _tapestryActual.GetComponent<Renderer>().enabled = false;
            GetComponent<Collider>().enabled = false;
        }
    }

    public void Save() {
        if(_isDeactivated)
            SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
    }

    private void Awake() {
        MyRecordable = GetComponent<Recordable>();
        MyTransform = transform;
        _tapestryActual = MyTransform.Find("Prop_Tapestry_Actual");
    }

    private void OnTap(TapGesture gesture) {
        if(!Player.Instance.IsMoving) {
            // A tap counts only when the raycast hit lies within TouchDistance and interaction is
            // enabled.
            if(gesture.Raycast.Hit3D.distance <= Global.TouchDistance && Global.Instance.IsInteractionEnabled()) {
                // Taps over any UI element other than the root are ignored.
                if(UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
                    Action();
            }
        }
    }

    private void Start() {
        if(SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
            _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
        else
            _isDeactivated = false;

        // Reapplies the torn look on load without the sound or feedback.
        if(_isDeactivated) {
            _tapestryActual.GetComponent<Renderer>().enabled = false;
            GetComponent<Collider>().enabled = false;
        }
    }
}
