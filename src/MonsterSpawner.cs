/*
 * Spawns one monster when the scene starts and keeps per-spawner state in SaveLoad under keys
 * prefixed with the Recordable's GlobalId. Start loads the deactivation flag, the remembered
 * monster type, the last facing and the last X/Z position, falling back to defaults when a key is
 * missing, and then calls PerformSpawn unless the spawner is deactivated. PerformSpawn picks a
 * prefab name, instantiates it from Resources, places and rotates it, and sets the monster's
 * MyMonsterSpawner to this spawner. UpdateLastFacing, UpdateLastPosition and UpdateMonsterDied
 * change the state that Save writes, and Start relies on Awake having already cached MyRecordable
 * and MyTransform.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent (typeof (Recordable))]
public class MonsterSpawner : MonoBehaviour
{
  public List<string> DeactivationTargets = new List<string>();
  /// <summary>
  /// In PerformSpawn the first true flag in declaration order wins. If none is set, the type comes
  /// from the location's Inhabitants list instead.
  /// </summary>
  public bool MonsterTypeBat1 = false;
  public bool MonsterTypeBat2 = false;
  public bool MonsterTypeBat3 = false;
  public bool MonsterTypeDevourer1 = false;
  public bool MonsterTypeDevourer2 = false;
  public bool MonsterTypeDevourer3 = false;
  public bool MonsterTypeGolem1 = false;
  public bool MonsterTypeGolem2 = false;
  public bool MonsterTypeGolem3 = false;
  public bool MonsterTypeMole1 = false;
  public bool MonsterTypeMole2 = false;
  public bool MonsterTypeMole3 = false;
  public bool MonsterTypeOgre1 = false;
  public bool MonsterTypeOgre2 = false;
  public bool MonsterTypeOgre3 = false;
  public bool MonsterTypeRat1 = false;
  public bool MonsterTypeShadow1 = false;
  public bool MonsterTypeSkeleton1 = false;
  public bool MonsterTypeSkeleton2 = false;
  public bool MonsterTypeSkeleton3 = false;
  public List<string> Targets = new List<string>();
  
  /// <summary>
  /// This is set by UpdateMonsterDied or loaded in Start, and once true, Start skips PerformSpawn
  /// so no monster appears.
  /// </summary>
  private bool _isDeactivated = false;
  private string _monsterLastFacing;
  private float _monterLastX = 0f;
  private float _monterLastZ = 0f;
  /// <summary>
  /// An empty value means no random inhabitant has been chosen yet. After PerformSpawn picks one,
  /// it is kept so a reload respawns the same kind. Save reads its Length, so Save must run after
  /// Start has assigned it.
  /// </summary>
  private string _spawnedMonsterType;
  
  // Cached MonoBehaviours
  public Recordable MyRecordable { get; set; }
  public Transform MyTransform { get; set; }
  
  public void Save()
  {
    if (_isDeactivated)
    {
      SaveLoad.Instance.SaveBool(string.Format("{0}:_isDeactivated", MyRecordable.GlobalId), _isDeactivated);
    }
    // A value is present only after a random pick or a load, so spawners with a fixed type flag
    // write nothing here.
    if (_spawnedMonsterType.Length > 0)
    {
      SaveLoad.Instance.SaveString(string.Format("{0}:_spawnedMonsterType", MyRecordable.GlobalId), _spawnedMonsterType);
    }
    // Facing and position are written on every save, so a restored monster reappears where it last
    // stood rather than at the spawner.
    SaveLoad.Instance.SaveString(string.Format("{0}:_monsterLastFacing", MyRecordable.GlobalId), _monsterLastFacing);
    SaveLoad.Instance.SaveFloat(string.Format("{0}:_monterLastX", MyRecordable.GlobalId), _monterLastX);
    SaveLoad.Instance.SaveFloat(string.Format("{0}:_monterLastZ", MyRecordable.GlobalId), _monterLastZ);
  }

  public void UpdateLastFacing(string newFacing)
  {
    _monsterLastFacing = newFacing;
  }

  /// <summary>
  /// Only X and Z are kept, because on respawn the height comes from the monster's SpawnHeight.
  /// </summary>
  public void UpdateLastPosition(Vector3 newPosition)
  {
    _monterLastX = newPosition.x;
    _monterLastZ = newPosition.z;
  }
  
  public void UpdateMonsterDied()
  {
    // Even though the monster died, we want to mark this spawner as done so it does not spawn a new one
    if (Targets.Count > 0 || DeactivationTargets.Count > 0)
    {
      // Both coroutines are given a 2 second delay. The _isDeactivated flag below is set even when
      // both lists are empty, so the next Save marks the spawner as done.
      StartCoroutine(Location.Instance.ActionTargets(Targets, 2f));
      StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 2f));
    }
    _isDeactivated = true;
  }

  
  #region Event Functions

  // Called when the behaviour starts working
  void Awake()
  {
    // Cache objects.
    MyRecordable = GetComponent<Recordable>();
    MyTransform = transform;
  }
  
  /// <summary>
  /// The type is chosen first, then the monster is instantiated, and placement is last because it
  /// needs both the instance and its Monster component.
  /// </summary>
  private void PerformSpawn()
  {
    // 1) We need to see what possible spawns there are. Most will be static-defined monsters or maybe a high-level monster
    string populatedMonsterType = string.Empty;
    if (MonsterTypeBat1)
    {
      populatedMonsterType = "Mon_Bat_1";
    }
    else if (MonsterTypeBat2)
    {
      populatedMonsterType = "Mon_Bat_2";
    }
    else if (MonsterTypeBat3)
    {
      populatedMonsterType = "Mon_Bat_3";
    }
    else if (MonsterTypeDevourer1)
    {
      populatedMonsterType = "Mon_Devourer_1";
    }
    else if (MonsterTypeDevourer2)
    {
      populatedMonsterType = "Mon_Devourer_2";
    }
    else if (MonsterTypeDevourer3)
    {
      populatedMonsterType = "Mon_Devourer_3";
    }
    else if (MonsterTypeGolem1)
    {
      populatedMonsterType = "Mon_Golem_1";
    }
    else if (MonsterTypeGolem2)
    {
      populatedMonsterType = "Mon_Golem_2";
    }
    else if (MonsterTypeGolem3)
    {
      populatedMonsterType = "Mon_Golem_3";
    }
    else if (MonsterTypeMole1)
    {
      populatedMonsterType = "Mon_Mole_1";
    }
    else if (MonsterTypeMole2)
    {
      populatedMonsterType = "Mon_Mole_2";
    }
    else if (MonsterTypeMole3)
    {
      populatedMonsterType = "Mon_Mole_3";
    }
    else if (MonsterTypeOgre1)
    {
      populatedMonsterType = "Mon_Ogre_1";
    }
    else if (MonsterTypeOgre2)
    {
      populatedMonsterType = "Mon_Ogre_2";
    }
    else if (MonsterTypeOgre3)
    {
      populatedMonsterType = "Mon_Ogre_3";
    }
    else if (MonsterTypeRat1)
    {
      populatedMonsterType = "Mon_Rat_1";
    }
    else if (MonsterTypeShadow1)
    {
      populatedMonsterType = "Mon_Shadow_1";
    }
    else if (MonsterTypeSkeleton1)
    {
      populatedMonsterType = "Mon_Skeleton_1";
    }
    else if (MonsterTypeSkeleton2)
    {
      populatedMonsterType = "Mon_Skeleton_2";
    }
    else if (MonsterTypeSkeleton3)
    {
      populatedMonsterType = "Mon_Skeleton_3";
    }
    else
    {
      populatedMonsterType = string.Empty;
    }
    
    Transform monster = null;

    // 2) We then instantiate this Monster from the Resources. They know which spawner created them so they can recall them
    if (populatedMonsterType.Length > 0)
    {
      // For example, with MonsterTypeGolem2 set, this loads "Monsters/Mon_Golem_2". The rename
      // then replaces the "(Clone)" suffix Unity adds to instantiated objects.
      monster = Instantiate(Resources.Load(string.Format("Monsters/{0}", populatedMonsterType), typeof(Transform))) as Transform;
      monster.name = populatedMonsterType;
    }
    else
    {
      if (_spawnedMonsterType.Length == 0)
      {
        // The integer Random.Range excludes its maximum, so a list of 3 inhabitants gives an index
        // of 0, 1 or 2.
        int i = Random.Range(0, Location.Instance.Inhabitants.Count);
        monster = Instantiate(Resources.Load(string.Format("Monsters/{0}", Location.Instance.Inhabitants[i]), typeof(Transform))) as Transform;
        monster.name = Location.Instance.Inhabitants[i];
        _spawnedMonsterType = Location.Instance.Inhabitants[i];
      }
      else
      {
        monster = Instantiate(Resources.Load(string.Format("Monsters/{0}", _spawnedMonsterType), typeof(Transform))) as Transform;
        monster.name = _spawnedMonsterType;
      }
    }
    
    // 3) Always last, we set the monster in the right place and give them their final placement information and save them for recall/save
    if (monster != null)
    {
      Monster m = monster.GetComponent<Monster>();
      // The monster is lifted to SpawnHeight while the collider centre is shifted down by the same
      // amount around 0.5. For example, SpawnHeight 2 gives a centre of -1.5, which sits at world
      // height 0.5 with unit scale.
      monster.transform.position = new Vector3(_monterLastX, m.SpawnHeight, _monterLastZ);
      monster.GetComponent<CapsuleCollider>().center = new Vector3(0f, 0.5f - m.SpawnHeight, 0f);
      // Spawned monsters are gathered under the TurnManager's transform.
      monster.parent = TurnManager.Instance.MyTransform;
      m.MyMonsterSpawner = this;

      // Apply the last known facing
      if (_monsterLastFacing == "S")
      {
        // "S" copies the spawner's whole rotation, while W, N and E set only the yaw (90, 180 and
        // -90) and keep the monster's own X and Z angles. Any other value leaves the prefab's
        // rotation but is still stored in Facing.
        monster.transform.eulerAngles = MyTransform.eulerAngles;
      }
      if (_monsterLastFacing == "W")
      {
        monster.transform.eulerAngles = new Vector3(monster.transform.eulerAngles.x, 90f, monster.transform.eulerAngles.z);
      }
      if (_monsterLastFacing == "N")
      {
        monster.transform.eulerAngles = new Vector3(monster.transform.eulerAngles.x, 180f, monster.transform.eulerAngles.z);
      }
      if (_monsterLastFacing == "E")
      {
        monster.transform.eulerAngles = new Vector3(monster.transform.eulerAngles.x, -90f, monster.transform.eulerAngles.z);
      }
      m.Facing = _monsterLastFacing;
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
    
    // Collect the last spawned monster, if any

    if (SaveLoad.Instance.KeyExistsString(string.Format("{0}:_spawnedMonsterType", MyRecordable.GlobalId)))
    {
      _spawnedMonsterType = SaveLoad.Instance.LoadString(string.Format("{0}:_spawnedMonsterType", MyRecordable.GlobalId));
    }
    else
    {
      _spawnedMonsterType = string.Empty;
    }

    if (SaveLoad.Instance.KeyExistsString(string.Format("{0}:_monsterLastFacing", MyRecordable.GlobalId)))
    {
      _monsterLastFacing = SaveLoad.Instance.LoadString(string.Format("{0}:_monsterLastFacing", MyRecordable.GlobalId));
    }
    else
    {
      // With no saved facing, "S" makes a fresh monster take the spawner's rotation.
      _monsterLastFacing = "S";
    }

    if (SaveLoad.Instance.KeyExistsFloat(string.Format("{0}:_monterLastX", MyRecordable.GlobalId)))
    {
      _monterLastX = SaveLoad.Instance.LoadFloat(string.Format("{0}:_monterLastX", MyRecordable.GlobalId));
    }
    else
    {
      // With no saved position, the monster starts on the spawner's own X and Z.
      _monterLastX = MyTransform.position.x;
    }

    if (SaveLoad.Instance.KeyExistsFloat(string.Format("{0}:_monterLastZ", MyRecordable.GlobalId)))
    {
      _monterLastZ = SaveLoad.Instance.LoadFloat(string.Format("{0}:_monterLastZ", MyRecordable.GlobalId));
    }
    else
    {
      _monterLastZ = MyTransform.position.z;
    }
    
    // The spawn comes last because PerformSpawn reads every value loaded above.
    if (!_isDeactivated)
    {
      PerformSpawn();
    }
  }
  #endregion
}
