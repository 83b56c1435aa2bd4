/*
 * Implements a ladder trigger that reacts only to the object named "_Player". It blocks
 * interaction and stores the destination in Global. After one second, or two if the player must
 * first turn to LadderFacing, Action autosaves and tweens the player one unit down or up with a
 * camera fade. LoadNewLocation then loads the destination location.
 */
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
public class Ladder : MonoBehaviour
{
	public bool Descends = false;
	public string DestinationFacing;
	public string DestinationLocation;
	public int DestinationSpawnPoint;
	public string LadderFacing;

	// Called by: Code
	public void Action()
	{
		SaveLoad.Instance.ExecuteSaveGame(SaveLoad.Instance.GetAutosaveName());
		// The tween starts after a one-second delay, when PreAction is called on this object, and
		// then runs four seconds. The load below is invoked four seconds after Action, while the
		// climb is still moving.
		iTween.MoveBy(Player.Instance.gameObject, iTween.Hash("y", Descends == true ? -1f : 1f, "delay", 1.0f, "time", 4f, "onstart", "PreAction", "onstarttarget", gameObject, "easetype", iTween.EaseType.easeInOutQuad));
		Invoke("LoadNewLocation", 4f);
	}

	// Called by: Code
	void LoadNewLocation()
	{
		Global.Instance.LoadLocation(DestinationLocation, DestinationSpawnPoint, DestinationFacing, false);
	}

	// Called by: Engine
	void OnTriggerEnter(Collider other)
	{
		if (other.name == "_Player")
		{
			// Block ALL interaction on load
			Global.Instance.BlockInteraction("Ladder");

			// Remember before you go sailing off
			Global.Instance.LoaderLocation = DestinationLocation;
			Global.Instance.LoaderSpawnPoint = DestinationSpawnPoint;
			Global.Instance.LoaderFacing = DestinationFacing;

			// Turning adds one second, because TurnToFacing invokes Action a further second later.
			if (Player.Instance.Facing != LadderFacing)
				Invoke("TurnToFacing", 1.0f);
			else
				Invoke("Action", 1.0f);
		}
	}

	// Called by: Code
	void PreAction()
	{
		iTween.CameraFadeAdd();
		// The fade goes to half darkness over the same four seconds as the climb.
		iTween.CameraFadeTo(iTween.Hash("amount", 0.5f, "time", 4.0f));
		SoundManager.PlaySFX("Ladder", false, 0.5f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
	}

	// Called by: Code
	void TurnToFacing()
	{
		switch (LadderFacing)
		{
			case "N":
			Player.Instance.FaceNorth();
			break;

			case "E":
			Player.Instance.FaceEast();
			break;

			case "S":
			Player.Instance.FaceSouth();
			break;

			case "W":
			Player.Instance.FaceWest();
			break;
		}

		Invoke("Action", 1.0f);
	}
}
