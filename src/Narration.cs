using UnityEngine;


/// <summary>
/// One-time message shown when the party enters it, or only when something else calls Action if
/// IsTriggeredManually is set.
/// </summary>
[RequireComponent (typeof (Recordable), typeof (CapsuleCollider))]
public class Narration : MonoBehaviour
{
  #region Public Variables

  public bool IsTriggeredManually = false;
  public bool IsTutorial = false;
  public string NarrationText = string.Empty;

  #endregion
  #region Private Variables

  private bool _isDeactivated = false;

  #endregion
  #region Properties

  // Cached MonoBehaviours
  public Recordable MyRecordable { get; set; }
  public Transform MyTransform { get; set; }

  #endregion

  #region Public Functions

  public void Action()
  {
    if (!_isDeactivated)
    {
      // Marked used even when the text is empty, so a blank narration still counts as shown.
      _isDeactivated = true;
      if (NarrationText.Length > 0)
      {
        Location.Instance.ShowNarration(NarrationText, IsTutorial);
      }
    }
  }

  public void Save()
  {
    // Only a used narration writes a key; a missing key means it has not been shown.
    if (_isDeactivated)
    {
      SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
    }
  }

  #endregion

  #region Event Functions

  void Awake()
  {
    // Cache objects.
    MyRecordable = GetComponent<Recordable>();
    MyTransform = transform;
  }

  // When the player enters this object's trigger.
  void OnTriggerEnter (Collider other)
  {
    if (other.name == "_Player" && !IsTriggeredManually)
    {
      Action();
    }
  }

  // Start this instance when all other objects are in a known good state.
  void Start()
  {
    // Record has been taken previously, so stop all further actions
    if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
    {
      _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
    }
    else
    {
      _isDeactivated = false;
    }
  }
  
  #endregion
}
