using UnityEngine;

/// <summary>
/// Attached to each load slot button; the GameObject name is the save slot key.
/// </summary>
public class LoadGameEntry : MonoBehaviour
{
	#region Methods
	/// <summary>
	/// Player has tapped on a LoadGameName button
	/// </summary>
	public void LoadGameEntry_Pressed()
	{
		SoundManager.PlaySFX("Click");
		// The action is delayed by the global button delay so the click sound plays before
		// selection updates.
		Invoke("LoadGameEntry_Action", Global.Instance.ButtonPressDelay);
	}

	/// <summary>
	/// Player has tapped on a LoadGameName button (delayed)
	/// </summary>
	private void LoadGameEntry_Action()
	{
		// The object's name identifies the slot, so renaming a slot button changes which save it
		// points to.
		MainMenu.Instance.SelectedLoadGameEntry = gameObject.name;
		MainMenu.Instance.LabelLoadGameName.text = SaveLoad.Instance.GetCaptionOfEntry(gameObject.name);
	}
	#endregion
}
