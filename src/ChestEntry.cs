/*
 * Shows a chest entry's caption as a tooltip on hover. On a press it plays a click sound at the
 * player's position and, after the global button delay, stores this object's name as the selected
 * chest entry and shows its Description in the interface's information label.
 */
using UnityEngine;

public class ChestEntry : MonoBehaviour
{
    public string Caption { get; set; }
    public string Description { get; set; }

    // **************************************************************
    public void ChestEntry_Pressed()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f,
            Player.Instance.MyTransform.position);
        // The action runs only after ButtonPressDelay seconds, so the selection and label update
        // follow the click sound rather than happening on the same frame.
        Invoke("ChestEntry_Action", Global.Instance.ButtonPressDelay);
    }

    // **************************************************************
    private void ChestEntry_Action()
    {
        InterfaceResponse.Instance.SelectedChestEntry = gameObject.name;
        InterfaceResponse.Instance.LabelChestEntryInformation.text = Description;
    }

    // **************************************************************
    private void OnTooltip(bool show)
    {
        if (show)
        {
            UITooltip.Show(string.Format("[{0}]{1}[-]", Global.Instance.ColorSecondary, Caption));
        }
        else
        {
            UITooltip.Hide();
        }
    }
}
