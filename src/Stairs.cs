using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Stairs : MonoBehaviour
{
    /// <summary>
    /// The spawn point is a number, while the facing is a compass letter string.
    /// </summary>
    public string DestinationFacing; // The initial facing when entering the next location.
    public string DestinationLocation; // The location that we're going to, i.e.: "Undercroft".
    public int DestinationSpawnPoint; // The spawn point we're coming from, i.e.: '1' or '2'.
    public bool Descends; // Whether this set of stairs descends.

    public void Action()
    {
        // Interaction stays blocked from here through the scene load; this class never unblocks
        // it.
        Global.Instance.BlockInteraction("Stairs");
        Invoke("BeginTransition", 1f);
    }

    private void BeginTransition()
    {
        // The autosave is taken before the loader fields change, so it records the current
        // location.
        SaveLoad.Instance.ExecuteSaveGame(SaveLoad.Instance.GetAutosaveName());
        Global.Instance.LoaderLocation = DestinationLocation;
        Global.Instance.LoaderSpawnPoint = DestinationSpawnPoint;
        Global.Instance.LoaderFacing = DestinationFacing;
        iTween.CameraFadeAdd();
        iTween.CameraFadeTo(iTween.Hash("amount", 0.5f, "time", 4f));
        SoundManager.PlaySFX("Stairs", delay: 0.5f, position: Player.Instance.MyTransform.position);
        // The load is timed to match the four-second fade.
        Invoke("LoadNewLocation", 4f);
    }

    private void LoadNewLocation()
    {
        Global.Instance.LoadLocation(DestinationLocation, DestinationSpawnPoint, DestinationFacing, false);
    }
}
