/*
 * Polls keyboard and mouse input each frame in Update and forwards it to the InterfaceResponse,
 * Player, Party and DragCursor singletons. Menu, lantern, save and settings keys act once per
 * press and only while Global.Instance.IsInteractionEnabled is true. Movement and turning are also
 * held back until the player has stopped moving, and the held-button ones repeat for as long as
 * the key is down. Combat shortcuts 1 to 4 pick each character's primary or secondary attack and
 * go through the per-character helpers, which check cooldown. The shortcuts check death and
 * cooldown but not IsInteractionEnabled.
 */
using UnityEngine;

/// <summary>
/// Keyboard/mouse controls.
/// </summary>
public class KMControls : MonoBehaviour
{
	#region Methods
	/// <summary>
	/// Initiate Character 0's primary attack
	/// </summary>
	private void Character0PrimaryAttack()
	{
		// Cooldown is checked here, not by the shortcut logic in Update, so a press during
		// cooldown is dropped rather than queued.
		if (!Party.Instance.Characters[0].IsCoolingDown)
		{
			InterfaceResponse.Instance.ActionsAttackPrimary0_Pressed();
		}
	}

	/// <summary>
	/// Initiate Character 0's secondary attack
	/// </summary>
	private void Character0SecondaryAttack()
	{
		// A secondary attack needs both no cooldown and an item in the secondary slot. If either
		// fails, the press is dropped, not redirected to the primary.
		if (!Party.Instance.Characters[0].IsCoolingDown)
		{
			if (Party.Instance.Characters[0].EquipmentSecondary != null)
			{
				InterfaceResponse.Instance.ActionsAttackSecondary0_Pressed();
			}
		}
	}

	/// <summary>
	/// Initiate Character 1's primary attack
	/// </summary>
	private void Character1PrimaryAttack()
	{
		// The character 1 to 3 helpers repeat the character 0 pair with their own index and
		// InterfaceResponse handler.
		if (!Party.Instance.Characters[1].IsCoolingDown)
		{
			InterfaceResponse.Instance.ActionsAttackPrimary1_Pressed();
		}
	}

	/// <summary>
	/// Initiate Character 1's secondary attack
	/// </summary>
	private void Character1SecondaryAttack()
	{
		if (!Party.Instance.Characters[1].IsCoolingDown)
		{
			if (Party.Instance.Characters[1].EquipmentSecondary != null)
			{
				InterfaceResponse.Instance.ActionsAttackSecondary1_Pressed();
			}
		}
	}

	/// <summary>
	/// Initiate Character 2's primary attack
	/// </summary>
	private void Character2PrimaryAttack()
	{
		if (!Party.Instance.Characters[2].IsCoolingDown)
		{
			InterfaceResponse.Instance.ActionsAttackPrimary2_Pressed();
		}
	}

	/// <summary>
	/// Initiate Character 2's secondary attack
	/// </summary>
	private void Character2SecondaryAttack()
	{
		if (!Party.Instance.Characters[2].IsCoolingDown)
		{
			if (Party.Instance.Characters[2].EquipmentSecondary != null)
			{
				InterfaceResponse.Instance.ActionsAttackSecondary2_Pressed();
			}
		}
	}

	/// <summary>
	/// Initiate Character 3's primary attack
	/// </summary>
	private void Character3PrimaryAttack()
	{
		if (!Party.Instance.Characters[3].IsCoolingDown)
		{
			InterfaceResponse.Instance.ActionsAttackPrimary3_Pressed();
		}
	}

