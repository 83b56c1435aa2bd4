/*
 * Shows a "Poisoned" tooltip on hover, but only while the character at CharacterIndex is poisoned.
 */
using UnityEngine;

public class CharacterStatusPoison : MonoBehaviour {

	// Done on hover over
	public int CharacterIndex; 
	private void OnTooltip(bool show)
	{
		if(Party.Instance.Characters[CharacterIndex].IsPoisoned){
			UITooltip.Show("[" + Global.Instance.ColorSecondary + "]Poisoned[-]");
		}
	}
}
