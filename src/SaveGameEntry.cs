using UnityEngine;

/// <summary>
/// This script is attached to the button for each location entry in save menu
/// </summary>
public class SaveGameEntry : MonoBehaviour
{
	#region Methods
	/// <summary>
	/// Player has tapped on a SaveGameName button
	/// </summary>
	public void SaveGameEntry_Pressed()
	{
		// The click is positioned at the player, unlike the load menu click which uses the simple
		// overload.
		SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position);
		Invoke("SaveGameEntry_Action", Global.Instance.ButtonPressDelay);
	}

	/// <summary>
	/// Player has tapped on a SaveGameName button (delayed)
	/// </summary>
	private void SaveGameEntry_Action()
	{
		// The object's name identifies the slot; the caption is copied into an editable field so
		// the player can rename the save.
		InterfaceResponse.Instance.SelectedSaveGameEntry = gameObject.name;
		InterfaceResponse.Instance.TextSaveGameName.value = SaveLoad.Instance.GetCaptionOfEntry(gameObject.name);
	}
	#endregion
}