	/// <summary>
	/// Initiate Character 3's secondary attack
	/// </summary>
	private void Character3SecondaryAttack()
	{
		if (!Party.Instance.Characters[3].IsCoolingDown)
		{
			if (Party.Instance.Characters[3].EquipmentSecondary != null)
			{
				InterfaceResponse.Instance.ActionsAttackSecondary3_Pressed();
			}
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Button names are numbered from 1 while Party.Characters is indexed from 0, so Sheet 1
		// opens character 0's portrait.
		if (Input.GetButtonDown("TDP Character Sheet 1"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Character0Portrait_Pressed();
			}
		}
		if (Input.GetButtonDown("TDP Character Sheet 2"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Character1Portrait_Pressed();
			}
		}
		if (Input.GetButtonDown("TDP Character Sheet 3"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Character2Portrait_Pressed();
			}
		}
		if (Input.GetButtonDown("TDP Character Sheet 4"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Character3Portrait_Pressed();
			}
		}
		if (Input.GetButtonDown("TDP Toggle Lantern"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				Player.Instance.PlayerLanternToggle();
			}
		}
		if (Input.GetButtonDown("TDP Map"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Map_Pressed();
			}
		}
		if (Input.GetButtonDown("TDP Save Game"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Save_Pressed();
			}
		}
		// Escape is read as a raw key on release, not through a named input button like the
		// others, so the Input Manager does not remap it.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				InterfaceResponse.Instance.Settings_Pressed();
			}
		}
		// GetButton is true on every frame the key is held, so holding it walks step after step.
		// The IsMoving check keeps a new Move coroutine from starting while the player is still
		// moving.
		if (Input.GetButton("TDP Move Forward"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Move("Forward"));
				}
			}
		}
		if (Input.GetButton("TDP Move Backward"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Move("Backward"));
				}
			}
		}
		if (Input.GetButton("TDP Strafe Left"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Move("Left"));
				}
			}
		}
		if (Input.GetButton("TDP Strafe Right"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Move("Right"));
				}
			}
		}
		// Turns repeat while held, like movement. Turn Around and Toggle Look below use
		// GetButtonDown and fire once per press.
		if (Input.GetButton("TDP Turn Left"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Turn("Left"));
				}
			}
		}
		if (Input.GetButton("TDP Turn Right"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.Turn("Right"));
				}
			}
		}
		if (Input.GetButtonDown("TDP Turn Around"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.AboutFace());
				}
			}
		}
		if (Input.GetButtonDown("TDP Toggle Look"))
		{
			if (Global.Instance.IsInteractionEnabled())
			{
				if (!Player.Instance.IsMoving)
				{
					StartCoroutine(Player.Instance.ToggleLook());
				}
			}
		}
		// For character 0, BoundPrimary forces the primary attack. Otherwise the secondary is used
		// unless it can't be: there is no secondary item, a non-mage finds the party arrow count
		// at 0, or a mage's MpRemaining is below the spell cost. For example, a mage with 3 MP and
		// a secondary spell costing 5 falls back to the primary. Dead characters ignore the key.
		if (Input.GetButtonDown("TDP Combat Shortcut 1"))
		{
			if (!Party.Instance.Characters[0].IsDead)
			{
				if (Party.Instance.Characters[0].BoundPrimary)
				{
					Character0PrimaryAttack();
				}
				else
				{
					// Computed for every character but read only in the mage test.
					int spellExpense = Party.Instance.GetSpellExpenseSecondary(0);
					if (Party.Instance.Characters[0].EquipmentSecondary == null) // Primary only
					{
						Character0PrimaryAttack();
					}
					else if (Party.Instance.Characters[0].Profession != "Mage" && Party.Instance.ArrowCount == 0) // Fighter with no arrows
					{
						Character0PrimaryAttack();
					}
					else if (Party.Instance.Characters[0].Profession == "Mage" && Party.Instance.Characters[0].MpRemaining < Party.Instance.Characters[0].GetSpellCost(spellExpense)) // Mage with not enough MP
					{
						Character0PrimaryAttack();
					}
					else
					{
						// Cooldown is checked inside the helper, so a secondary pressed during
						// cooldown does nothing.
						Character0SecondaryAttack();
					}
				}
			}
		}
		// Same rules as shortcut 1, for character 1. Arrows come from the shared party count.
		if (Input.GetButtonDown("TDP Combat Shortcut 2"))
		{
			if (!Party.Instance.Characters[1].IsDead)
			{
				if (Party.Instance.Characters[1].BoundPrimary)
				{
					Character1PrimaryAttack();
				}
				else
				{
					int spellExpense = Party.Instance.GetSpellExpenseSecondary(1);
					if (Party.Instance.Characters[1].EquipmentSecondary == null) // Primary only
					{
						Character1PrimaryAttack();
					}
					else if (Party.Instance.Characters[1].Profession != "Mage" && Party.Instance.ArrowCount == 0) // Fighter with no arrows
					{
						Character1PrimaryAttack();
					}
					else if (Party.Instance.Characters[1].Profession == "Mage" && Party.Instance.Characters[1].MpRemaining < Party.Instance.Characters[1].GetSpellCost(spellExpense)) // Mage with not enough MP
					{
						Character1PrimaryAttack();
					}
					else
					{
						Character1SecondaryAttack();
					}
				}
			}
		}
		// Same rules, for character 2.
		if (Input.GetButtonDown("TDP Combat Shortcut 3"))
		{
			if (!Party.Instance.Characters[2].IsDead)
			{
				if (Party.Instance.Characters[2].BoundPrimary)
				{
					Character2PrimaryAttack();
				}
				else
				{
					int spellExpense = Party.Instance.GetSpellExpenseSecondary(2);
					if (Party.Instance.Characters[2].EquipmentSecondary == null) // Primary only
					{
						Character2PrimaryAttack();
					}
					else if (Party.Instance.Characters[2].Profession != "Mage" && Party.Instance.ArrowCount == 0) // Fighter with no arrows
					{
						Character2PrimaryAttack();
					}
					else if (Party.Instance.Characters[2].Profession == "Mage" && Party.Instance.Characters[2].MpRemaining < Party.Instance.Characters[2].GetSpellCost(spellExpense)) // Mage with not enough MP
					{
						Character2PrimaryAttack();
					}
					else
					{
						Character2SecondaryAttack();
					}
				}
			}
		}
		// Same rules, for character 3.
		if (Input.GetButtonDown("TDP Combat Shortcut 4"))
		{
			if (!Party.Instance.Characters[3].IsDead)
			{
				if (Party.Instance.Characters[3].BoundPrimary)
				{
					Character3PrimaryAttack();
				}
				else
				{
					int spellExpense = Party.Instance.GetSpellExpenseSecondary(3);
					if (Party.Instance.Characters[3].EquipmentSecondary == null) // Primary only
					{
						Character3PrimaryAttack();
					}
					else if (Party.Instance.Characters[3].Profession != "Mage" && Party.Instance.ArrowCount == 0) // Fighter with no arrows
					{
						Character3PrimaryAttack();
					}
					else if (Party.Instance.Characters[3].Profession == "Mage" && Party.Instance.Characters[3].MpRemaining < Party.Instance.Characters[3].GetSpellCost(spellExpense)) // Mage with not enough MP
					{
						Character3PrimaryAttack();
					}
					else
					{
						Character3SecondaryAttack();
					}
				}
			}
		}
		// While the right mouse button is held, the drag cursor is cleared on every frame.
		if (Input.GetMouseButton(1))
		{
			DragCursor.Instance.ClearCursor();
		}
	}
	#endregion
}
