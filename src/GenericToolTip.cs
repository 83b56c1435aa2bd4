using UnityEngine;

public class GenericToolTip : MonoBehaviour
{
	//Text to show
	public string TooltipText = string.Empty;
	
	// Display Tooltip
	void OnTooltip(bool show)
	{
		// If OnHover is true, display Tooltip
		if (show)
		{
			// Show TooltipText
			UITooltip.Show(TooltipText);
		}
	}
}
