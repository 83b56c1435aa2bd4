/*
 * Shows a "Blinded" tooltip on hover, but only while the character at CharacterIndex is blinded.
 */
using UnityEngine;

public class CharacterStatusBlind : MonoBehaviour {

	// Done on hover over
	public int CharacterIndex; 
	private void OnTooltip(bool show)
	{
		if(Party.Instance.Characters[CharacterIndex].IsBlinded){
			UITooltip.Show("[" + Global.Instance.ColorSecondary + "]Blinded[-]");
		}
	}
}
