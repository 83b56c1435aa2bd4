using UnityEngine;

public class OnDropCharacterPortrait : MonoBehaviour
{
	#region Variables
	/// <summary>
	/// Index into the party's four characters, set per portrait in the scene.
	/// </summary>
	public int characterIndex;
	#endregion

	#region Methods
	/// <summary>
	/// A drag cursor has been dropped on Character<#> Portrait
	/// </summary>
	public void OnDrop()
	{
		// Records which portrait received the drop; the drag handling code reads this index
		// afterwards.
		InterfaceResponse.Instance.OnDropCharacterPortraitIndex = characterIndex;
	}
	#endregion
}
