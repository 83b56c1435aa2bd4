/*
 * Previews, on hover, the Dexterity modifier of the character open on the sheet after one more
 * point. It adds one to EffectiveDexterity, runs the result through the modifier table, and shows
 * it in the negative or positive color by sign.
 */
using UnityEngine;

public class AbilityPointDexterity : MonoBehaviour {

	// Done on hover over
	private void OnTooltip(bool show)
	{
		// Example: 13 becomes 14, giving +2 in the positive color.
		if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveDexterity  + 1) < 0){
			UITooltip.Show("New Bonus [" + Global.Instance.ColorNegative + "](" + (Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveDexterity  + 1) + ")[-]"));
		}
		else if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveDexterity  + 1) == 0){
			UITooltip.Show("New Bonus (0)");
		}
		else if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveDexterity  + 1) > 0){
			UITooltip.Show("New Bonus [" + Global.Instance.ColorPositive + "](+" + (Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveDexterity  + 1) + ")[-]"));
		}
	}

}
