using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Barrier that fires its targets once when the party walks into it, then stops blocking; the
/// deactivated state survives saves.
/// </summary>
[RequireComponent (typeof (Recordable), typeof (CapsuleCollider))]
public class MonsterBarrier : MonoBehaviour
{
  #region Public Variables

  public List<string> DeactivationTargets = new List<string>();
  public List<string> Targets = new List<string>();

  #endregion
  #region Private Variables

  private bool _isDeactivated = false;

  #endregion
  #region Properties

  // Cached MonoBehaviours
  public CapsuleCollider MyCollider { get; set; }
  public Recordable MyRecordable { get; set; }
  public Transform MyTransform { get; set; }

  #endregion

  #region Public Functions

  public void Action()
  {
      Deactivate();
  }

  // Deactivate the barrier, once
  public void Deactivate()
  {
    if (_isDeactivated)
    {
      return;
    }

    // React to the barrier's deactivation
    StartCoroutine(Location.Instance.ActionTargets(Targets, 0f));
    StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
    // Set before the collider is disabled so a second trigger in the same frame cannot fire the
    // targets again.
    _isDeactivated = true;

    // Then disable its collider
    MyCollider.enabled = false;
  }

  public void Save()
  {
    // Only a deactivated barrier writes a key; Start reads a missing key as still active.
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
    MyCollider = GetComponent<CapsuleCollider>();
  }

  // If the player runs into this barrier while it is still active...
  void OnTriggerEnter (Collider other)
  {
    // Only the object named "_Player" sets the barrier off, and only while it is still active.
    if (!_isDeactivated && other.name == "_Player")
    {
      Deactivate();
    }
  }

  // Start this instance when all other objects are in a known good state.
  void Start()
  {
    // Record has been taken previously, so stop all further actions
    if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId)))
    {
      // Restoring the state here does not rerun the targets, so a loaded barrier only loses its
      // collider.
      _isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId));
    }
    else
    {
      _isDeactivated = false;
    }

    if (_isDeactivated)
    {
      // Then disable its collider
      MyCollider.enabled = false;
    }
  }
  #endregion
}
