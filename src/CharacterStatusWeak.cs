/*
 * Shows a "Weakened" tooltip on hover, but only while the character at CharacterIndex is weakened.
 */
using UnityEngine;

public class CharacterStatusWeak : MonoBehaviour {

	// Done on hover over
	public int CharacterIndex; 
	private void OnTooltip(bool show)
	{
		if(Party.Instance.Characters[CharacterIndex].IsWeakened){
			UITooltip.Show("[" + Global.Instance.ColorSecondary + "]Weakened[-]");
		}
	}
}
