/*
 * Previews, on hover, the Intellect modifier of the character open on the sheet after one more
 * point. It adds one to EffectiveIntellect, maps that through the modifier table, and colors the
 * result by sign.
 */
using UnityEngine;

public class AbilityPointIntellect : MonoBehaviour {

	// Done on hover over
	private void OnTooltip(bool show)
	{
		// Example: 9 becomes 10, which maps to 0 and is shown uncolored as "New Bonus (0)".
		if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveIntellect  + 1) < 0){
			UITooltip.Show("New Bonus [" + Global.Instance.ColorNegative + "](" + (Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveIntellect  + 1) + ")[-]"));
		}
		else if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveIntellect  + 1) == 0){
			UITooltip.Show("New Bonus (0)");
		}
		else if(Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveIntellect  + 1) > 0){
			UITooltip.Show("New Bonus [" + Global.Instance.ColorPositive + "](+" + (Utility.GetAbilityModifier(Party.Instance.Characters[InterfaceResponse.Instance._characterSheetIndex].EffectiveIntellect  + 1) + ")[-]"));
		}
	}
}
