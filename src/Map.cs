/*
 * Implements a one-time map pickup. A valid tap hides the map model, adds the active scene's name
 * to Party.Maps, refreshes the map UI and awards 50 XP. After that, _isDeactivated keeps the model
 * hidden and turns further taps into a removed message. Save stores the flag only once it is true,
 * and Start reads it back to hide the model again.
 */
using UnityEngine;
using SpiderWeb;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class Map : MonoBehaviour
{
	public GameObject MapActual { get; set; }
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	private bool _isDeactivated = false;

	public void Action()
	{
		_isDeactivated = true;
		// Only the renderer is turned off; the collider stays, so later taps still reach OnTap.
		MapActual.GetComponent<Renderer>().enabled = false;
		SoundManager.PlaySFX("MapFound", false, 0f, 1f, 1f, MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		
		Location.Instance.Feedback.Add("The [" + Global.Instance.ColorPrimary + "]Party[-] has found a [" + Global.Instance.ColorSecondary + "]Map[-] of [" + Global.Instance.ColorPrimary + "]" + Location.Instance.Caption + "[-]!");
		
		Party.Instance.Maps.Add(SceneManager.GetActiveScene().name);
		InterfaceResponse.Instance.UpdateMap();
		
		Party.Instance.AwardXp(50, false, -1);
	}
	
	public void Save()
	{
		if (_isDeactivated)
		{
			SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":_isDeactivated", _isDeactivated, string.Empty);
		}
	}

	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		// Requires a child named Prop_Map_Actual whose Renderer is what shows or hides the map.
		MapActual = MyTransform.Find("Prop_Map_Actual").gameObject;
	}

	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			if (gesture.Raycast.Hit3D.distance <= Global.TouchDistance)
			{
				if (Global.Instance.IsInteractionEnabled())
				{
					if (UICamera.hoveredObject == null || UICamera.hoveredObject.name == "UI Root")
					{
						if (_isDeactivated)
						{
							Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Map[-] has been removed.");
						}
						else
						{
							Action();
						}
					}
				}
			}
		}
	}
	
	void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":_isDeactivated")) {
			_isDeactivated = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":_isDeactivated");
		}
		else {
			_isDeactivated = false;
		}
		
		if (_isDeactivated)
		{
			MapActual.GetComponent<Renderer>().enabled = false;
		}
	}
}
