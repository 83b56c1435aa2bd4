using UnityEngine;

/// <summary>
/// Spawns up to WaterHoleSpawnLimit reeds per scene load. The count is held only in memory.
/// </summary>
public class WaterHole : MonoBehaviour
{
    #region Variables

    private Transform _myTransform;
    private int _spawns;
    public int WaterHoleSpawnLimit = 3;

    #endregion Variables

    #region Methods

    private void Awake()
    {
        _myTransform = transform;
    }

    /// <summary>
    /// Picks red 60% of the time and blue otherwise. The reed goes on the rim of the hole: one axis
    /// is pinned to an edge (±0.4 in x or ±0.375 in z) and the other is random along it. The count
    /// rises even when no reed was created.
    /// </summary>
    private void PerformSpawn()
    {
        Transform reed = null;

        // Create random Red/Blue reed stalk!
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

        // If we actually got a reed object, assign it to the waterhole, and move it so it's in the hole.
        if (reed != null)
        {
            var x = 0f;
            var z = 0f;

            if (Utility.FiftyFifty())
            {
                x = UnityEngine.Random.Range(-0.4f, 0.4f);
                z = Utility.FiftyFifty() ? -0.375f : 0.375f;
            }
            else
            {
                x = Utility.FiftyFifty() ? -0.4f : 0.4f;
                z = UnityEngine.Random.Range(-0.375f, 0.375f);
            }

            reed.position = new Vector3(_myTransform.position.x + x, 0, _myTransform.position.z + z);
            // The reed is parented to the hole so it moves with it, and its height is fixed at 0.
            reed.eulerAngles = new Vector3(_myTransform.eulerAngles.x, Random.Range(0f, 360f), _myTransform.eulerAngles.z);
            reed.parent = _myTransform;

            Instantiate(Resources.Load("Effects/Effect_ReedCreation", typeof(Transform)), reed.position, Quaternion.identity);
        }

        _spawns++;
    }

    /// <summary>
    /// The first attempt comes 15 to 29 s after Start, then one every 45 to 59 s, each with a 40%
    /// chance. Scheduling stops once the limit is reached.
    /// </summary>
    private void Spawner()
    {
        // 40% chance every call to spawn a reed up to the spawn limit.
        if (Utility.RollD100() <= Global.WaterHoleSpawnChance)
        {
            PerformSpawn();
        }

        // We've not created the max reed yet, schedule a new possible spawn in 45-59 seconds.
        if (_spawns < WaterHoleSpawnLimit)
        {
            Invoke("Spawner", Random.Range(45, 60));
        }
    }

    private void Start()
    {
        _spawns = 0;
        Invoke("Spawner", Random.Range(15, 30));
    }

    #endregion Methods
}
