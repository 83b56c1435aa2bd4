/*
 * Routes the NGUI buttons, drags and hovers of the in-game interface to game actions, through one
 * MonoBehaviour reached by Instance. Most buttons come in pairs. A public _Pressed method checks
 * the shared _pressedButton flag, plays a click and uses Invoke to schedule a private _Action
 * method by name after Global.Instance.ButtonPressDelay; that _Action clears the flag and does the
 * work. Eight modal panels (character sheet, chest, conversation, letter, map, save, settings,
 * sign) share ModalDialogShowing, Global interaction blocking and GamePaused: each Show sets them
 * and each Hide undoes them. Attacks read Party.Instance.ActiveCharacterIndex, cast rays from the
 * player and put the slot on a five-second cooldown that a CompleteAttackN method ends. Awake
 * finds every widget by name before it hides the panels, so the scene must start with all of them
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InterfaceResponse : MonoBehaviour
{
    #region Instance
    /// <summary>
    /// Cached result of the scene search. It stays null until Instance is first read, and it is
    /// refreshed whenever the cached component no longer exists.
    /// </summary>
    private static InterfaceResponse _privateInstance;
    /// <summary>
    /// Scene-wide accessor used by other classes and by this class itself. It only finds a
    /// component that is already in the loaded scene; it never creates one, so it returns null when
    /// the scene has no InterfaceResponse.
    /// </summary>
    public static InterfaceResponse Instance
    {
        get
        {
            // Unity overloads the bool test on objects, so a destroyed component also counts as
            // false here. A reference left over after its GameObject was destroyed, for example by
            // a scene change, leads to a new search instead of being returned.
            if (!_privateInstance)
            {
                // FindObjectOfType returns an active instance or null. If a scene held several
                // InterfaceResponse components, this code does not choose which one gets cached,
                // so the class relies on there being exactly one.
                _privateInstance = (InterfaceResponse)FindObjectOfType(typeof(InterfaceResponse));
            }
            return _privateInstance;
        }
    }
    #endregion

    #region Actions

    /// <summary>
    /// Turns the party around. Like the other debounced handlers, it ignores presses while
    /// _pressedButton is true and while Global interaction is disabled, so a press that arrives
    /// while a modal panel blocks interaction has no effect.
    /// </summary>
    public void ActionsAboutFace_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            // The flag is set before the click sound and the Invoke, so a second press in the same
            // frame is rejected even though the action has not run yet.
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            // Invoke finds the target method by its name at run time. If ActionsAboutFace_Action
            // were renamed and this string left as it is, the press would do nothing and
            // _pressedButton would stay true, blocking every debounced button.
            Invoke("ActionsAboutFace_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Starts a primary attack for party slot 0. While the player carries a block the attack is
    /// refused with the negative sound, and _pressedButton is not touched, so the player can press
    /// again at once after dropping the block.
    /// </summary>
    public void ActionsAttackPrimary0_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                // ActiveCharacterIndex is written now, at press time. ActionsAttackPrimary_Action
                // reads it only after the press delay, so a write to it in between would change
                // whose attack is resolved.
                Party.Instance.ActiveCharacterIndex = 0;
                // The icon turns black and fades back to white over 5 seconds, the same length as
                // the Invoke of CompleteAttack0 set by the action, so the fade roughly tracks the
                // cooldown. The cooldown itself begins only after the press delay.
                SpriteAttackPrimary0.color = Color.black;
                TweenColor.Begin(SpriteAttackPrimary0.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackPrimary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Primary attack for party slot 1. It follows ActionsAttackPrimary0_Pressed step by step, with
    /// index 1 and the slot 1 icon.
    /// </summary>
    public void ActionsAttackPrimary1_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 1;
                SpriteAttackPrimary1.color = Color.black;
                TweenColor.Begin(SpriteAttackPrimary1.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackPrimary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Primary attack for party slot 2. Slots 0 and 2 launch wand projectiles from the left spawn
    /// point, and slot 2 also gets the +1 added to thaco for melee rolls in the action.
    /// </summary>
    public void ActionsAttackPrimary2_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 2;
                SpriteAttackPrimary2.color = Color.black;
                TweenColor.Begin(SpriteAttackPrimary2.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackPrimary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Primary attack for party slot 3. It launches from the right spawn point and, like slot 2,
    /// gets the +1 added to thaco for melee rolls.
    /// </summary>
    public void ActionsAttackPrimary3_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 3;
                SpriteAttackPrimary3.color = Color.black;
                TweenColor.Begin(SpriteAttackPrimary3.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackPrimary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Secondary attack for slot 0. It sets ActiveCharacterIndex and flashes the secondary icon the
    /// same way as the primary handler, then schedules ActionsAttackSecondary_Action, which fires
    /// an arrow or casts from the secondary item.
    /// </summary>
    public void ActionsAttackSecondary0_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 0;
                SpriteAttackSecondary0.color = Color.black;
                TweenColor.Begin(SpriteAttackSecondary0.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackSecondary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Secondary attack for slot 1, identical to ActionsAttackSecondary0_Pressed apart from the
    /// index and the icon.
    /// </summary>
    public void ActionsAttackSecondary1_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 1;
                SpriteAttackSecondary1.color = Color.black;
                TweenColor.Begin(SpriteAttackSecondary1.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackSecondary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Secondary attack for slot 2, identical to ActionsAttackSecondary0_Pressed apart from the
    /// index and the icon.
    /// </summary>
    public void ActionsAttackSecondary2_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 2;
                SpriteAttackSecondary2.color = Color.black;
                TweenColor.Begin(SpriteAttackSecondary2.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackSecondary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Secondary attack for slot 3, identical to ActionsAttackSecondary0_Pressed apart from the
    /// index and the icon.
    /// </summary>
    public void ActionsAttackSecondary3_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            if (Player.Instance.CarriedBlock != null)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                Party.Instance.ActiveCharacterIndex = 3;
                SpriteAttackSecondary3.color = Color.black;
                TweenColor.Begin(SpriteAttackSecondary3.gameObject, 5.0f, Color.white);

                Invoke("ActionsAttackSecondary_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Quick-use button for health potions. It is usually disabled, and ShowHidePotionShortcuts
    /// enables it only while a living character is low on health and the party holds a Potion Of
    /// Health.
    /// </summary>
    public void ActionsHealthPotionShortcut_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ActionsHealthPotionShortcut_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Toggles the player's lantern after the press delay. InventoryItemDoublePressed calls the
    /// same Player method directly, without a delay, when the lantern is double-clicked in the
    /// inventory.
    /// </summary>
    public void ActionsLantern_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ActionsLantern_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Switches the view between looking up and looking down. It is debounced and gated on
    /// interaction like the other main-screen buttons.
    /// </summary>
    public void ActionsLookUpDown_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

            Invoke("ActionsLookUpDown_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Quick-use button for mana potions. ShowHidePotionShortcuts enables it only for a living Mage
    /// at or below the threshold while the party holds a Potion Of Mana.
    /// </summary>
    public void ActionsManaPotionShortcut_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ActionsManaPotionShortcut_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Clears the debounce flag before it starts the turn coroutine, so other buttons accept
    /// presses again while the turn is still running.
    /// </summary>
    private void ActionsAboutFace_Action()
    {
        _pressedButton = false;

        StartCoroutine(Player.Instance.AboutFace());
    }

    /// <summary>
    /// Resolves a primary attack for the slot in ActiveCharacterIndex. The attack uses bare fists
    /// when no primary item is equipped, a wand when the item caption contains "Wand", and a melee
    /// weapon otherwise. The method disables the slot's two attack buttons, casts a ray forward
    /// against the Monster layer and acts on the nearest hit. Wands spend mana and launch a
    /// projectile; fists and weapons roll to hit and deal damage. In every case the slot then gets
    /// a 5 second cooldown.
    /// </summary>
    private void ActionsAttackPrimary_Action()
    {
        // Drops any item that is held on the drag cursor before the attack is resolved.
        DragCursor.Instance.ClearCursor();

        bool fists = false;
        // A null EquipmentPrimary means fists. Every later test checks fists before it reads
        // EquipmentPrimary, so the null slot is never dereferenced.
        if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary == null)
        {
            fists = true;
        }

        // The slash effect plays only for an equipped weapon that is not a wand. Bare fists and
        // wands skip it.
        if (!fists && !Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Caption.Contains("Wand"))
        {
            Player.Instance.PlayWeaponSlashEffect();
        }

        // Both buttons of the attacking slot stay disabled until SetStateCombatIcons enables them
        // again, which the CompleteAttackN call at the end of this method triggers after 5
        // seconds.
        if (Party.Instance.ActiveCharacterIndex == 0)
        {
            ButtonAttackPrimary0.isEnabled = false;
            ButtonAttackSecondary0.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 1)
        {
            ButtonAttackPrimary1.isEnabled = false;
            ButtonAttackSecondary1.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 2)
        {
            ButtonAttackPrimary2.isEnabled = false;
            ButtonAttackSecondary2.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 3)
        {
            ButtonAttackPrimary3.isEnabled = false;
            ButtonAttackSecondary3.isEnabled = false;
        }

        // Fists and melee weapons reach 1 unit. A wand uses the shared secondary ranges chosen by
        // its Range text, and any text other than Short, Medium or Long keeps the value 1.
        int range = 1;
        if (!fists && Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Caption.Contains("Wand"))
        {
            if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Range == "Short")
            {
                range = Global.SecondaryAttackRangeShort;
            }
            else if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Range == "Medium")
            {
                range = Global.SecondaryAttackRangeMedium;
            }
            else if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Range == "Long")
            {
                range = Global.SecondaryAttackRangeLong;
            }
        }

        // The mask has only the Monster layer set. Colliders on other layers, walls included,
        // never appear in the results and do not stop the ray, because RaycastAll returns every
        // hit along the ray.
        LayerMask mask = 1 << LayerMask.NameToLayer("Monster");
        RaycastHit[] hits = Physics.RaycastAll(Player.Instance.MyTransform.position, Player.Instance.MyTransform.forward, range, mask);
        // RaycastAll returns its hits in no set order, so the loop below keeps the one with the
        // smallest distance. minHit starts as hits[0], so a hit is always chosen, even if every
        // distance were 1000 or more.
        if (hits.Length > 0)
        {
            float minDistance = 1000;
            RaycastHit minHit = hits[0];
            foreach (RaycastHit hit in hits)
            {
                if (hit.distance < minDistance)
                {
                    minDistance = hit.distance;
                    minHit = hit;
                }
            }

            //monster
            if (minHit.collider.name.Contains("Mon_"))
            {
                Monster monster = minHit.collider.GetComponent<Monster>();

                //backstab
                bool backstab = false;
                // A backstab is set when the monster and the player face the same compass
                // direction. It lowers the Ac used for the melee roll and is passed on to LoseHP.
                // The wand branch computes it but does not use it.
                if (monster.Facing == Player.Instance.Facing)
                {
                    backstab = true;
                }
                // Wand branch. It runs only when the ray, limited to the wand's range, met a
                // monster first. A wand aimed at nothing spends no mana.
                if (!fists && Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Caption.Contains("Wand"))
                {
                    // The mana cost comes in two steps: Party works out the spell expense for this
                    // slot's primary item, and the character's GetSpellCost turns that expense
                    // into the mana needed. The same cost is calculated again for the deduction
                    // below.
                    int primarySpellTotalExpense = Party.Instance.GetSpellExpensePrimary(Party.Instance.ActiveCharacterIndex);
                    if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].MpRemaining >= Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].GetSpellCost(primarySpellTotalExpense))
                    {
                        // Mana is taken before the projectile is created, and only after the check
                        // above has confirmed that the character has at least that much.
                        Party.Instance.LoseMP(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].GetSpellCost(primarySpellTotalExpense), Party.Instance.ActiveCharacterIndex);

                        // The projectile prefab is chosen by the wand's PrefabName. Party slots 0
                        // and 2 launch from the player's left spawn point and slots 1 and 3 from
                        // the right, and the projectile starts with identity rotation.
                        switch (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.PrefabName)
                        {
                            case "Itm_Wand_Blindness":
                                Transform projectileBlindness = Instantiate(Resources.Load("Effects/Effect_Projectile_Blindness", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                Projectile projectileScriptBlindness = projectileBlindness.GetComponent<Projectile>();
                                // Status wands put a fixed base plus the caster's full level into
                                // Damage instead of a rolled amount; level 4 gives 10004 here. The
                                // value goes to Projectile unchanged. Secondary casts add only
                                // half the level, rounded up.
                                projectileScriptBlindness.Damage = 10000 + Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level;
                                projectileScriptBlindness.Effect = "Blindness";
                                projectileScriptBlindness.Begin(Player.Instance.MyTransform);
                                break;
                            case "Itm_Wand_Fireball":
                                Transform projectileFireball = Instantiate(Resources.Load("Effects/Effect_Projectile_Fireball", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                Projectile projectileScriptFireball = projectileFireball.GetComponent<Projectile>();
                                // Fireball damage is rolled by GetFireballDamage from the caster's
                                // level and Intellect modifier. A weakened caster has it halved
                                // and rounded up: a roll of 7 becomes ceil(3.5) = 4.
                                int fireballDamage = GetFireballDamage(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level, Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveIntellect, true));
                                projectileScriptFireball.Damage = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened ? Mathf.CeilToInt(fireballDamage / 2f) : fireballDamage;
                                projectileScriptFireball.Effect = "Fireball";
                                projectileScriptFireball.Begin(Player.Instance.MyTransform);
                                break;
                            case "Itm_Wand_Iceball":
                                Transform projectileIceball = Instantiate(Resources.Load("Effects/Effect_Projectile_Iceball", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                Projectile projectileScriptIceball = projectileIceball.GetComponent<Projectile>();
                                // Iceball follows the same steps as Fireball, but GetIceballDamage
                                // adds only half of the Intellect modifier before the roll, and
                                // weakness halves the result, rounded up.
                                int iceballDamage = GetIceballDamage(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level, Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveIntellect, true));
                                projectileScriptIceball.Damage = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened ? Mathf.CeilToInt(iceballDamage / 2f) : iceballDamage;
                                projectileScriptIceball.Effect = "Iceball";
                                projectileScriptIceball.Begin(Player.Instance.MyTransform);
                                break;
                            case "Itm_Wand_Poison":
                                Transform projectilePoison = Instantiate(Resources.Load("Effects/Effect_Projectile_Poison", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                Projectile projectileScriptPoison = projectilePoison.GetComponent<Projectile>();
                                projectileScriptPoison.Damage = 11000 + Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level;
                                projectileScriptPoison.Effect = "Poison";
                                projectileScriptPoison.Begin(Player.Instance.MyTransform);
                                break;
                            case "Itm_Wand_Weakness":
                                Transform projectileWeakness = Instantiate(Resources.Load("Effects/Effect_Projectile_Weakness", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                Projectile projectileScriptWeakness = projectileWeakness.GetComponent<Projectile>();
                                projectileScriptWeakness.Damage = 12000 + Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level;
                                projectileScriptWeakness.Effect = "Weakness";
                                projectileScriptWeakness.Begin(Player.Instance.MyTransform);
                                break;
                        }
                    }
                    else
                    {
                        // Not enough mana. Nothing is spent and nothing is launched, but a fizzle
                        // sound and a message appear, and the 5 second cooldown at the end of the
                        // method still applies.
                        SoundManager.PlaySFX("Fizzle", false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                        Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] does not have enough [{2}]Mana[-] to cast that.", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary));
                    }
                }
                else
                {
                    // Melee branch for fists and non-wand weapons. The character's EffectiveThaco
                    // is read once and then adjusted for the roll.
                    int thaco = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveThaco;

                    // The first argument is thaco adjusted by slot and blindness: slots 2 and 3
                    // add 1, and a blinded attacker adds 6 more. For thaco 15 in slot 3 while
                    // blinded, 15 + 1 + 6 = 22 is passed. The second argument is the monster's Ac,
                    // lowered by Global.BackstabBlindedAcPenalty on a backstab or when the monster
                    // is blinded. When both are true it is still lowered only once.
                    HitResult hitResult = Utility.Hits((Party.Instance.ActiveCharacterIndex == 2 || Party.Instance.ActiveCharacterIndex == 3) ?
                        (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsBlinded ? thaco + 1 + 6 : thaco + 1) :
                        (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsBlinded ? thaco + 6 : thaco),
                        (backstab || monster.IsBlinded ? monster.Ac - Global.BackstabBlindedAcPenalty : monster.Ac));

                    if (hitResult.hit)
                    {
                        if (fists)
                        {
                            // A hit with fists plays the punch sound. Pitch and volume are each
                            // drawn at random between Global.AudioVariationLowThreshold and 1.
                            SoundManager.PlaySFX("Punch", false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                        }
                        else
                        {
                            if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.IsBlunt)
                            {
                                // With integer arguments Random.Range leaves out the upper bound,
                                // so the blunt and the edged hit sounds are each chosen from
                                // variants 1 to 3.
                                SoundManager.PlaySFX(string.Format("MeleeHitBlunt{0}", UnityEngine.Random.Range(1, 4)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                            }
                            else
                            {
                                SoundManager.PlaySFX(string.Format("MeleeHit{0}", UnityEngine.Random.Range(1, 4)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                            }
                        }

                        int damage = 0;
                        if (fists)
                        {
                            // Fists deal the Strength modifier, or 1 when that modifier is 0, plus
                            // half the level rounded up. A modifier of 0 at level 5 gives 1 +
                            // ceil(2.5) = 4.
                            damage = Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveStrength, true) == 0 ? 1 : Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveStrength, true);
                            damage += Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);
                        }
                        else
                        {
                            // A weapon rolls its DamageDice once, then adds the Strength modifier
                            // and half the level rounded up. A roll of 6 with modifier +1 at level
                            // 3 gives 6 + 1 + 2 = 9.
                            damage = Utility.DiceRoll(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.DamageDice, 1);
                            damage += Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveStrength, true);
                            damage += Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);
                        }

                        // Weakness halves the total and rounds up, and this is done after all
                        // bonuses are added. The 9 above becomes ceil(4.5) = 5.
                        if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened)
                        {
                            damage = Mathf.CeilToInt(damage / 2f);
                        }

                        // The last argument is true only when a Fighter rolled a critical hit.
                        // Other professions always pass false, even when hitResult.critical is
                        // set.
                        monster.LoseHP(damage, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, false, true, true, backstab, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession == "Fighter" && hitResult.critical);
                    }
                    else
                    {
                        // With integer arguments the upper bound 5 is left out, so miss sounds are
                        // chosen from variants 1 to 4. The message names both the attacker and the
                        // monster.
                        SoundManager.PlaySFX(string.Format("MeleeMiss{0}", UnityEngine.Random.Range(1, 5)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                        Location.Instance.Feedback.Add(string.Format("[{0}]{1}'s[-] attack missed the [{2}]{3}[-]!", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary, monster.Caption));
                    }

                    // Every resolved fist or weapon attack, hit or miss, makes the monster track
                    // the player. The wand branch above does not set this here.
                    monster.IsTrackingPlayer = true;
                }
            }
            else
            {
                // The nearest hit is not a monster. Fists and weapons still play a swing sound and
                // a wand stays silent; "No target." appears either way and no mana is spent.
                if (fists || !Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Caption.Contains("Wand"))
                {
                    SoundManager.PlaySFX(string.Format("MeleeMiss{0}", UnityEngine.Random.Range(1, 5)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }

                Location.Instance.Feedback.Add(string.Format("No target."));
            }
        }
        else
        {
            // The ray hit nothing. Fists and weapons play a miss sound, a wand plays nothing, and
            // "No target." is shown.
            if (fists)
            {
                SoundManager.PlaySFX(string.Format("MeleeMiss{0}", UnityEngine.Random.Range(1, 5)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else if (!Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentPrimary.Caption.Contains("Wand"))
            {
                SoundManager.PlaySFX(string.Format("MeleeMiss{0}", UnityEngine.Random.Range(1, 5)), false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }

            Location.Instance.Feedback.Add(string.Format("No target."));
        }

        // The debounce flag is cleared only after the whole attack has been resolved, so no other
        // debounced button could act during the press delay.
        _pressedButton = false;

        // Each slot has its own CompleteAttackN method, so the four cooldowns run and can be
        // cancelled independently. CompleteAllAttacks clears them all at once.
        if (Party.Instance.ActiveCharacterIndex == 0)
        {
            Party.Instance.Characters[0].IsCoolingDown = true;
            // After 5 seconds CompleteAttack0 clears the cooldown. CompleteAllAttacks can clear it
            // sooner, and cancels the pending Invoke.
            Invoke("CompleteAttack0", 5.0f);
        }
        // Slot 1 cooldown, the same as slot 0 but with CompleteAttack1.
        if (Party.Instance.ActiveCharacterIndex == 1)
        {
            Party.Instance.Characters[1].IsCoolingDown = true;
            Invoke("CompleteAttack1", 5.0f);
        }
        // Slot 2 cooldown, the same as slot 0 but with CompleteAttack2.
        if (Party.Instance.ActiveCharacterIndex == 2)
        {
            Party.Instance.Characters[2].IsCoolingDown = true;
            Invoke("CompleteAttack2", 5.0f);
        }
        // Slot 3 cooldown, the same as slot 0 but with CompleteAttack3.
        if (Party.Instance.ActiveCharacterIndex == 3)
        {
            Party.Instance.Characters[3].IsCoolingDown = true;
            Invoke("CompleteAttack3", 5.0f);
        }
    }

    /// <summary>
    /// Resolves a secondary attack for the slot in ActiveCharacterIndex. Mages cast the item in
    /// EquipmentSecondary; every other profession fires an arrow. The method disables the slot's
    /// buttons, checks for arrows, casts a ray to the range of the secondary item, and then handles
    /// a Bullseye target, a monster, or no target. It ends with the same 5 second cooldown as the
    /// primary attack, which applies even when no arrow was available.
    /// </summary>
    private void ActionsAttackSecondary_Action()
    {
        // Clears the drag cursor, as the primary attack does.
        DragCursor.Instance.ClearCursor();

        if (Party.Instance.ActiveCharacterIndex == 0)
        {
            ButtonAttackPrimary0.isEnabled = false;
            ButtonAttackSecondary0.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 1)
        {
            ButtonAttackPrimary1.isEnabled = false;
            ButtonAttackSecondary1.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 2)
        {
            ButtonAttackPrimary2.isEnabled = false;
            ButtonAttackSecondary2.isEnabled = false;
        }
        if (Party.Instance.ActiveCharacterIndex == 3)
        {
            ButtonAttackPrimary3.isEnabled = false;
            ButtonAttackSecondary3.isEnabled = false;
        }

        // Only non-Mages need arrows, and they draw on the party-wide ArrowCount. With none left,
        // just the message appears and no ray is cast, but the cooldown below still runs.
        if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession != "Mage" && Party.Instance.ArrowCount == 0)
        {
            Location.Instance.Feedback.Add(string.Format("Weapon requires [{0}]Arrows[-]!", Global.Instance.ColorSecondary));
        }
        else
        {
            // The arrow is used up and the arrow labels are refreshed before the ray is cast, so a
            // shot that finds no target still costs an arrow.
            if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession != "Mage")
            {
                SoundManager.PlaySFX("ArrowFire", false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.ArrowCount--;
                UpdateCharacterBlockArrowCounts();
            }

            // The range starts at 0 and takes one of the shared range constants from the secondary
            // item's Range text. Any text other than Short, Medium or Long leaves it at 0.
            int range = 0;
            if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentSecondary.Range == "Short")
            {
                range = Global.SecondaryAttackRangeShort;
            }
            else if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentSecondary.Range == "Medium")
            {
                range = Global.SecondaryAttackRangeMedium;
            }
            else if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentSecondary.Range == "Long")
            {
                range = Global.SecondaryAttackRangeLong;
            }

            // The Monster-layer mask is the same as in the primary attack. For a Bullseye to be
            // chosen below, its collider must also be on that layer.
            LayerMask mask = 1 << LayerMask.NameToLayer("Monster");
            RaycastHit[] hits = Physics.RaycastAll(Player.Instance.MyTransform.position, Player.Instance.MyTransform.forward, range, mask);
            if (hits.Length > 0)
            {

                // The nearest hit is chosen as in the primary attack. minDistance keeps that hit's
                // distance, and the Bullseye difficulty below uses it.
                float minDistance = 1000;
                RaycastHit minHit = hits[0];
                foreach (RaycastHit hit in hits)
                {
                    if (hit.distance < minDistance)
                    {
                        minDistance = hit.distance;
                        minHit = hit;
                    }
                }

                //bullseye
                if (minHit.collider.name.Contains("Bullseye"))
                {
                    // Mages cannot use a Bullseye. They only get a message, and no mana is spent.
                    if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession == "Mage")
                    {
                        Location.Instance.Feedback.Add(string.Format("That's not going to work."));
                    }
                    else
                    {
                        // Difficulty grows with distance: the Ac passed to Hits is the distance
                        // rounded up plus 8. A hit at 2.3 units uses 3 + 8 = 11.
                        int ac = Mathf.CeilToInt(minDistance) + 8;

                        HitResult hitResult = Utility.Hits(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveThaco, ac);
                        // The roll is made even for a blinded archer, but a blinded archer never
                        // hits. Plain EffectiveThaco is used, without the slot or blindness
                        // adjustments of the monster path.
                        if (!Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsBlinded && hitResult.hit)
                        {
                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}'s[-] attack hit the [{2}]Bullseye[-]!", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary));
                            // XP goes only to the character who shot. The second argument is
                            // false, the same as the shown call to AwardXp for brewing.
                            Party.Instance.AwardXp(Global.XpAward_Bullseye, false, Party.Instance.ActiveCharacterIndex);

                            Bullseye bullseyeScript = minHit.collider.gameObject.GetComponent<Bullseye>();
                            // The Bullseye component on the struck object runs its own Action.
                            bullseyeScript.Action();
                        }
                        else
                        {
                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}'s[-] attack missed the [{2}]Bullseye[-].", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary));
                        }
                    }
                }
                else if (minHit.collider.name.Contains("Mon_"))
                {
                    // The monster is read from the struck collider. The backstab test is the same
                    // as in the primary attack.
                    Monster monster = minHit.collider.GetComponent<Monster>();

                    //backstab
                    bool backstab = false;
                    if (monster.Facing == Player.Instance.Facing)
                    {
                        backstab = true;
                    }

                    // A Mage casts from the secondary slot. Mana is checked and spent the same way
                    // as for a primary wand, but with GetSpellExpenseSecondary.
                    if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession == "Mage")
                    {
                        int secondarySpellTotalExpense = Party.Instance.GetSpellExpenseSecondary(Party.Instance.ActiveCharacterIndex);
                        if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].MpRemaining >= Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].GetSpellCost(secondarySpellTotalExpense))
                        {
                            Party.Instance.LoseMP(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].GetSpellCost(secondarySpellTotalExpense), Party.Instance.ActiveCharacterIndex);

                            // The secondary prefab switch uses the same projectile effects and the
                            // same left or right spawn point rule as the primary wand branch.
                            switch (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentSecondary.PrefabName)
                            {
                                case "Itm_Wand_Blindness":
                                    Transform projectileBlindness = Instantiate(Resources.Load("Effects/Effect_Projectile_Blindness", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                    Projectile projectileScriptBlindness = projectileBlindness.GetComponent<Projectile>();
                                    // Secondary casts add half the caster's level rounded up
                                    // (level 5 gives 10000 + 3). They also set ProjectileForce to
                                    // Global.ProjectileSpeedCast, which the primary wand casts
                                    // leave at the prefab's value.
                                    projectileScriptBlindness.Damage = 10000 + Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);
                                    projectileScriptBlindness.Effect = "Blindness";
                                    projectileScriptBlindness.ProjectileForce = Global.ProjectileSpeedCast;
                                    projectileScriptBlindness.Begin(Player.Instance.MyTransform);
                                    break;
                                case "Itm_Wand_Fireball":
                                    Transform projectileFireball = Instantiate(Resources.Load("Effects/Effect_Projectile_Fireball", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                    Projectile projectileScriptFireball = projectileFireball.GetComponent<Projectile>();
                                    // Fireball from the secondary slot is rolled and halved for
                                    // weakness exactly as in the primary branch. Only the
                                    // projectile force differs.
                                    int fireballDamage = GetFireballDamage(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level, Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveIntellect, true));
                                    projectileScriptFireball.Damage = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened ? Mathf.CeilToInt(fireballDamage / 2f) : fireballDamage;
                                    projectileScriptFireball.Effect = "Fireball";
                                    projectileScriptFireball.ProjectileForce = Global.ProjectileSpeedCast;
                                    projectileScriptFireball.Begin(Player.Instance.MyTransform);
                                    break;
                                case "Itm_Wand_Iceball":
                                    Transform projectileIceball = Instantiate(Resources.Load("Effects/Effect_Projectile_Iceball", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                    Projectile projectileScriptIceball = projectileIceball.GetComponent<Projectile>();
                                    // Iceball from the secondary slot is rolled and halved as in
                                    // the primary branch, with the same cast speed as the other
                                    // secondary projectiles.
                                    int iceballDamage = GetIceballDamage(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level, Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveIntellect, true));
                                    projectileScriptIceball.Damage = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened ? Mathf.CeilToInt(iceballDamage / 2f) : iceballDamage;
                                    projectileScriptIceball.Effect = "Iceball";
                                    projectileScriptIceball.ProjectileForce = Global.ProjectileSpeedCast;
                                    projectileScriptIceball.Begin(Player.Instance.MyTransform);
                                    break;
                                case "Itm_Wand_Poison":
                                    Transform projectilePoison = Instantiate(Resources.Load("Effects/Effect_Projectile_Poison", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                    Projectile projectileScriptPoison = projectilePoison.GetComponent<Projectile>();
                                    projectileScriptPoison.Damage = 11000 + Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);
                                    projectileScriptPoison.Effect = "Poison";
                                    projectileScriptPoison.ProjectileForce = Global.ProjectileSpeedCast;
                                    projectileScriptPoison.Begin(Player.Instance.MyTransform);
                                    break;
                                case "Itm_Wand_Weakness":
                                    Transform projectileWeakness = Instantiate(Resources.Load("Effects/Effect_Projectile_Weakness", typeof(Transform)), Party.Instance.ActiveCharacterIndex == 0 || Party.Instance.ActiveCharacterIndex == 2 ? Player.Instance.ProjectileSpawnPointLeft.position : Player.Instance.ProjectileSpawnPointRight.position, Quaternion.identity) as Transform;
                                    Projectile projectileScriptWeakness = projectileWeakness.GetComponent<Projectile>();
                                    projectileScriptWeakness.Damage = 12000 + Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);
                                    projectileScriptWeakness.Effect = "Weakness";
                                    projectileScriptWeakness.ProjectileForce = Global.ProjectileSpeedCast;
                                    projectileScriptWeakness.Begin(Player.Instance.MyTransform);
                                    break;
                            }
                        }
                        else
                        {
                            // Not enough mana for the secondary cast. Nothing is spent, a fizzle
                            // sound and a message appear, and the cooldown still follows.
                            SoundManager.PlaySFX("Fizzle", false, 0.0f, UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), UnityEngine.Random.Range(Global.AudioVariationLowThreshold, 1.0f), Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] does not have enough [{2}]Mana[-] to cast that.", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary));
                        }
                    }
                    else
                    {
                        // Arrow roll. Blindness adds 6 to thaco as in melee, but there is no slot
                        // adjustment. Backstab and a blinded monster lower the Ac as in melee.
                        int thaco = Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveThaco;

                        HitResult hitResult = Utility.Hits(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsBlinded ? thaco + 6 : thaco, backstab || monster.IsBlinded ? monster.Ac - Global.BackstabBlindedAcPenalty : monster.Ac);
                        if (hitResult.hit)
                        {
                            int damage = 0;
                            // Ranged damage rolls the secondary item's dice and adds the Dexterity
                            // modifier, got with false as the second argument where melee Strength
                            // uses true, plus half the level rounded up. A roll of 4 with +2 at
                            // level 4 gives 4 + 2 + 2 = 8, and weakness would halve that to 4.
                            damage = Utility.DiceRoll(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EquipmentSecondary.DamageDice, 1);
                            damage += Utility.GetAbilityModifier(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].EffectiveDexterity, false);
                            damage += Mathf.CeilToInt(Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Level / 2f);

                            if (Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].IsWeakened)
                            {
                                damage = Mathf.CeilToInt(damage / 2f);
                            }

                            // As in melee, the critical flag reaches LoseHP only for a Fighter.
                            // Only an equipped secondary item and available arrows get a non-Mage
                            // this far.
                            monster.LoseHP(damage, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, false, true, true, backstab, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Profession == "Fighter" && hitResult.critical);
                        }
                        else
                        {
                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}'s[-] attack missed the [{2}]{3}[-].", Global.Instance.ColorPrimary, Party.Instance.Characters[Party.Instance.ActiveCharacterIndex].Caption, Global.Instance.ColorSecondary, monster.Caption));

                            monster.IsTrackingPlayer = true;
                        }

                        // After an arrow, hit or miss, the monster tracks the player.
                        monster.IsTrackingPlayer = true;
                    }
                }
                else
                {
                    // The nearest hit is neither a Bullseye nor a monster, so the arrow is already
                    // spent and only the message appears.
                    Location.Instance.Feedback.Add(string.Format("No target or target out of range."));
                }
            }
            else
            {
                // The ray found nothing within range. With a range of 0, for example from an
                // unrecognised Range text, this branch is reached.
                Location.Instance.Feedback.Add(string.Format("No target or target out of range."));
            }
        }

        // The debounce flag is cleared once the secondary attack has been fully resolved.
        _pressedButton = false;

        // The cooldown is set the same way as at the end of the primary attack, so a primary or
        // secondary attack from a slot blocks both of its buttons for 5 seconds.
        if (Party.Instance.ActiveCharacterIndex == 0)
        {
            Party.Instance.Characters[0].IsCoolingDown = true;
            Invoke("CompleteAttack0", 5.0f);
        }
        if (Party.Instance.ActiveCharacterIndex == 1)
        {
            Party.Instance.Characters[1].IsCoolingDown = true;
            Invoke("CompleteAttack1", 5.0f);
        }
        if (Party.Instance.ActiveCharacterIndex == 2)
        {
            Party.Instance.Characters[2].IsCoolingDown = true;
            Invoke("CompleteAttack2", 5.0f);
        }
        if (Party.Instance.ActiveCharacterIndex == 3)
        {
            Party.Instance.Characters[3].IsCoolingDown = true;
            Invoke("CompleteAttack3", 5.0f);
        }
    }

    /// <summary>
    /// Uses a health potion through Party. It then recomputes whether each shortcut button stays
    /// enabled, because both HP and the potion count have changed.
    /// </summary>
    private void ActionsHealthPotionShortcut_Action()
    {
        _pressedButton = false;

        Party.Instance.ApplyHealthPotionShortcut();
        ShowHidePotionShortcuts();
    }

    /// <summary>
    /// Clears the flag and toggles the lantern. No interaction check is repeated after the delay.
    /// </summary>
    private void ActionsLantern_Action()
    {
        _pressedButton = false;

        Player.Instance.PlayerLanternToggle();
    }

    /// <summary>
    /// Clears the flag and starts the look-up/look-down coroutine on the Player.
    /// </summary>
    private void ActionsLookUpDown_Action()
    {
        _pressedButton = false;

        StartCoroutine(Player.Instance.ToggleLook());
    }

    /// <summary>
    /// Uses a mana potion through Party, then refreshes both potion shortcut buttons.
    /// </summary>
    private void ActionsManaPotionShortcut_Action()
    {
        _pressedButton = false;

        Party.Instance.ApplyManaPotionShortcut();
        ShowHidePotionShortcuts();
    }

    #endregion

    #region Buttons

    /// <summary>
    /// Pushes the stored Global settings onto live objects: the on-screen movement controls, music
    /// and effect muting, the feedback underlay and the PrismEffects component on the main camera.
    /// SettingsHide calls it after saving new values.
    /// </summary>
    public void ApplySettings()
    {
        NGUITools.SetActive(_interfaceMovementControls, Global.Instance.SettingOnScreenControls);
        SoundManager.MuteMusic(Global.Instance.SettingMuteAmbience);
        SoundManager.MuteSFX(Global.Instance.SettingMuteSfx);

        if (Global.Instance.SettingFeedbackUnderlay)
        {
            SpriteFeedbackUnderlay.enabled = true;
        }
        else
        {
            SpriteFeedbackUnderlay.enabled = false;
        }

        PrismComponent.enabled = Global.Instance.SettingAdvancedEffects;
    }

    /// <summary>
    /// Uses the item held on the drag cursor on the character shown in the sheet. Only items in the
    /// Potion category are accepted, and of those only Potion Of Health and Potion Of Mana have an
    /// effect. Whenever an item is held, it is released from the cursor afterwards and the sheet is
    /// redrawn. With nothing held the press is ignored.
    /// </summary>
    public void ButtonCharacterSheetPortrait_Pressed()
    {
        if (Player.Instance.ActiveItemIndex != -1)
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Potion")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption == "Potion Of Health")
                {
                    // A health potion is used only below full HP. At full health it is refused and
                    // the potion stays in the inventory.
                    if (Party.Instance.Characters[_characterSheetIndex].HpRemaining < Party.Instance.Characters[_characterSheetIndex].EffectiveHpTotal)
                    {
                        SoundManager.PlaySFX("Drink", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                        Party.Instance.RestoreFullHP(false, _characterSheetIndex);
                        // The potion is removed by its index before the empty flask is appended,
                        // while ActiveItemIndex still points at the potion.
                        Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);

                        // RollD100 is compared with the flask break chance: a roll not above the
                        // chance shatters the flask. With a chance of 20, rolls up to 20 lose the
                        // flask, and higher rolls return an empty flask to the inventory.
                        if (Utility.RollD100() <= Global.ConsumableBreakChanceFlask)
                        {
                            SoundManager.PlaySFX("BreakFlask", false, 1.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]Potion Of Health[-], but the fragile [{3}]Potion Flask[-] shattered!", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Caption, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
                        }
                        else
                        {
                            // The empty-flask prefab is loaded and instantiated only so that its
                            // Item fields can be copied into a new ItemData. It is placed at y =
                            // 50 and destroyed once it has been copied.
                            GameObject spawned = Instantiate(Resources.Load("Items/Itm_Potion_Empty", typeof(GameObject))) as GameObject;
                            spawned.transform.position = new Vector3(0.0f, 50.0f, 0.0f);
                            Item SpawnedItemScript = spawned.GetComponent<Item>();

                            ItemData itemData = new ItemData();
                            itemData.Caption = SpawnedItemScript.Caption;
                            itemData.Category = SpawnedItemScript.Category;
                            itemData.DamageDice = SpawnedItemScript.DamageDice;
                            itemData.Description = SpawnedItemScript.Description;
                            itemData.Effect = SpawnedItemScript.Effect;
                            itemData.IsBlunt = SpawnedItemScript.IsBlunt;
                            // A new flask always enters the inventory unequipped.
                            itemData.IsEquipped = false;
                            itemData.IsStackable = SpawnedItemScript.IsStackable;
                            // PrefabName is written from the resource name rather than read from
                            // the spawned component, so the stored name always matches what
                            // Resources.Load used.
                            itemData.PrefabName = "Itm_Potion_Empty";
                            itemData.Protection = SpawnedItemScript.Protection;
                            itemData.Range = SpawnedItemScript.Range;
                            itemData.Stat = SpawnedItemScript.Stat;
                            itemData.StatBonus = SpawnedItemScript.StatBonus;
                            itemData.UseableBy = SpawnedItemScript.UseableBy;
                            itemData.Value = SpawnedItemScript.Value;
                            Party.Instance.Inventory.Add(itemData);

                            Destroy(spawned);

                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]Potion Of Health[-], and kept the [{3}]Potion Flask[-].", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Caption, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
                        }
                    }
                    else
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                }
                else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption == "Potion Of Mana")
                {
                    // The mana branch mirrors the health branch: it works only below full MP and
                    // has the same flask break roll and flask copy.
                    if (Party.Instance.Characters[_characterSheetIndex].MpRemaining < Party.Instance.Characters[_characterSheetIndex].EffectiveMpTotal)
                    {
                        SoundManager.PlaySFX("Drink", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                        Party.Instance.RestoreFullMP(false, _characterSheetIndex);
                        Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);

                        if (Utility.RollD100() <= Global.ConsumableBreakChanceFlask)
                        {
                            SoundManager.PlaySFX("BreakFlask", false, 1.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]Potion Of Mana[-], but the fragile [{3}]Potion Flask[-] shattered!", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Caption, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
                        }
                        else
                        {
                            // The empty flask is copied the same way as in the health branch:
                            // instantiate, copy every field into ItemData, append, then destroy
                            // the temporary object.
                            GameObject spawned = Instantiate(Resources.Load("Items/Itm_Potion_Empty", typeof(GameObject))) as GameObject;
                            spawned.transform.position = new Vector3(0.0f, 50.0f, 0.0f);
                            Item SpawnedItemScript = spawned.GetComponent<Item>();

                            ItemData itemData = new ItemData();
                            itemData.Caption = SpawnedItemScript.Caption;
                            itemData.Category = SpawnedItemScript.Category;
                            itemData.DamageDice = SpawnedItemScript.DamageDice;
                            itemData.Description = SpawnedItemScript.Description;
                            itemData.Effect = SpawnedItemScript.Effect;
                            itemData.IsBlunt = SpawnedItemScript.IsBlunt;
                            itemData.IsEquipped = false;
                            itemData.IsStackable = SpawnedItemScript.IsStackable;
                            itemData.PrefabName = "Itm_Potion_Empty";
                            itemData.Protection = SpawnedItemScript.Protection;
                            itemData.Range = SpawnedItemScript.Range;
                            itemData.Stat = SpawnedItemScript.Stat;
                            itemData.StatBonus = SpawnedItemScript.StatBonus;
                            itemData.UseableBy = SpawnedItemScript.UseableBy;
                            itemData.Value = SpawnedItemScript.Value;
                            Party.Instance.Inventory.Add(itemData);

                            Destroy(spawned);

                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]Potion Of Mana[-], and kept the [{3}]Potion Flask[-].", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Caption, Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
                        }
                    }
                    else
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                }
            }

            // Reached whenever an item was held: the cursor is cleared even when the potion was
            // refused, so a refused item goes back to the inventory view.
            Player.Instance.ActiveItemIndex = -1;
            DragCursor.Instance.ClearCursor();

            PopulateInventory(false);
            UpdateCharacterSheetInformation();
        }
    }

    /// <summary>
    /// Spends one stat point on Dexterity after the press delay. It checks only the debounce flag,
    /// not IsInteractionEnabled; the character sheet that holds this button blocks Global
    /// interaction while it is open.
    /// </summary>
    public void ButtonDexterityPlus_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ButtonDexterityPlus_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Sets the debounce flag and schedules ButtonDropItem_Action, which clears it again whatever
    /// the drop result.
    /// </summary>
    public void ButtonDropItem_Pressed()
    {
        _pressedButton = true;
        SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

        Invoke("ButtonDropItem_Action", Global.Instance.ButtonPressDelay);
    }

    /// <summary>
    /// Armour slot. With nothing held, a press unequips the armour: the inventory entry is marked
    /// unequipped by its Caption and the slot is emptied. With an item held, it must be Armour and
    /// usable by the character; the current armour is released first, then the held entry is stored
    /// in the slot and flagged IsEquipped. The inventory, the equipment sprites and the sheet are
    /// redrawn in every case.
    /// </summary>
    public void ButtonEquipmentArmour_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentArmour != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                // Unequipping goes through Party.MarkItemUnequipped with the item's Caption. The
                // slot reference is cleared only after that.
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentArmour.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentArmour = null;
            }
        }
        else
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Armour")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                // UseableBy is checked against the character shown in the sheet, not against
                // ActiveCharacterIndex.
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                    if (Party.Instance.Characters[_characterSheetIndex].EquipmentArmour != null)
                    {
                        Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentArmour.Caption);
                        Party.Instance.Characters[_characterSheetIndex].EquipmentArmour = null;
                    }
                    // The slot keeps a reference to the inventory entry, not a copy, so setting
                    // IsEquipped on the entry is also seen through the slot.
                    Party.Instance.Characters[_characterSheetIndex].EquipmentArmour = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                    Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                    SpriteEquipmentArmour.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentArmour.PrefabName);

                    // On success the held item leaves the cursor. On every refusal it stays held,
                    // so the player can try another slot.
                    Player.Instance.ActiveItemIndex = -1;
                    DragCursor.Instance.ClearCursor();
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Necklace slot. It follows ButtonEquipmentArmour_Pressed with the Necklace category and the
    /// necklace sprite.
    /// </summary>
    public void ButtonEquipmentNecklace_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace = null;
            }
        }
        else
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Necklace")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                    if (Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace != null)
                    {
                        Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace.Caption);
                        Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace = null;
                    }
                    Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                    Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                    SpriteEquipmentNecklace.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace.PrefabName);

                    Player.Instance.ActiveItemIndex = -1;
                    DragCursor.Instance.ClearCursor();
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Primary slot. It accepts Primary items for anyone and Secondary items only for a Mage;
    /// CharacterSheet labels this slot for a Mage with its own sprite. Category, usability and the
    /// Mage rule are checked in that order, and each refusal plays the negative sound and leaves
    /// the item held.
    /// </summary>
    public void ButtonEquipmentPrimary_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary = null;
            }
        }
        else
        {
            // The held category must be Primary or Secondary. Everything else is refused here,
            // before any profession check.
            if (!Utility.CommaDelimitedStringContains("Primary,Secondary", Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category))
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    // A non-Mage holding a Secondary item is refused. Only Mages may put one in
                    // the primary slot.
                    if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Secondary" && Party.Instance.Characters[_characterSheetIndex].Profession != "Mage")
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                    else
                    {
                        if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Primary" || (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category == "Secondary" && Party.Instance.Characters[_characterSheetIndex].Profession == "Mage"))
                        {
                            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                            if (Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary != null)
                            {
                                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary.Caption);
                                Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary = null;
                            }
                            Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                            Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                            SpriteEquipmentPrimary.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary.PrefabName);

                            Player.Instance.ActiveItemIndex = -1;
                            DragCursor.Instance.ClearCursor();
                        }
                    }
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    public void ButtonEquipmentRing_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentRing != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentRing.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentRing = null;
            }
        }
        else
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Ring")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                    if (Party.Instance.Characters[_characterSheetIndex].EquipmentRing != null)
                    {
                        Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentRing.Caption);
                        Party.Instance.Characters[_characterSheetIndex].EquipmentRing = null;
                    }
                    Party.Instance.Characters[_characterSheetIndex].EquipmentRing = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                    Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                    SpriteEquipmentRing.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentRing.PrefabName);

                    Player.Instance.ActiveItemIndex = -1;
                    DragCursor.Instance.ClearCursor();
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Secondary slot. The secondary and the shield slots exclude each other: a secondary item is
    /// refused while a shield is equipped, and ButtonEquipmentShield_Pressed refuses a shield while
    /// a secondary item is equipped.
    /// </summary>
    public void ButtonEquipmentSecondary_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary = null;
            }
        }
        else
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Secondary")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    // The shield test comes after category and usability, so all three refusals
                    // sound the same.
                    if (Party.Instance.Characters[_characterSheetIndex].EquipmentShield != null)
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                    else
                    {
                        SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                        if (Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary != null)
                        {
                            Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary.Caption);
                            Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary = null;
                        }
                        Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                        Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                        SpriteEquipmentSecondary.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary.PrefabName);

                        Player.Instance.ActiveItemIndex = -1;
                        DragCursor.Instance.ClearCursor();
                    }
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Shield slot. It follows the other slots, with the shield category and the check against an
    /// equipped secondary item.
    /// </summary>
    public void ButtonEquipmentShield_Pressed()
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Party.Instance.Characters[_characterSheetIndex].EquipmentShield != null)
            {
                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentShield.Caption);
                Party.Instance.Characters[_characterSheetIndex].EquipmentShield = null;
            }
        }
        else
        {
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Category != "Shield")
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                if (!Party.Instance.Characters[_characterSheetIndex].IsItemUsable(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].UseableBy))
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
                else
                {
                    if (Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary != null)
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                    else
                    {
                        SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                        if (Party.Instance.Characters[_characterSheetIndex].EquipmentShield != null)
                        {
                            Party.Instance.MarkItemUnequipped(Party.Instance.Characters[_characterSheetIndex].EquipmentShield.Caption);
                            Party.Instance.Characters[_characterSheetIndex].EquipmentShield = null;
                        }
                        Party.Instance.Characters[_characterSheetIndex].EquipmentShield = Party.Instance.Inventory[Player.Instance.ActiveItemIndex];
                        Party.Instance.Inventory[Player.Instance.ActiveItemIndex].IsEquipped = true;

                        SpriteEquipmentArmour.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentShield.PrefabName);

                        Player.Instance.ActiveItemIndex = -1;
                        DragCursor.Instance.ClearCursor();
                    }
                }
            }
        }

        PopulateInventory(false);
        PopulateEquipment();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Spends a stat point on Intellect after the press delay. It is debounced the same way as the
    /// other stat buttons.
    /// </summary>
    public void ButtonIntellectPlus_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ButtonIntellectPlus_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// The button's InventoryItem component holds the inventory index that PopulateInventory gave
    /// it. This index can differ from the button's position in the grid once stacked items are
    /// merged.
    /// </summary>
    public void ButtonInventoryItem_DoublePressed(GameObject buttonObject)
    {
        InventoryItem inventoryItemScript = buttonObject.GetComponent<InventoryItem>();

        InventoryItemDoublePressed(inventoryItemScript.InventoryIndex);
    }

    /// <summary>
    /// Hover handler. It maps the button to its inventory index and lets InventoryItemHoverOver
    /// build the tooltip.
    /// </summary>
    public void ButtonInventoryItem_HoverOver(GameObject buttonObject)
    {
        InventoryItem inventoryItemScript = buttonObject.GetComponent<InventoryItem>();

        InventoryItemHoverOver(inventoryItemScript.InventoryIndex);
    }

    /// <summary>
    /// Single-press handler. It maps the button to its inventory index before InventoryItemPressed
    /// examines the item, combines items or swaps them.
    /// </summary>
    public void ButtonInventoryItem_Pressed(GameObject buttonObject)
    {
        InventoryItem inventoryItemScript = buttonObject.GetComponent<InventoryItem>();

        InventoryItemPressed(inventoryItemScript.InventoryIndex);
    }

    /// <summary>
    /// Spends a stat point on Strength after the press delay.
    /// </summary>
    public void ButtonStrengthPlus_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ButtonStrengthPlus_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Spends a stat point on Vitality after the press delay.
    /// </summary>
    public void ButtonVitalityPlus_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ButtonVitalityPlus_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Releases all four movement directions at once, so Update stops starting Move coroutines from
    /// the next frame.
    /// </summary>
    public void CancelMovement()
    {
        _movingForwardPressed = false;
        _movingBackwardPressed = false;
        _movingLeftPressed = false;
        _movingRightPressed = false;
    }

    /// <summary>
    /// Drag-over for portrait 0. It forwards to CharacterPortrait_DragOver with the slot index.
    /// </summary>
    public void Character0Portrait_DragOver()
    {
        CharacterPortrait_DragOver(0);
    }

    /// <summary>
    /// Opens the character sheet for slot 0 after the press delay. Unlike the sheet's own buttons,
    /// the portraits require interaction to be enabled.
    /// </summary>
    public void Character0Portrait_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Character0Portrait_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void Character1Portrait_DragOver()
    {
        CharacterPortrait_DragOver(1);
    }

    public void Character1Portrait_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Character1Portrait_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void Character2Portrait_DragOver()
    {
        CharacterPortrait_DragOver(2);
    }

    public void Character2Portrait_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Character2Portrait_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void Character3Portrait_DragOver()
    {
        CharacterPortrait_DragOver(3);
    }

    public void Character3Portrait_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Character3Portrait_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Builds a comparison tooltip while an item is dragged over a party portrait, and shows
    /// nothing when no item is being dragged. Usable weapons compare the dragged item's minimum and
    /// maximum damage with the equipped item's, marked - for lower, ~ for equal and + for higher;
    /// an empty slot shows + for both. Armour and shields compare Protection the same way,
    /// consumables and potions show the party's count, and unusable items only say Cannot Use.
    /// </summary>
    public void CharacterPortrait_DragOver(int characterIndex)
    {
        Item draggedItem = DraggingItem();
        if (draggedItem != null)
        {
            if (Party.Instance.Characters[characterIndex].IsItemUsable(draggedItem.UseableBy))
            {
                if (draggedItem.Category == "Primary")
                {
                    if (Party.Instance.Characters[characterIndex].EquipmentPrimary != null)
                    {
                        string damageMinText = string.Empty;
                        string damageMaxText = string.Empty;

                        // If WeaponDamageMin and WeaponDamageMax give 1 and 6 for the dragged item
                        // and 2 and 4 for the equipped one, the text reads Min - / Max + with the
                        // negative and positive colours.
                        if (Utility.WeaponDamageMin(draggedItem.DamageDice) < Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMinText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
                        }
                        else if (Utility.WeaponDamageMin(draggedItem.DamageDice) == Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMinText = "~";
                        }
                        else if (Utility.WeaponDamageMin(draggedItem.DamageDice) > Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMinText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
                        }

                        if (Utility.WeaponDamageMax(draggedItem.DamageDice) < Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMaxText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
                        }
                        else if (Utility.WeaponDamageMax(draggedItem.DamageDice) == Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMaxText = "~";
                        }
                        else if (Utility.WeaponDamageMax(draggedItem.DamageDice) > Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentPrimary.DamageDice))
                        {
                            damageMaxText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
                        }

                        UITooltip.Show(string.Format("Min {0} / Max {1}\n\n[{2}]Release: Take[-]", damageMinText, damageMaxText, Global.Instance.ColorTutorial));
                    }
                    else
                    {
                        UITooltip.Show(string.Format("Min [{0}]+[-] / Max [{1}]+[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                    }
                }
                else if (draggedItem.Category == "Secondary")
                {
                    if (Party.Instance.Characters[characterIndex].EquipmentSecondary != null)
                    {
                        // Wand captions skip the damage comparison and only show that the
                        // character can use them.
                        if (draggedItem.Caption.Contains("Wand"))
                        {
                            UITooltip.Show(string.Format("Can Use [{0}]{1}[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorTutorial));
                        }
                        else
                        {
                            string damageMinText = string.Empty;
                            string damageMaxText = string.Empty;

                            if (Utility.WeaponDamageMin(draggedItem.DamageDice) < Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMinText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
                            }
                            else if (Utility.WeaponDamageMin(draggedItem.DamageDice) == Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMinText = "~";
                            }
                            else if (Utility.WeaponDamageMin(draggedItem.DamageDice) > Utility.WeaponDamageMin(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMinText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
                            }

                            if (Utility.WeaponDamageMax(draggedItem.DamageDice) < Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMaxText = string.Format("[{0}]-[-]", Global.Instance.ColorNegative);
                            }
                            else if (Utility.WeaponDamageMax(draggedItem.DamageDice) == Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMaxText = "~";
                            }
                            else if (Utility.WeaponDamageMax(draggedItem.DamageDice) > Utility.WeaponDamageMax(Party.Instance.Characters[characterIndex].EquipmentSecondary.DamageDice))
                            {
                                damageMaxText = string.Format("[{0}]+[-]", Global.Instance.ColorPositive);
                            }

                            UITooltip.Show(string.Format("Min {0} / Max {1}\n\n[{2}]Release: Take[-]", damageMinText, damageMaxText, Global.Instance.ColorTutorial));
                        }
                    }
                    else
                    {
                        if (draggedItem.Caption.Contains("Wand"))
                        {
                            UITooltip.Show(string.Format("Can Use [{0}]{1}[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorTutorial));
                        }
                        else
                        {
                            UITooltip.Show(string.Format("Min [{0}]+[-] / Max [{1}]+[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                        }
                    }
                }
                else if (draggedItem.Category == "Armour")
                {
                    if (Party.Instance.Characters[characterIndex].EquipmentArmour != null)
                    {
                        // Exactly one of these three comparisons is true, so exactly one tooltip
                        // is shown.
                        if (draggedItem.Protection > Party.Instance.Characters[characterIndex].EquipmentArmour.Protection)
                        {
                            UITooltip.Show(string.Format("Protection [{0}]+[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                        }
                        if (draggedItem.Protection == Party.Instance.Characters[characterIndex].EquipmentArmour.Protection)
                        {
                            UITooltip.Show(string.Format("Protection ~\n\n[{0}]Release: Take[-]", Global.Instance.ColorTutorial));
                        }
                        if (draggedItem.Protection < Party.Instance.Characters[characterIndex].EquipmentArmour.Protection)
                        {
                            UITooltip.Show(string.Format("Protection [{0}]-[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorNegative, Global.Instance.ColorTutorial));
                        }
                    }
                    else
                    {
                        UITooltip.Show(string.Format("Protection [{0}]+[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                    }
                }
                else if (draggedItem.Category == "Shield")
                {
                    if (Party.Instance.Characters[characterIndex].EquipmentShield != null)
                    {
                        if (draggedItem.Protection > Party.Instance.Characters[characterIndex].EquipmentShield.Protection)
                        {
                            UITooltip.Show(string.Format("Protection [{0}]+[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                        }
                        if (draggedItem.Protection == Party.Instance.Characters[characterIndex].EquipmentShield.Protection)
                        {
                            UITooltip.Show(string.Format("Protection ~\n\n[{0}]Release: Take[-]", Global.Instance.ColorTutorial));
                        }
                        if (draggedItem.Protection < Party.Instance.Characters[characterIndex].EquipmentShield.Protection)
                        {
                            UITooltip.Show(string.Format("Protection [{0}]-[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorNegative, Global.Instance.ColorTutorial));
                        }
                    }
                    else
                    {
                        UITooltip.Show(string.Format("Protection [{0}]+[-]\n\n[{1}]Release: Take[-]", Global.Instance.ColorPositive, Global.Instance.ColorTutorial));
                    }
                }
                else if (draggedItem.Category == "Consumable" || draggedItem.Category == "Potion")
                {
                    // The count is taken by Caption across the whole party inventory, so every
                    // stack with the same caption is included.
                    UITooltip.Show(string.Format("Can Use [{0}]{1}[-]\n[{2}]Party[-] Has [{3}]{4}[-]\n\n[{5}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorPrimary, Global.Instance.ColorPositive, Party.Instance.CountItemByCaption(draggedItem.Caption), Global.Instance.ColorTutorial));
                }
                else
                {
                    UITooltip.Show(string.Format("Can Use [{0}]{1}[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorTutorial));
                }
            }
            else
            {
                if (draggedItem.Category == "Consumable" || draggedItem.Category == "Potion")
                {
                    UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]\n[{2}]Party[-] Has [{3}]{4}[-]\n\n[{5}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorPrimary, Global.Instance.ColorPositive, Party.Instance.CountItemByCaption(draggedItem.Caption), Global.Instance.ColorTutorial));
                }
                else
                {
                    UITooltip.Show(string.Format("Cannot Use [{0}]{1}[-]\n\n[{2}]Release: Take[-]", Global.Instance.ColorSecondary, draggedItem.Caption, Global.Instance.ColorTutorial));
                }
            }
        }
    }

    /// <summary>
    /// Closes the character sheet after the press delay.
    /// </summary>
    public void CharacterSheetClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("CharacterSheetClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Undoes CharacterSheetShow. It restores the view, clears the examine text, lifts the
    /// interaction block under the same key and hides the panel. ModalDialogShowing is cleared
    /// before SetStateCombatIcons runs, because that method changes attack buttons only when no
    /// modal is showing; cooldowns that ended while the sheet was open take effect here.
    /// </summary>
    public void CharacterSheetHide()
    {
        Player.Instance.FovReset();

        LabelItemInformation.text = string.Empty;

        // The key must match the one passed to BlockInteraction in CharacterSheetShow.
        Global.Instance.UnblockInteraction("InterfaceCharacterSheet");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceCharacterSheet, false);

        // The sheet does not pause the game when it opens, but closing it sets GamePaused to false
        // regardless.
        Global.Instance.GamePaused = false;

        SetStateCombatIcons();
    }

    /// <summary>
    /// Stores the popup's value as the saved sort order, then repopulates with the scroll position
    /// reset so that the view starts at the top of the newly sorted list.
    /// </summary>
    public void CharacterSheetInventorySortOrderChanged()
    {
        Global.Instance.SettingLastInventorySortOrder = SpriteSortOrder.value;
        PopulateInventory(true);
    }

    /// <summary>
    /// Moves the sheet to the next party slot after the press delay, wrapping from 3 to 0.
    /// </summary>
    public void CharacterSheetNext_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("CharacterSheetNext_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Moves the sheet to the previous party slot after the press delay, wrapping from 0 to 3.
    /// </summary>
    public void CharacterSheetPrev_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("CharacterSheetPrev_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Opens the sheet only when no modal dialog is showing; otherwise it does nothing.
    /// CharacterSheet calls it on every slot change, so when the sheet is already open this is a
    /// no-op and only the contents are refreshed.
    /// </summary>
    public void CharacterSheetShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DoubleClickObject = string.Empty;

            Global.Instance.BlockInteraction("InterfaceCharacterSheet");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceCharacterSheet, true);

            ModalDialogShowing = true;
            ModalDialogName = "CharacterSheet";

            // The inventory scroll view is reset to its start after the panel has been activated.
            ScrollViewInventory.ResetPosition();
        }
    }

    /// <summary>
    /// True while the sheet panel is active in the hierarchy, which also requires every parent to
    /// be active.
    /// </summary>
    public bool CharacterSheetVisible()
    {
        if (_interfaceCharacterSheet.activeInHierarchy)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Closes the chest panel after the press delay. The chest itself is then closed by
    /// ChestContentClose_Action.
    /// </summary>
    public void ChestContentClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ChestContentClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Destroys the entry widgets under GridChestContent before the panel is deactivated.
    /// GameObject.Find returns only active objects, so the grid has to be looked up while the panel
    /// is still shown.
    /// </summary>
    public void ChestContentHide()
    {
        Player.Instance.FovReset();

        GameObject gridChestContent = GameObject.Find("GridChestContent");
        foreach (Transform child in gridChestContent.transform)
        {
            Destroy(child.gameObject);
        }
        LabelChestEntryInformation.text = string.Empty;

        Global.Instance.UnblockInteraction("InterfaceChestContent");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceChestContent, false);

        Global.Instance.GamePaused = false;
    }

    /// <summary>
    /// Opens the chest panel and pauses the game. The grid is repositioned and the scroll view
    /// reset after activation, so the layout uses the entries that are present at that point.
    /// </summary>
    public void ChestContentShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DragCursor.Instance.ClearCursor();

            Global.Instance.BlockInteraction("InterfaceChestContent");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceChestContent, true);

            ModalDialogShowing = true;
            ModalDialogName = "ChestContent";

            Global.Instance.GamePaused = true;

            // Instance is this same object here, reached through the static accessor.
            Instance.GridChestContent.Reposition();

            Instance.ScrollViewChestContent.ResetPosition();
        }
    }

    /// <summary>
    /// Takes the chest entry in SelectedChestEntry after the press delay.
    /// </summary>
    public void ChestContentTake_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ChestContentTake_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Takes every item from the open chest after the press delay.
    /// </summary>
    public void ChestContentTakeAll_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ChestContentTakeAll_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Clears every cooldown at once, without checking for death, and cancels the pending
    /// CompleteAttackN calls.
    /// </summary>
    public void CompleteAllAttacks()
    {
        Party.Instance.Characters[0].IsCoolingDown = false;
        Party.Instance.Characters[1].IsCoolingDown = false;
        Party.Instance.Characters[2].IsCoolingDown = false;
        Party.Instance.Characters[3].IsCoolingDown = false;
        CancelInvoke("CompleteAttack0");
        CancelInvoke("CompleteAttack1");
        CancelInvoke("CompleteAttack2");
        CancelInvoke("CompleteAttack3");
        SetStateCombatIcons();
    }

    /// <summary>
    /// Ends slot 0's cooldown. The icons are refreshed only if the character is alive; a dead
    /// character's buttons keep the disabled state they were given.
    /// </summary>
    public void CompleteAttack0()
    {
        Party.Instance.Characters[0].IsCoolingDown = false;
        if (!Party.Instance.Characters[0].IsDead)
        {
            SetStateCombatIcons();
        }
    }

    /// <summary>
    /// Ends slot 1's cooldown, with the same check for death.
    /// </summary>
    public void CompleteAttack1()
    {
        Party.Instance.Characters[1].IsCoolingDown = false;
        if (!Party.Instance.Characters[1].IsDead)
        {
            SetStateCombatIcons();
        }
    }

    /// <summary>
    /// Ends slot 2's cooldown, with the same check for death.
    /// </summary>
    public void CompleteAttack2()
    {
        Party.Instance.Characters[2].IsCoolingDown = false;
        if (!Party.Instance.Characters[2].IsDead)
        {
            SetStateCombatIcons();
        }
    }

    /// <summary>
    /// Ends slot 3's cooldown, with the same check for death.
    /// </summary>
    public void CompleteAttack3()
    {
        Party.Instance.Characters[3].IsCoolingDown = false;
        if (!Party.Instance.Characters[3].IsDead)
        {
            SetStateCombatIcons();
        }
    }

    /// <summary>
    /// Closes every conversation that is in progress, not only the first one, then hides the panel.
    /// Closing runs before InProgress is cleared.
    /// </summary>
    public void ConversationClose_Action()
    {
        _pressedButton = false;

        foreach (Conversation conversationScript in conversations)
        {
            if (conversationScript.InProgress)
            {
                conversationScript.Closing();
                conversationScript.InProgress = false;
            }
        }

        ConversationHide();
    }

    /// <summary>
    /// Closes the conversation after the press delay.
    /// </summary>
    public void ConversationClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ConversationClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Lifts the conversation block and unpauses. It does not change the field of view, which
    /// ConversationShow also leaves alone.
    /// </summary>
    public void ConversationHide()
    {
        Global.Instance.UnblockInteraction("InterfaceConversation");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceConversation, false);

        Global.Instance.GamePaused = false;
    }

    /// <summary>
    /// Advances only the first in-progress conversation found in the array collected in Awake, and
    /// clears the debounce flag afterwards.
    /// </summary>
    public void ConversationNext_Action()
    {
        foreach (Conversation conversationScript in conversations)
        {
            if (conversationScript.InProgress)
            {
                conversationScript.ShowNext();
                break;
            }
        }
        _pressedButton = false;
    }

    /// <summary>
    /// Advances the conversation after the press delay.
    /// </summary>
    public void ConversationNext_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ConversationNext_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Steps back in the first in-progress conversation, as ConversationNext_Action does in the
    /// other direction.
    /// </summary>
    public void ConversationPrev_Action()
    {
        foreach (Conversation conversationScript in conversations)
        {
            if (conversationScript.InProgress)
            {
                conversationScript.ShowPrev();
                break;
            }
        }
        _pressedButton = false;
    }

    /// <summary>
    /// Steps the conversation back after the press delay.
    /// </summary>
    public void ConversationPrev_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("ConversationPrev_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Opens the conversation panel and pauses the game. The text itself is filled in by the
    /// Conversation objects through the public labels cached in Awake.
    /// </summary>
    public void ConversationShow()
    {
        if (!ModalDialogShowing)
        {
            Global.Instance.BlockInteraction("InterfaceConversation");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceConversation, true);

            ModalDialogShowing = true;
            ModalDialogName = "Conversation";

            Global.Instance.GamePaused = true;
        }
    }

    /// <summary>
    /// True while the conversation panel is active in the hierarchy.
    /// </summary>
    public bool ConversationVisible()
    {
        if (_interfaceConversation.activeInHierarchy)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the game-over panel without touching ModalDialogShowing, GamePaused or interaction
    /// blocking.
    /// </summary>
    public void GameOver()
    {
        NGUITools.SetActive(_interfaceGameOver, true);
    }

    /// <summary>
    /// Hides the tooltip when a drag leaves a widget.
    /// </summary>
    public void Generic_DragOut()
    {
        UITooltip.Hide();
    }

    /// <summary>
    /// Hides the tooltip when the pointer leaves a widget.
    /// </summary>
    public void Generic_HoverOut()
    {
        UITooltip.Hide();
    }

    /// <summary>
    /// Maps the active scene's name to its map root. Only the names 0 to 14 and 1000 are
    /// recognised; any other name returns null, and every caller in this class checks for null.
    /// </summary>
    public GameObject GetCurrentMapRoot()
    {
        GameObject activeMap = null;
        switch (SceneManager.GetActiveScene().name)
        {
            case "0":
                activeMap = Map_Root_0;
                break;
            case "1":
                activeMap = Map_Root_1;
                break;
            case "2":
                activeMap = Map_Root_2;
                break;
            case "3":
                activeMap = Map_Root_3;
                break;
            case "4":
                activeMap = Map_Root_4;
                break;
            case "5":
                activeMap = Map_Root_5;
                break;
            case "6":
                activeMap = Map_Root_6;
                break;
            case "7":
                activeMap = Map_Root_7;
                break;
            case "8":
                activeMap = Map_Root_8;
                break;
            case "9":
                activeMap = Map_Root_9;
                break;
            case "10":
                activeMap = Map_Root_10;
                break;
            case "11":
                activeMap = Map_Root_11;
                break;
            case "12":
                activeMap = Map_Root_12;
                break;
            case "13":
                activeMap = Map_Root_13;
                break;
            case "14":
                activeMap = Map_Root_14;
                break;
            case "1000":
                activeMap = Map_Root_1000;
                break;
        }
        return activeMap;
    }

    /// <summary>
    /// Rolls the dice string "1d4+lvl" with level plus the ability modifier as the second argument;
    /// Utility.DiceRoll decides how that argument enters the roll. Level 4 with modifier +2 passes
    /// 6.
    /// </summary>
    public int GetFireballDamage(int casterLevel, int bonus)
    {
        return Utility.DiceRoll("1d4+lvl", casterLevel + bonus);
    }

    public int GetIceballDamage(int casterLevel, int bonus)
    {
        // Iceball passes level plus half the modifier. bonus / 2 is integer division, which
        // truncates toward zero before FloorToInt sees the value: +3 gives 1 and -3 gives -1, so
        // level 4 with +3 passes 5.
        return Utility.DiceRoll("1d4+lvl", casterLevel + Mathf.FloorToInt(bonus / 2));
    }

    /// <summary>
    /// Shows an item tooltip only while nothing is held on the cursor. Weapons show their
    /// translated damage dice unless they are wands, armour and shields show Protection, and the
    /// hint text names the double-click result: Use for keys, Operate for lanterns, Grab for
    /// everything else.
    /// </summary>
    public void InventoryItemHoverOver(int inventoryIndex)
    {
        if (Player.Instance.ActiveItemIndex == -1)
        {
            if (Utility.CommaDelimitedStringContains("Primary,Secondary", Party.Instance.Inventory[inventoryIndex].Category))
            {
                if (Party.Instance.Inventory[inventoryIndex].Caption.Contains("Wand"))
                {
                    UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Examine\nDouble-Click: Grab[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorTutorial));
                }
                else
                {
                    UITooltip.Show(string.Format("[{0}]{1}[-]\nDamage : [{2}]{3}[-]\n\n[{4}]Click: Examine\nDouble-Click: Grab[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorPositive, Utility.DiceTranslate(Party.Instance.Inventory[inventoryIndex].DamageDice, 1), Global.Instance.ColorTutorial));
                }
            }
            else if (Utility.CommaDelimitedStringContains("Armour,Shield", Party.Instance.Inventory[inventoryIndex].Category))
            {
                UITooltip.Show(string.Format("[{0}]{1}[-]\nProtection : [{2}]+{3}[-]\n\n[{4}]Click: Examine\nDouble-Click: Grab[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorPositive, Party.Instance.Inventory[inventoryIndex].Protection, Global.Instance.ColorTutorial));
            }
            else
            {
                if (Party.Instance.Inventory[inventoryIndex].PrefabName.Contains("Key"))
                {
                    UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Examine\nDouble-Click: Use[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorTutorial));
                }
                else if (Party.Instance.Inventory[inventoryIndex].PrefabName.Contains("Lantern"))
                {
                    UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Examine\nDouble-Click: Operate[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorTutorial));
                }
                else
                {
                    UITooltip.Show(string.Format("[{0}]{1}[-]\n\n[{2}]Click: Examine\nDouble-Click: Grab[-]", Global.Instance.ColorSecondary, Party.Instance.Inventory[inventoryIndex].Caption, Global.Instance.ColorTutorial));
                }
            }
        }
    }

    /// <summary>
    /// Sets the debounce flag and redraws the inventory with the scroll reset after the press
    /// delay.
    /// </summary>
    public void InventoryReset_Pressed()
    {
        _pressedButton = true;
        SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

        Invoke("InventoryReset_Action", Global.Instance.ButtonPressDelay);
    }

    /// <summary>
    /// Closing the sign is triggered by pressing its label.
    /// </summary>
    public void LabelSign_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("LabelSign_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Opens the letter after the press delay. It plays the narration sound instead of the click.
    /// </summary>
    public void Letter_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Narration", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Letter_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Clears the flag and closes the letter.
    /// </summary>
    public void LetterClose_Action()
    {
        _pressedButton = false;
        LetterHide();
    }

    /// <summary>
    /// Closes the letter after the press delay.
    /// </summary>
    public void LetterClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("LetterClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Closes the letter. A non-empty LetterTarget is then wrapped in a one-item list and passed to
    /// Location.ActionTargets with 1.0 as the second argument, so reading a letter can trigger
    /// scene actions when it is closed.
    /// </summary>
    public void LetterHide()
    {
        Player.Instance.FovReset();

        Global.Instance.UnblockInteraction("InterfaceLetter");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceLetter, false);

        Global.Instance.GamePaused = false;

        if (LetterTarget.Length > 0)
        {
            List<string> targetList = new List<string>();
            targetList.Add(LetterTarget);
            StartCoroutine(Location.Instance.ActionTargets(targetList, 1.0f));
        }
    }

    /// <summary>
    /// Opens the map after the press delay. Interaction must be enabled.
    /// </summary>
    public void Map_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Map_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Resets the zoom to 1.0 and centres the map on the party marker.
    /// </summary>
    public void MapCenter_Action()
    {
        _pressedButton = false;
        MapZoomLevel = 1.0f;
        SetMapZoomLevel();
        CenterMapOnMarker();
    }

    /// <summary>
    /// Centres the map after the press delay.
    /// </summary>
    public void MapCenter_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("MapCenter_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Clears the flag and hides the map.
    /// </summary>
    public void MapClose_Action()
    {
        _pressedButton = false;
        MapHide();
    }

    /// <summary>
    /// Closes the map after the press delay.
    /// </summary>
    public void MapClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("MapClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Closes the map panel. It also clears Global.Instance.MapIsShowing, which MapShow sets.
    /// </summary>
    public void MapHide()
    {
        Player.Instance.FovReset();

        Global.Instance.UnblockInteraction("InterfaceMap");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceMap, false);

        Global.Instance.GamePaused = false;

        Global.Instance.MapIsShowing = false;
    }

    /// <summary>
    /// Start also subscribes this to ScrollViewMap.onStoppedMoving, so after the player drags the
    /// map it settles back on the party marker.
    /// </summary>
    public void MapReturnToCenter()
    {
        CenterMapOnMarker();
    }

    /// <summary>
    /// Opens the map. Rotation and zoom are applied after activation, and centring on the marker is
    /// scheduled 0.1 seconds later rather than done in this call.
    /// </summary>
    public void MapShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DragCursor.Instance.ClearCursor();

            Global.Instance.BlockInteraction("InterfaceMap");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceMap, true);

            ModalDialogShowing = true;
            ModalDialogName = "Map";

            Global.Instance.GamePaused = true;

            // The title shows the caption of the current location in the primary colour.
            LabelMapTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Location.Instance.Caption);

            SetMapRotation();
            SetMapZoomLevel();
            Invoke("MapReturnToCenter", 0.1f);

            Global.Instance.MapIsShowing = true;
        }
    }

    /// <summary>
    /// Raises the zoom by 0.5. The bounds check happens in MapZoomIn_Pressed before this is
    /// scheduled.
    /// </summary>
    public void MapZoomIn_Action()
    {
        _pressedButton = false;
        MapZoomLevel += 0.5f;
        SetMapZoomLevel();
        CenterMapOnMarker();
    }

    /// <summary>
    /// Zoom moves in steps of 0.5 between 1.0 and 2.5. A press at 2.5 or above is refused with the
    /// negative sound, so starting from 1.0 the levels are 1.5, 2.0 and 2.5.
    /// </summary>
    public void MapZoomIn_Pressed()
    {
        if (!_pressedButton)
        {
            if (MapZoomLevel >= 2.5f)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Invoke("MapZoomIn_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    public void MapZoomOut_Action()
    {
        _pressedButton = false;
        MapZoomLevel -= 0.5f;
        SetMapZoomLevel();
        CenterMapOnMarker();
    }

    /// <summary>
    /// A press at 1.0 or below is refused. Each accepted press lowers the zoom by 0.5 and centres
    /// again on the marker.
    /// </summary>
    public void MapZoomOut_Pressed()
    {
        if (!_pressedButton)
        {
            if (MapZoomLevel <= 1.0f)
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
            else
            {
                _pressedButton = true;

                SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                Invoke("MapZoomOut_Action", Global.Instance.ButtonPressDelay);
            }
        }
    }

    /// <summary>
    /// Press and release handlers only set flags, and Update turns each held flag into a Move or
    /// Turn coroutine every frame.
    /// </summary>
    public void PressedMoveBackward()
    {
        _movingBackwardPressed = true;
    }

    public void PressedMoveForward()
    {
        _movingForwardPressed = true;
    }

    public void PressedMoveLeft()
    {
        _movingLeftPressed = true;
    }

    public void PressedMoveRight()
    {
        _movingRightPressed = true;
    }

    public void PressedTurnLeft()
    {
        _turningLeftPressed = true;
    }

    public void PressedTurnRight()
    {
        _turningRightPressed = true;
    }

    public void ReleasedMoveBackward()
    {
        _movingBackwardPressed = false;
    }

    public void ReleasedMoveForward()
    {
        _movingForwardPressed = false;
    }

    public void ReleasedMoveLeft()
    {
        _movingLeftPressed = false;
    }

    public void ReleasedMoveRight()
    {
        _movingRightPressed = false;
    }

    public void ReleasedTurnLeft()
    {
        _turningLeftPressed = false;
    }

    public void ReleasedTurnRight()
    {
        _turningRightPressed = false;
    }

    /// <summary>
    /// Opens the save dialog after the press delay, only while interaction is enabled.
    /// </summary>
    public void Save_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Save_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Closes the save dialog after the press delay.
    /// </summary>
    public void SaveClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("SaveClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    public void SaveGameEntrySelected()
    {
    }

    /// <summary>
    /// Removes the listed save entries before the panel is deactivated, because GameObject.Find
    /// cannot reach GridSaveGames once it is inactive. SaveShow builds the list again each time.
    /// </summary>
    public void SaveHide()
    {
        Player.Instance.FovReset();

        GameObject gridSaveGames = GameObject.Find("GridSaveGames");
        foreach (Transform child in gridSaveGames.transform)
        {
            Destroy(child.gameObject);
        }

        Global.Instance.UnblockInteraction("InterfaceSave");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceSave, false);

        Global.Instance.GamePaused = false;
    }

    /// <summary>
    /// Tries to save under the typed name after the press delay.
    /// </summary>
    public void SaveSave_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("SaveSave_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Opens the save dialog and lists the saved games. The list is sorted by SaveLoad first; each
    /// entry is a copy of the scene object named SaveGameEntry, labelled "caption (playtime)" and
    /// given the save's Id as its object name.
    /// </summary>
    public void SaveShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DragCursor.Instance.ClearCursor();

            Global.Instance.BlockInteraction("InterfaceSave");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceSave, true);

            ModalDialogShowing = true;
            ModalDialogName = "Save";

            Global.Instance.GamePaused = true;

            // The name field starts empty each time the dialog opens.
            TextSaveGameName.value = string.Empty;

            GameObject gridSaveGames = GameObject.Find("GridSaveGames");
            UIGrid gridSaveGamesComponent = gridSaveGames.GetComponent<UIGrid>();
            GameObject saveGameEntryPrefab = GameObject.Find("SaveGameEntry");

            SaveLoad.Instance.SortSavedGames();
            foreach (SaveGame savedGame in SaveLoad.Instance.SaveGames)
            {
                GameObject entry = NGUITools.AddChild(gridSaveGames, saveGameEntryPrefab);
                entry.GetComponent<UILabel>().text = string.Format("{0} ({1})", savedGame.Caption, savedGame.Playtime);
                entry.name = savedGame.Id;
            }
            // repositionNow is set and Reposition is called directly, so the grid lays out the new
            // entries in this same call.
            gridSaveGamesComponent.repositionNow = true;
            gridSaveGamesComponent.Reposition();
        }
    }

    /// <summary>
    /// Places the party marker on the current map and turns the map to the party's facing. The
    /// root's z rotation is zeroed before the marker is placed and reparented, so the marker joins
    /// the map while it is unrotated and then turns with it. The scroll view is reset whether or
    /// not a map root exists.
    /// </summary>
    public void SetMapRotation()
    {
        GameObject currentMapRoot = GetCurrentMapRoot();
        if (currentMapRoot != null)
        {
            currentMapRoot.transform.eulerAngles = new Vector3(currentMapRoot.transform.eulerAngles.x, currentMapRoot.transform.eulerAngles.y, 0.0f);

            // World x and z are scaled by -64 into marker coordinates: a player at x 3, z 5 gives
            // (-192, -320, 0).
            SpriteMapMarker.transform.localPosition = new Vector3(Player.Instance.MyTransform.position.x * -64.0f, Player.Instance.MyTransform.position.z * -64.0f, 0.0f);
            SpriteMapMarker.transform.parent = currentMapRoot.transform;

            // Facing sets the map's z rotation: N is 0, S is 180, W is -90 and E is 90 degrees.
            // Any other value leaves the map at 0.
            switch (Player.Instance.Facing)
            {
                case "N":
                    currentMapRoot.transform.eulerAngles = new Vector3(currentMapRoot.transform.eulerAngles.x, currentMapRoot.transform.eulerAngles.y, 0.0f);
                    break;
                case "S":
                    currentMapRoot.transform.eulerAngles = new Vector3(currentMapRoot.transform.eulerAngles.x, currentMapRoot.transform.eulerAngles.y, 180.0f);
                    break;
                case "W":
                    currentMapRoot.transform.eulerAngles = new Vector3(currentMapRoot.transform.eulerAngles.x, currentMapRoot.transform.eulerAngles.y, -90.0f);
                    break;
                case "E":
                    currentMapRoot.transform.eulerAngles = new Vector3(currentMapRoot.transform.eulerAngles.x, currentMapRoot.transform.eulerAngles.y, 90.0f);
                    break;
            }
        }
        ScrollViewMap.ResetPosition();
    }

    /// <summary>
    /// Scales the current map root by MapZoomLevel in x and y, keeping z at 1: a zoom of 2.0
    /// doubles both. The scroll view is then reset.
    /// </summary>
    public void SetMapZoomLevel()
    {
        GameObject currentMapRoot = GetCurrentMapRoot();
        if (currentMapRoot != null)
        {
            currentMapRoot.transform.localScale = new Vector3(MapZoomLevel, MapZoomLevel, 1.0f);
        }
        ScrollViewMap.ResetPosition();
    }

    /// <summary>
    /// Refreshes the four slots' attack icons and buttons. Icon sprites always follow the
    /// equipment: "PrefabName_Trans" for an equipped item and "Trans" for an empty hand. Button
    /// states change only while no modal dialog is showing: a dead or cooling-down character has
    /// both disabled, and otherwise primary is enabled and secondary only when a secondary item is
    /// equipped. The arrow labels are refreshed last.
    /// </summary>
    public void SetStateCombatIcons()
    {
        if (Party.Instance.Characters[0].EquipmentPrimary == null)
        {
            SpriteAttackPrimary0.spriteName = "Trans";
        }
        else
        {
            SpriteAttackPrimary0.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[0].EquipmentPrimary.PrefabName);
        }
        if (Party.Instance.Characters[0].EquipmentSecondary == null)
        {
            SpriteAttackSecondary0.spriteName = "Trans";
        }
        else
        {
            SpriteAttackSecondary0.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[0].EquipmentSecondary.PrefabName);
        }

        // Instance.ModalDialogShowing is this object's own flag, read through the static accessor.
        if (!Instance.ModalDialogShowing)
        {
            if (Party.Instance.Characters[0].IsDead || Party.Instance.Characters[0].IsCoolingDown)
            {
                ButtonAttackPrimary0.isEnabled = false;
                ButtonAttackSecondary0.isEnabled = false;
            }
            else
            {
                ButtonAttackPrimary0.isEnabled = true;
                // Primary stays usable with an empty hand because fists are an attack, while an
                // empty secondary slot has no attack to offer.
                ButtonAttackSecondary0.isEnabled = (Party.Instance.Characters[0].EquipmentSecondary == null) ? false : true;
            }
        }


        if (Party.Instance.Characters[1].EquipmentPrimary == null)
        {
            SpriteAttackPrimary1.spriteName = "Trans";
        }
        else
        {
            SpriteAttackPrimary1.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[1].EquipmentPrimary.PrefabName);
        }
        if (Party.Instance.Characters[1].EquipmentSecondary == null)
        {
            SpriteAttackSecondary1.spriteName = "Trans";
        }
        else
        {
            SpriteAttackSecondary1.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[1].EquipmentSecondary.PrefabName);
        }

        if (!Instance.ModalDialogShowing)
        {
            if (Party.Instance.Characters[1].IsDead || Party.Instance.Characters[1].IsCoolingDown)
            {
                ButtonAttackPrimary1.isEnabled = false;
                ButtonAttackSecondary1.isEnabled = false;
            }
            else
            {
                ButtonAttackPrimary1.isEnabled = true;
                ButtonAttackSecondary1.isEnabled = (Party.Instance.Characters[1].EquipmentSecondary == null) ? false : true;
            }
        }


        if (Party.Instance.Characters[2].EquipmentPrimary == null)
        {
            SpriteAttackPrimary2.spriteName = "Trans";
        }
        else
        {
            SpriteAttackPrimary2.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[2].EquipmentPrimary.PrefabName);
        }
        if (Party.Instance.Characters[2].EquipmentSecondary == null)
        {
            SpriteAttackSecondary2.spriteName = "Trans";
        }
        else
        {
            SpriteAttackSecondary2.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[2].EquipmentSecondary.PrefabName);
        }

        if (!Instance.ModalDialogShowing)
        {
            if (Party.Instance.Characters[2].IsDead || Party.Instance.Characters[2].IsCoolingDown)
            {
                ButtonAttackPrimary2.isEnabled = false;
                ButtonAttackSecondary2.isEnabled = false;
            }
            else
            {
                ButtonAttackPrimary2.isEnabled = true;
                ButtonAttackSecondary2.isEnabled = (Party.Instance.Characters[2].EquipmentSecondary == null) ? false : true;
            }
        }


        if (Party.Instance.Characters[3].EquipmentPrimary == null)
        {
            SpriteAttackPrimary3.spriteName = "Trans";
        }
        else
        {
            SpriteAttackPrimary3.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[3].EquipmentPrimary.PrefabName);
        }
        if (Party.Instance.Characters[3].EquipmentSecondary == null)
        {
            SpriteAttackSecondary3.spriteName = "Trans";
        }
        else
        {
            SpriteAttackSecondary3.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[3].EquipmentSecondary.PrefabName);
        }

        if (!Instance.ModalDialogShowing)
        {
            if (Party.Instance.Characters[3].IsDead || Party.Instance.Characters[3].IsCoolingDown)
            {
                ButtonAttackPrimary3.isEnabled = false;
                ButtonAttackSecondary3.isEnabled = false;
            }
            else
            {
                ButtonAttackPrimary3.isEnabled = true;
                ButtonAttackSecondary3.isEnabled = (Party.Instance.Characters[3].EquipmentSecondary == null) ? false : true;
            }
        }

        UpdateCharacterBlockArrowCounts();
    }

    /// <summary>
    /// Opens settings after the press delay.
    /// </summary>
    public void Settings_Pressed()
    {
        if (Global.Instance.IsInteractionEnabled() && !_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("Settings_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Closes settings after the press delay. SettingsClose_Action also resets the Quit
    /// confirmation.
    /// </summary>
    public void SettingsClose_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("SettingsClose_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Reads the toggles back into Global while the settings panel is still active, because
    /// GameObject.Find cannot reach them once it is deactivated. A changed Reduced Difficulty or
    /// Low Resolution toggle is announced first, by comparing it with the stored value before that
    /// value is overwritten. The values are then saved and applied.
    /// </summary>
    public void SettingsHide()
    {
        Player.Instance.FovReset();

        // This comparison must run before the assignments below; after them, the toggle and the
        // stored value are always equal.
        if (GameObject.Find("ToggleSettingsReducedDifficulty").GetComponentInChildren<UIToggle>().value != Global.Instance.SettingReducedDifficulty)
        {
            Location.Instance.ShowNarration("'Weaker Enemies' setting change takes effect after next Load.", true);
        }
        if (GameObject.Find("ToggleSettingsLowResolution").GetComponentInChildren<UIToggle>().value != Global.Instance.SettingLowResolution)
        {
            Location.Instance.ShowNarration("'Low Resolution' setting change requires a restart of the game.", true);
        }
        Global.Instance.SettingLowResolution = GameObject.Find("ToggleSettingsLowResolution").GetComponentInChildren<UIToggle>().value;
        Global.Instance.SettingAdvancedEffects = GameObject.Find("ToggleSettingsAdvancedEffects").GetComponentInChildren<UIToggle>().value;
        Global.Instance.SettingFeedbackUnderlay = GameObject.Find("ToggleSettingsFeedbackUnderlay").GetComponentInChildren<UIToggle>().value;
        Global.Instance.SettingMuteAmbience = GameObject.Find("ToggleSettingsMuteAmbience").GetComponentInChildren<UIToggle>().value;
        Global.Instance.SettingMuteSfx = GameObject.Find("ToggleSettingsMuteSoundEffect").GetComponentInChildren<UIToggle>().value;
        Global.Instance.SettingReducedDifficulty = GameObject.Find("ToggleSettingsReducedDifficulty").GetComponentInChildren<UIToggle>().value;

        Global.Instance.UnblockInteraction("InterfaceSettings");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceSettings, false);

        // Settings are saved before they are applied, so ApplySettings reads the values that were
        // just stored.
        Global.Instance.SaveSettings();
        ApplySettings();

        Global.Instance.GamePaused = false;
    }

    /// <summary>
    /// Quits after the press delay. The first press only asks for confirmation.
    /// </summary>
    public void SettingsQuit_Pressed()
    {
        if (!_pressedButton)
        {
            _pressedButton = true;

            SoundManager.PlaySFX("Click", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            Invoke("SettingsQuit_Action", Global.Instance.ButtonPressDelay);
        }
    }

    /// <summary>
    /// Opens settings. The toggles are filled from Global after the panel is activated, because
    /// GameObject.Find cannot locate them while it is inactive.
    /// </summary>
    public void SettingsShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DragCursor.Instance.ClearCursor();

            Global.Instance.BlockInteraction("InterfaceSettings");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceSettings, true);

            ModalDialogShowing = true;
            ModalDialogName = "Settings";

            Global.Instance.GamePaused = true;

            GameObject.Find("ToggleSettingsLowResolution").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingLowResolution;
            GameObject.Find("ToggleSettingsAdvancedEffects").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingAdvancedEffects;
            GameObject.Find("ToggleSettingsFeedbackUnderlay").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingFeedbackUnderlay;
            GameObject.Find("ToggleSettingsMuteAmbience").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingMuteAmbience;
            GameObject.Find("ToggleSettingsMuteSoundEffect").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingMuteSfx;
            GameObject.Find("ToggleSettingsReducedDifficulty").GetComponentInChildren<UIToggle>().value = Global.Instance.SettingReducedDifficulty;
        }
    }

    /// <summary>
    /// True while the settings panel is active in the hierarchy.
    /// </summary>
    public bool SettingsVisible()
    {
        if (_interfaceSettings.activeInHierarchy)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Enables each potion shortcut when any living character is at or below
    /// Global.PotionShortcutThreshold percent and the party has that potion; the mana test counts
    /// only Mages. The percentage is floored: 7 of 30 HP gives floor(23.3) = 23, which enables the
    /// shortcut with a threshold of 25. An enabled button shows the party's potion count and a
    /// disabled one a blank label.
    /// </summary>
    public void ShowHidePotionShortcuts()
    {
        bool showHealthShortcut = false;
        bool showManaShortcut = false;
        foreach (Character character in Party.Instance.Characters)
        {
            if (Mathf.FloorToInt(character.HpRemaining * 100.0f / character.EffectiveHpTotal) <= Global.PotionShortcutThreshold && !character.IsDead && Party.Instance.CountItemByCaption("Potion Of Health") > 0)
            {
                showHealthShortcut = true;
            }
            if (character.Profession == "Mage" && Mathf.FloorToInt(character.MpRemaining * 100.0f / character.EffectiveMpTotal) <= Global.PotionShortcutThreshold && !character.IsDead && Party.Instance.CountItemByCaption("Potion Of Mana") > 0)
            {
                showManaShortcut = true;
            }
        }

        if (showHealthShortcut)
        {
            ButtonHealthPotionShortcut.isEnabled = true;
            LabelHealthPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Health"));
        }
        else
        {
            ButtonHealthPotionShortcut.isEnabled = false;
            LabelHealthPotionShortcutCount.text = string.Empty;
        }
        if (showManaShortcut)
        {
            ButtonManaPotionShortcut.isEnabled = true;
            LabelManaPotionShortcutCount.text = string.Format("{0}", Party.Instance.CountItemByCaption("Potion Of Mana"));
        }
        else
        {
            ButtonManaPotionShortcut.isEnabled = false;
            LabelManaPotionShortcutCount.text = string.Empty;
        }
    }

    /// <summary>
    /// Clears the sign text, restores the view and lifts the block. It then runs any targets queued
    /// in Global.Instance.SignTargets through Location.ActionTargets with 0.5 as the second
    /// argument.
    /// </summary>
    public void SignHide()
    {
        LabelSign.text = string.Empty;

        Player.Instance.FovReset();

        Global.Instance.UnblockInteraction("InterfaceSign");

        ModalDialogShowing = false;
        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", true);

        NGUITools.SetActive(_interfaceSign, false);

        Global.Instance.GamePaused = false;

        if (Global.Instance.SignTargets.Count > 0)
        {
            StartCoroutine(Location.Instance.ActionTargets(Global.Instance.SignTargets, 0.5f));
        }
    }

    /// <summary>
    /// Zooms the view to 20 and sets the text at once, but blocks interaction and shows the panel
    /// only 0.5 seconds later in SignShowComplete. Until then ModalDialogShowing is still false, so
    /// another dialog could open in that gap.
    /// </summary>
    public void SignShow(string caption)
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(20.0f);

            DragCursor.Instance.ClearCursor();

            LabelSign.text = caption;

            Invoke("SignShowComplete", 0.5f);
        }
    }

    /// <summary>
    /// Accepts the three literal sort names stored in the setting. Any other string leaves the
    /// inventory order unchanged.
    /// </summary>
    public void SortInventoryBy(string sortType)
    {
        switch (sortType)
        {
            case "Sort By Name":
                Party.Instance.InventorySortAlpha();
                break;
            case "Sort By Category":
                Party.Instance.InventorySortCategory();
                break;
            case "Sort By Equipped":
                Party.Instance.InventorySortEquipped();
                break;
        }
    }

    /// <summary>
    /// Shows the placeholder text while the name field is empty and hides it as soon as anything is
    /// typed.
    /// </summary>
    public void TextFieldSaveGameNameChanging()
    {
        if (TextSaveGameName.value.Length == 0)
        {
            LabelTextTipSaveGameName.text = "Save Game Name";
        }
        else
        {
            LabelTextTipSaveGameName.text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the party-wide ArrowCount next to each slot whose secondary Caption contains "bow".
    /// The test is case-sensitive, so "Longbow" matches and a caption spelled "Bow" would not. All
    /// other slots, empty ones included, get a blank label.
    /// </summary>
    public void UpdateCharacterBlockArrowCounts()
    {
        if (Party.Instance.Characters[0].EquipmentSecondary != null)
        {
            if (Party.Instance.Characters[0].EquipmentSecondary.Caption.Contains("bow"))
            {
                LabelCharacter0ArrowCount.text = string.Format("{0}", Party.Instance.ArrowCount);
            }
            else
            {
                LabelCharacter0ArrowCount.text = string.Empty;
            }
        }
        else
        {
            LabelCharacter0ArrowCount.text = string.Empty;
        }

        if (Party.Instance.Characters[1].EquipmentSecondary != null)
        {

            if (Party.Instance.Characters[1].EquipmentSecondary.Caption.Contains("bow"))
            {
                LabelCharacter1ArrowCount.text = string.Format("{0}", Party.Instance.ArrowCount);
            }
            else
            {
                LabelCharacter1ArrowCount.text = string.Empty;
            }
        }
        else
        {
            LabelCharacter1ArrowCount.text = string.Empty;
        }

        if (Party.Instance.Characters[2].EquipmentSecondary != null)
        {

            if (Party.Instance.Characters[2].EquipmentSecondary.Caption.Contains("bow"))
            {
                LabelCharacter2ArrowCount.text = string.Format("{0}", Party.Instance.ArrowCount);
            }
            else
            {
                LabelCharacter2ArrowCount.text = string.Empty;
            }
        }
        else
        {
            LabelCharacter2ArrowCount.text = string.Empty;
        }

        if (Party.Instance.Characters[3].EquipmentSecondary != null)
        {

            if (Party.Instance.Characters[3].EquipmentSecondary.Caption.Contains("bow"))
            {
                LabelCharacter3ArrowCount.text = string.Format("{0}", Party.Instance.ArrowCount);
            }
            else
            {
                LabelCharacter3ArrowCount.text = string.Empty;
            }
        }
        else
        {
            LabelCharacter3ArrowCount.text = string.Empty;
        }
    }

    /// <summary>
    /// Recalculates the shown character's effective stats before any label is filled, so every line
    /// reads the same values. The four stat buttons are enabled only while PointPool is above 0.
    /// </summary>
    public void UpdateCharacterSheetInformation()
    {
        Party.Instance.Characters[_characterSheetIndex].CalculateEffectiveStats();

        LabelCharacterSheetTitle.text = string.Format("[FF9E00]{0}", Party.Instance.Characters[_characterSheetIndex].Caption);
        // A Gender of 1 selects the "m" portraits and any other value the "f" ones: Gender 1 with
        // PortraitIndex 3 gives "m3", Gender 0 gives "f3". All three button states use the same
        // sprite.
        ButtonCharacterSheetPortrait.normalSprite = Party.Instance.Characters[_characterSheetIndex].Gender == 1 ? string.Format("m{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex) : string.Format("f{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex);
        ButtonCharacterSheetPortrait.hoverSprite = Party.Instance.Characters[_characterSheetIndex].Gender == 1 ? string.Format("m{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex) : string.Format("f{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex);
        ButtonCharacterSheetPortrait.pressedSprite = Party.Instance.Characters[_characterSheetIndex].Gender == 1 ? string.Format("m{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex) : string.Format("f{0}", Party.Instance.Characters[_characterSheetIndex].PortraitIndex);
        LabelCharacterSheetClass.text = string.Format("[{0}]CLASS:[-] {1}", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Profession);
        LabelCharacterSheetLevel.text = string.Format("[{0}]LEVEL:[-] {1}", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].Level);
        // Current HP is floored for display, so 12.7 of 20 shows as 12/20.
        LabelCharacterSheetHealth.text = string.Format("[{0}]HEALTH:[-] {1}/{2}", Global.Instance.ColorPrimary, Mathf.FloorToInt(Party.Instance.Characters[_characterSheetIndex].HpRemaining), Party.Instance.Characters[_characterSheetIndex].EffectiveHpTotal);
        // Only Mages show mana values; everyone else shows -/-.
        if (Party.Instance.Characters[_characterSheetIndex].Profession == "Mage")
        {
            LabelCharacterSheetMana.text = string.Format("[{0}]MANA:[-] {1}/{2}", Global.Instance.ColorPrimary, Mathf.FloorToInt(Party.Instance.Characters[_characterSheetIndex].MpRemaining), Party.Instance.Characters[_characterSheetIndex].EffectiveMpTotal);
        }
        else
        {
            LabelCharacterSheetMana.text = string.Format("[{0}]MANA:[-] -/-", Global.Instance.ColorPrimary);
        }
        LabelCharacterSheetAc.text = string.Format("[{0}]PROTECTION:[-] {1}", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].EffectiveAc);
        // Each ability line shows the score and its modifier in brackets. A modifier of 2 shows
        // "(+2)" in the positive colour, -1 shows "(-1)" in the negative colour, and 0 shows "(0)"
        // in the positive colour.
        LabelCharacterSheetStrength.text = string.Format("[{0}]STRENGTH:[-] {1} [{2}]({3}{4})[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].EffectiveStrength, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveStrength, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveStrength, false) > 0 ? "+" : string.Empty, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveStrength, false));
        LabelCharacterSheetDexterity.text = string.Format("[{0}]DEXTERITY:[-] {1} [{2}]({3}{4})[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].EffectiveDexterity, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveDexterity, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveDexterity, false) > 0 ? "+" : string.Empty, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveDexterity, false));
        LabelCharacterSheetVitality.text = string.Format("[{0}]VITALITY:[-] {1} [{2}]({3}{4})[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].EffectiveVitality, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveVitality, true) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveVitality, false) > 0 ? "+" : string.Empty, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveVitality, true));
        LabelCharacterSheetIntellect.text = string.Format("[{0}]INTELLECT:[-] {1} [{2}]({3}{4})[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[_characterSheetIndex].EffectiveIntellect, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveIntellect, false) < 0 ? Global.Instance.ColorNegative : Global.Instance.ColorPositive, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveIntellect, false) > 0 ? "+" : string.Empty, Utility.GetAbilityModifier(Party.Instance.Characters[_characterSheetIndex].EffectiveIntellect, false));
        LabelCharacterSheetArrows.text = string.Format("{0}", Party.Instance.ArrowCount);
        LabelCharacterSheetGold.text = string.Format("{0}", Party.Instance.GoldCount);
        // Totems are shown against the fixed Global.TotemMaximum.
        LabelCharacterSheetTotems.text = string.Format("{0}/{1}", Party.Instance.TotemCount, Global.TotemMaximum);
        ButtonStrengthPlus.isEnabled = Party.Instance.Characters[_characterSheetIndex].PointPool > 0 ? true : false;
        ButtonDexterityPlus.isEnabled = Party.Instance.Characters[_characterSheetIndex].PointPool > 0 ? true : false;
        ButtonIntellectPlus.isEnabled = Party.Instance.Characters[_characterSheetIndex].PointPool > 0 ? true : false;
        ButtonVitalityPlus.isEnabled = Party.Instance.Characters[_characterSheetIndex].PointPool > 0 ? true : false;
    }

    /// <summary>
    /// Sets the map button to the compass icon for the facing, in all four button states, so hover,
    /// press and the disabled state keep the same icon. An unknown facing leaves the sprites as
    /// they are.
    /// </summary>
    public void UpdateCompassSprite(string facing)
    {
        switch (facing)
        {
            case "S":
                Instance.ButtonMap.normalSprite = "Icon_South";
                Instance.ButtonMap.hoverSprite = "Icon_South";
                Instance.ButtonMap.pressedSprite = "Icon_South";
                Instance.ButtonMap.disabledSprite = "Icon_South";
                break;
            case "W":
                Instance.ButtonMap.normalSprite = "Icon_West";
                Instance.ButtonMap.hoverSprite = "Icon_West";
                Instance.ButtonMap.pressedSprite = "Icon_West";
                Instance.ButtonMap.disabledSprite = "Icon_West";
                break;
            case "N":
                Instance.ButtonMap.normalSprite = "Icon_North";
                Instance.ButtonMap.hoverSprite = "Icon_North";
                Instance.ButtonMap.pressedSprite = "Icon_North";
                Instance.ButtonMap.disabledSprite = "Icon_North";
                break;
            case "E":
                Instance.ButtonMap.normalSprite = "Icon_East";
                Instance.ButtonMap.hoverSprite = "Icon_East";
                Instance.ButtonMap.pressedSprite = "Icon_East";
                Instance.ButtonMap.disabledSprite = "Icon_East";
                break;
        }
    }

    /// <summary>
    /// Hides every map root first, then activates the current scene's root if the party may see it.
    /// Without a map the marker is hidden and LabelNoMap is shown instead.
    /// </summary>
    public void UpdateMap()
    {
        NGUITools.SetActive(Map_Root_0, false);
        NGUITools.SetActive(Map_Root_1, false);
        NGUITools.SetActive(Map_Root_2, false);
        NGUITools.SetActive(Map_Root_3, false);
        NGUITools.SetActive(Map_Root_4, false);
        NGUITools.SetActive(Map_Root_5, false);
        NGUITools.SetActive(Map_Root_6, false);
        NGUITools.SetActive(Map_Root_7, false);
        NGUITools.SetActive(Map_Root_8, false);
        NGUITools.SetActive(Map_Root_9, false);
        NGUITools.SetActive(Map_Root_10, false);
        NGUITools.SetActive(Map_Root_11, false);
        NGUITools.SetActive(Map_Root_12, false);
        NGUITools.SetActive(Map_Root_13, false);
        NGUITools.SetActive(Map_Root_14, false);
        NGUITools.SetActive(Map_Root_1000, false);

        // A map is available when the party has collected this scene's map or the location starts
        // with one.
        if (Party.Instance.Maps.Contains(SceneManager.GetActiveScene().name) || Location.Instance.StartsWithMap)
        {
            NGUITools.SetActive(LabelNoMap, false);
            SpriteMapMarker.enabled = true;

            GameObject currentMapRoot = GetCurrentMapRoot();
            if (currentMapRoot != null)
            {
                NGUITools.SetActive(currentMapRoot, true);
            }
        }
        else
        {
            SpriteMapMarker.enabled = false;
            NGUITools.SetActive(LabelNoMap, true);
        }
    }

    /// <summary>
    /// Moves one point from PointPool to BaseDexterity and recalculates.
    /// UpdateCharacterSheetInformation then disables the plus buttons once the pool reaches 0.
    /// </summary>
    private void ButtonDexterityPlus_Action()
    {
        _pressedButton = false;
        Party.Instance.Characters[_characterSheetIndex].PointPool--;
        Party.Instance.Characters[_characterSheetIndex].BaseDexterity++;
        Party.Instance.Characters[_characterSheetIndex].CalculateEffectiveStats();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Drops the held item onto the floor tile below the player. All colliders within 5 units
    /// straight down are collected and the first with a FloorTile component is used. No held item,
    /// no hit, no floor tile, or a tile with PreventDrops each end with the negative sound.
    /// </summary>
    private void ButtonDropItem_Action()
    {
        _pressedButton = false;
        if (Player.Instance.ActiveItemIndex != -1)
        {
            RaycastHit[] hits = Physics.RaycastAll(Player.Instance.MyTransform.position, Vector3.down, 5.0f);
            if (hits.Length > 0)
            {
                FloorTile floorScript = null;
                foreach (RaycastHit hit in hits)
                {
                    floorScript = hit.collider.gameObject.GetComponent<FloorTile>();
                    if (floorScript)
                    {
                        break;
                    }
                }
                if (floorScript)
                {
                    if (floorScript.PreventDrops)
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                    }
                    else
                    {
                        // FloorTile.DropActiveItem does the drop itself. The inventory and sheet
                        // are then redrawn here.
                        floorScript.DropActiveItem();

                        PopulateInventory(false);
                        UpdateCharacterSheetInformation();
                    }
                }
                else
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
                }
            }
            else
            {
                SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
            }
        }
        else
        {
            SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        }
    }

    /// <summary>
    /// Moves one point from PointPool to BaseIntellect, then recalculates and redraws the sheet.
    /// </summary>
    private void ButtonIntellectPlus_Action()
    {
        _pressedButton = false;
        Party.Instance.Characters[_characterSheetIndex].PointPool--;
        Party.Instance.Characters[_characterSheetIndex].BaseIntellect++;
        Party.Instance.Characters[_characterSheetIndex].CalculateEffectiveStats();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Moves one point from PointPool to BaseStrength, then recalculates and redraws the sheet.
    /// </summary>
    private void ButtonStrengthPlus_Action()
    {
        _pressedButton = false;
        Party.Instance.Characters[_characterSheetIndex].PointPool--;
        Party.Instance.Characters[_characterSheetIndex].BaseStrength++;
        Party.Instance.Characters[_characterSheetIndex].CalculateEffectiveStats();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Moves one point from PointPool to BaseVitality, then recalculates and redraws the sheet.
    /// </summary>
    private void ButtonVitalityPlus_Action()
    {
        _pressedButton = false;
        Party.Instance.Characters[_characterSheetIndex].PointPool--;
        Party.Instance.Characters[_characterSheetIndex].BaseVitality++;
        Party.Instance.Characters[_characterSheetIndex].CalculateEffectiveStats();
        UpdateCharacterSheetInformation();
    }

    /// <summary>
    /// Centres the scroll view on the marker through the UICenterOnChild component on the current
    /// map root. When there is no root for the scene, nothing happens.
    /// </summary>
    private void CenterMapOnMarker()
    {
        GameObject currentMapRoot = GetCurrentMapRoot();
        if (currentMapRoot != null)
        {
            UICenterOnChild centerScript = currentMapRoot.GetComponent<UICenterOnChild>();
            centerScript.CenterOn(SpriteMapMarker.transform);
        }
    }

    /// <summary>
    /// Portrait 0 opens the sheet for slot 0.
    /// </summary>
    private void Character0Portrait_Action()
    {
        _pressedButton = false;
        CharacterSheet(0);
    }

    private void Character1Portrait_Action()
    {
        _pressedButton = false;
        CharacterSheet(1);
    }

    private void Character2Portrait_Action()
    {
        _pressedButton = false;
        CharacterSheet(2);
    }

    private void Character3Portrait_Action()
    {
        _pressedButton = false;
        CharacterSheet(3);
    }

    /// <summary>
    /// Opens the sheet for one party slot or switches it to that slot. _characterSheetIndex is set
    /// first, because UpdateCharacterSheetInformation, PopulateInventory and PopulateEquipment all
    /// read it. CharacterSheetShow must run before PopulateInventory, which finds the inventory
    /// buttons with GameObject.Find and so needs the panel to be active.
    /// </summary>
    private void CharacterSheet(int characterIndex)
    {
        DragCursor.Instance.ClearCursor();

        _characterSheetIndex = characterIndex;

        CharacterSheetShow();
        UpdateCharacterSheetInformation();

        // Mages get slot backgrounds for their weapon options; everyone else gets sword and bow
        // backgrounds.
        if (Party.Instance.Characters[_characterSheetIndex].Profession == "Mage")
        {
            ButtonEquipmentPrimary.normalSprite = "EquipmentSlot_SwordWand";
            ButtonEquipmentSecondary.normalSprite = "EquipmentSlot_Wand";
        }
        else
        {
            ButtonEquipmentPrimary.normalSprite = "EquipmentSlot_Sword";
            ButtonEquipmentSecondary.normalSprite = "EquipmentSlot_Bow";
        }

        PopulateInventory(true);
        PopulateEquipment();
    }

    private void CharacterSheetClose_Action()
    {
        _pressedButton = false;
        CharacterSheetHide();
    }

    private void CharacterSheetNext_Action()
    {
        _pressedButton = false;

        // Wraps after slot 3: from 3 the next slot is 0.
        _characterSheetIndex++;
        if (_characterSheetIndex > 3)
        {
            _characterSheetIndex = 0;
        }

        CharacterSheet(_characterSheetIndex);
    }

    private void CharacterSheetPrev_Action()
    {
        _pressedButton = false;

        // Wraps before slot 0: from 0 the previous slot is 3.
        _characterSheetIndex--;
        if (_characterSheetIndex < 0)
        {
            _characterSheetIndex = 3;
        }

        CharacterSheet(_characterSheetIndex);
    }

    /// <summary>
    /// Hides the chest panel, then closes the first open chest found in the scene, passing false.
    /// </summary>
    private void ChestContentClose_Action()
    {
        _pressedButton = false;

        ChestContentHide();

        Chest[] chests = FindObjectsOfType(typeof(Chest)) as Chest[];
        foreach (Chest chestScript in chests)
        {
            if (chestScript.IsOpen)
            {
                chestScript.Close(false);
                break;
            }
        }
    }

    /// <summary>
    /// An empty SelectedChestEntry is refused. Otherwise the first open chest takes that entry, and
    /// the selection and its information label are cleared afterwards.
    /// </summary>
    private void ChestContentTake_Action()
    {
        _pressedButton = false;

        if (SelectedChestEntry.Length == 0)
        {
            SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        }
        else
        {
            Chest[] chests = FindObjectsOfType(typeof(Chest)) as Chest[];
            foreach (Chest chestScript in chests)
            {
                if (chestScript.IsOpen)
                {
                    chestScript.TakeItem(SelectedChestEntry);
                    break;
                }
            }

            SelectedChestEntry = string.Empty;
            LabelChestEntryInformation.text = string.Empty;
        }
    }

    /// <summary>
    /// Every item goes from the first open chest to the party, and the selection is cleared even
    /// though none was needed.
    /// </summary>
    private void ChestContentTakeAll_Action()
    {
        _pressedButton = false;

        Chest[] chests = FindObjectsOfType(typeof(Chest)) as Chest[];
        foreach (Chest chestScript in chests)
        {
            if (chestScript.IsOpen)
            {
                chestScript.TakeAllItems();
                break;
            }
        }

        SelectedChestEntry = string.Empty;
        LabelChestEntryInformation.text = string.Empty;
    }

    /// <summary>
    /// Scans every Item component in the scene for the first one with IsBeingDragged set, and
    /// returns null when none is. It runs on each portrait drag-over, so its cost grows with the
    /// number of Items in the scene.
    /// </summary>
    private Item DraggingItem()
    {
        Item item = null;
        Item[] items = FindObjectsOfType(typeof(Item)) as Item[];
        foreach (Item itemScript in items)
        {
            if (itemScript.IsBeingDragged)
            {
                item = itemScript;
                break;
            }
        }
        return item;
    }

    /// <summary>
    /// A lantern is toggled in place. Any other item is picked up: ActiveItemIndex is set and the
    /// cursor shows its "_Trans" sprite until it is used on a slot, a portrait or another item.
    /// </summary>
    private void InventoryItemDoublePressed(int inventoryIndex)
    {
        if (Party.Instance.Inventory[inventoryIndex].PrefabName.Contains("Lantern"))
        {
            Player.Instance.PlayerLanternToggle();
        }
        else
        {
            Player.Instance.ActiveItemIndex = inventoryIndex;
            DragCursor.Instance.SetCursor(string.Format("{0}_Trans", Party.Instance.Inventory[inventoryIndex].PrefabName));

            UITooltip.Hide();
            LabelItemInformation.text = string.Empty;
        }
    }

    /// <summary>
    /// Handles a single press on an inventory button. With an item held, a red or blue reed pressed
    /// on a potion flask brews a potion, and any other press on a filled slot releases the held
    /// item and examines the pressed one. With nothing held, the item's description is shown with a
    /// hint for its double-press action.
    /// </summary>
    private void InventoryItemPressed(int inventoryIndex)
    {
        // The name of the hovered UI object is stored in DoubleClickObject on every press.
        if (UICamera.hoveredObject != null)
        {
            DoubleClickObject = UICamera.hoveredObject.name;
        }

        if (Player.Instance.ActiveItemIndex != -1)
        {
            bool makeNewPotion = false;
            string itemToCreate = string.Empty;

            // Red reed on a flask brews a health potion and blue reed on a flask a mana potion.
            // The held item must be the reed and the pressed item the flask, and both are matched
            // by Caption substrings.
            if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Reed (Red)") && Party.Instance.Inventory[inventoryIndex].Caption.Contains("Potion Flask"))
            {
                makeNewPotion = true;
                itemToCreate = "Itm_Potion_Health";
            }
            else if (Party.Instance.Inventory[Player.Instance.ActiveItemIndex].Caption.Contains("Reed (Blue)") && Party.Instance.Inventory[inventoryIndex].Caption.Contains("Potion Flask"))
            {
                makeNewPotion = true;
                itemToCreate = "Itm_Potion_Mana";
            }
            else if (Party.Instance.GetInventoryCount() >= (inventoryIndex + 1))
            {
                Player.Instance.ActiveItemIndex = -1;
                DragCursor.Instance.ClearCursor();

                LabelItemInformation.text = string.Format("{0}", Party.Instance.Inventory[inventoryIndex].Description);

                UITooltip.Hide();
            }

            if (makeNewPotion)
            {
                // Brewing needs a Mage in the party. Without one, a message says no member can use
                // the tool.
                if (Party.Instance.HasProfession("Mage"))
                {
                    // If every Mage is poisoned or dead, brewing is refused. The Where and All
                    // filter looks only at Mages.
                    if (Party.Instance.Characters.Where(x => x.Profession == "Mage").All(x => x.IsPoisoned || x.IsDead))
                    {
                        SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                        Location.Instance.Feedback.Add(string.Format("All [{0}]Party[-] members capable of that are currently [{1}]Poisoned[-] or incapacitated.", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
                    }
                    else
                    {
                        // Refused for lack of room only when all four parts hold: more than one of
                        // the held reed, more than one empty flask, none of the target potion
                        // already, and a full inventory.
                        if (Party.Instance.CountItemByPrefabName(Party.Instance.Inventory[Player.Instance.ActiveItemIndex].PrefabName) > 1 && Party.Instance.CountItemByPrefabName("Itm_Potion_Empty") > 1 && Party.Instance.CountItemByPrefabName(itemToCreate) == 0 && Party.Instance.IsInventoryFull())
                        {
                            SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                            Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] has no room in their inventory to create that item.", Global.Instance.ColorPrimary));
                        }
                        else
                        {
                            // The held reed is removed by its index first, while ActiveItemIndex
                            // is still valid. The potion is appended and the flask removed by
                            // prefab name afterwards, so the index shifts do not matter.
                            Party.Instance.Inventory.RemoveAt(Player.Instance.ActiveItemIndex);

                            // The potion prefab is loaded from Items/ plus its name, instantiated
                            // to read its fields into a new ItemData, and destroyed once it has
                            // been copied.
                            GameObject spawned = Instantiate(Resources.Load(string.Format("Items/{0}", itemToCreate), typeof(GameObject))) as GameObject;
                            spawned.transform.position = new Vector3(0.0f, 50.0f, 0.0f);
                            Item SpawnedItemScript = spawned.GetComponent<Item>();

                            ItemData itemData = new ItemData();
                            itemData.Caption = SpawnedItemScript.Caption;
                            itemData.Category = SpawnedItemScript.Category;
                            itemData.DamageDice = SpawnedItemScript.DamageDice;
                            itemData.Description = SpawnedItemScript.Description;
                            itemData.Effect = SpawnedItemScript.Effect;
                            itemData.IsBlunt = SpawnedItemScript.IsBlunt;
                            itemData.IsEquipped = false;
                            itemData.IsStackable = SpawnedItemScript.IsStackable;
                            itemData.PrefabName = itemToCreate;
                            itemData.Protection = SpawnedItemScript.Protection;
                            itemData.Range = SpawnedItemScript.Range;
                            itemData.Stat = SpawnedItemScript.Stat;
                            itemData.StatBonus = SpawnedItemScript.StatBonus;
                            itemData.UseableBy = SpawnedItemScript.UseableBy;
                            itemData.Value = SpawnedItemScript.Value;
                            Party.Instance.Inventory.Add(itemData);

                            // A random Mage gets the skill XP and is named in the message,
                            // whichever character's sheet is open.
                            int mageIndex = Party.Instance.RandomCharacterOfProfession("Mage");
                            Party.Instance.AwardXp(Global.XpAward_SkillUse, false, mageIndex);

                            SoundManager.PlaySFX("Potion", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                            Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] brewed a [{2}]{3}[-].", Global.Instance.ColorPrimary, Party.Instance.Characters[mageIndex].Caption, Global.Instance.ColorSecondary, itemData.Caption));

                            Destroy(spawned);

                            Player.Instance.ActiveItemIndex = -1;
                            DragCursor.Instance.ClearCursor();

                            // One empty flask is used up, removed by prefab name rather than by
                            // the pressed index.
                            Party.Instance.DestroyFirstFound("Itm_Potion_Empty");

                            PopulateInventory(false);
                        }
                    }
                }
                else
                {
                    SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

                    Location.Instance.Feedback.Add(string.Format("No [{0}]Party[-] members are able to use that tool.", Global.Instance.ColorPrimary));
                }
            }
        }
        else
        {
            // With nothing held, the hint is built by category: damage dice for weapons other than
            // wands, Protection for armour and shields, and Use, Operate or Grab for the rest.
            string actionText = string.Empty;
            if (Utility.CommaDelimitedStringContains("Primary,Secondary", Party.Instance.Inventory[inventoryIndex].Category))
            {
                if (Party.Instance.Inventory[inventoryIndex].Caption.Contains("Wand"))
                {
                    actionText = string.Format("[{0}]Double-Tap: Grab[-]", Global.Instance.ColorTutorial);
                }
                else
                {
                    actionText = string.Format("[{0}]Damage: [-][{1}]{2}[-][{3}], Double-Tap: Grab[-]", Global.Instance.ColorTutorial, Global.Instance.ColorPositive, Utility.DiceTranslate(Party.Instance.Inventory[inventoryIndex].DamageDice, 1), Global.Instance.ColorTutorial);
                }
            }
            else if (Utility.CommaDelimitedStringContains("Armour,Shield", Party.Instance.Inventory[inventoryIndex].Category))
            {
                actionText = string.Format("[{0}]Protection: [-][{1}]+{2}[-][{3}], Double-Tap: Grab[-]", Global.Instance.ColorTutorial, Global.Instance.ColorPositive, Party.Instance.Inventory[inventoryIndex].Protection, Global.Instance.ColorTutorial);
            }
            else
            {
                if (Party.Instance.Inventory[inventoryIndex].PrefabName.Contains("Key"))
                {
                    actionText = string.Format("[{0}]Double-Tap: Use[-]", Global.Instance.ColorTutorial);
                }
                else if (Party.Instance.Inventory[inventoryIndex].PrefabName.Contains("Lantern"))
                {
                    actionText = string.Format("[{0}]Double-Tap: Operate[-]", Global.Instance.ColorTutorial);
                }
                else
                {
                    actionText = string.Format("[{0}]Double-Tap: Grab[-]", Global.Instance.ColorTutorial);
                }
            }

            // The description and the hint are shown together in the sheet's information label,
            // and any tooltip is hidden.
            LabelItemInformation.text = string.Format("{0} [{1}]", Party.Instance.Inventory[inventoryIndex].Description, actionText);

            UITooltip.Hide();
        }
    }

    private void InventoryReset_Action()
    {
        _pressedButton = false;
        PopulateInventory(true);
    }

    /// <summary>
    /// Clears the flag and closes the sign.
    /// </summary>
    private void LabelSign_Action()
    {
        _pressedButton = false;
        SignHide();
    }

    private void Letter_Action()
    {
        _pressedButton = false;
        LetterShow();
    }

    /// <summary>
    /// Shows LetterContent in the letter colour. The content must be set before Letter_Pressed
    /// schedules this, since it is read only here.
    /// </summary>
    private void LetterShow()
    {
        if (!ModalDialogShowing)
        {
            Player.Instance.FovZoom(95.0f);

            DragCursor.Instance.ClearCursor();

            Global.Instance.BlockInteraction("InterfaceLetter");

            Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
            NGUITools.SetActive(_interfaceLetter, true);

            LabelLetterText.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorLetter, LetterContent);

            ModalDialogShowing = true;
            ModalDialogName = "Letter";

            Global.Instance.GamePaused = true;
        }
    }

    private void Map_Action()
    {
        _pressedButton = false;
        MapShow();
    }

    /// <summary>
    /// Sets the six slot sprites of the shown character: "PrefabName_Trans" for an equipped item,
    /// "Trans" for an empty slot.
    /// </summary>
    private void PopulateEquipment()
    {
        if (Party.Instance.Characters[_characterSheetIndex].EquipmentArmour == null)
        {
            SpriteEquipmentArmour.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentArmour.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentArmour.PrefabName);
        }

        if (Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace == null)
        {
            SpriteEquipmentNecklace.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentNecklace.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentNecklace.PrefabName);
        }

        if (Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary == null)
        {
            SpriteEquipmentPrimary.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentPrimary.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentPrimary.PrefabName);
        }

        if (Party.Instance.Characters[_characterSheetIndex].EquipmentRing == null)
        {
            SpriteEquipmentRing.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentRing.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentRing.PrefabName);
        }

        if (Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary == null)
        {
            SpriteEquipmentSecondary.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentSecondary.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentSecondary.PrefabName);
        }

        if (Party.Instance.Characters[_characterSheetIndex].EquipmentShield == null)
        {
            SpriteEquipmentShield.spriteName = "Trans";
        }
        else
        {
            SpriteEquipmentShield.spriteName = string.Format("{0}_Trans", Party.Instance.Characters[_characterSheetIndex].EquipmentShield.PrefabName);
        }
    }

    /// <summary>
    /// Redraws the inventory grid in three passes after sorting by the saved order. Every count
    /// label is cleared, then one button is filled per unstackable item and per distinct stackable
    /// prefab, and the remaining buttons are blanked and disabled. The sheet must be active,
    /// because every widget is found with GameObject.Find by an indexed name.
    /// </summary>
    private void PopulateInventory(bool withPositionReset)
    {
        // An empty saved sort order falls back to "Sort By Equipped", and that value is written
        // back to the setting.
        if (Global.Instance.SettingLastInventorySortOrder.Length == 0)
        {
            Global.Instance.SettingLastInventorySortOrder = "Sort By Equipped";
        }
        SortInventoryBy(Global.Instance.SettingLastInventorySortOrder);

        //First pass - clear all counts.
        for (int i = 0; i < Global.InventoryLimit; i++)
        {
            // The labels are named LabelInventoryItemCount_0 up to InventoryLimit - 1, so the
            // scene needs one label for each inventory slot.
            GameObject.Find(string.Format("LabelInventoryItemCount_{0}", i)).GetComponent<UILabel>().text = string.Empty;
        }

        //Second pass - populate items.
        List<string> stackItemCounted = new List<string>();
        // displayedItemCount counts buttons, not inventory entries. With stacking, the button
        // number and the inventory index i drift apart.
        int displayedItemCount = 0;
        if (Party.Instance.GetInventoryCount() > 0)
        {
            for (int i = 0; i < Party.Instance.Inventory.Count; i++)
            {
                // A stackable prefab is shown once, on its first occurrence. Three "Potion Of
                // Health" entries and a sword fill two buttons, and the potion button's label
                // reads 3.
                if (Party.Instance.Inventory[i].IsStackable == false || (Party.Instance.Inventory[i].IsStackable == true && !stackItemCounted.Contains(Party.Instance.Inventory[i].PrefabName)))
                {
                    InventoryItem inventoryItem = GameObject.Find(string.Format("ButtonInventoryItem_{0}", displayedItemCount)).GetComponent<InventoryItem>();
                    // The button stores its real inventory index, so clicks and hovers act on the
                    // right entry whatever the button's position.
                    inventoryItem.InventoryIndex = i;

                    UIButton inventoryButton = GameObject.Find(string.Format("ButtonInventoryItem_{0}", displayedItemCount)).GetComponent<UIButton>();
                    inventoryButton.normalSprite = Party.Instance.Inventory[i].PrefabName;
                    // Equipped items appear greyed out and cannot be pressed.
                    if (Party.Instance.Inventory[i].IsEquipped)
                    {
                        inventoryButton.isEnabled = false;
                    }
                    else
                    {
                        inventoryButton.isEnabled = true;
                    }

                    if (Party.Instance.Inventory[i].IsStackable)
                    {
                        // The count is taken by Caption, while repeats are skipped by PrefabName.
                        GameObject.Find(string.Format("LabelInventoryItemCount_{0}", displayedItemCount)).GetComponent<UILabel>().text = string.Format("{0}", Party.Instance.CountItemByCaption(Party.Instance.Inventory[i].Caption));
                        stackItemCounted.Add(Party.Instance.Inventory[i].PrefabName);
                    }
                    else
                    {
                        GameObject.Find(string.Format("LabelInventoryItemCount_{0}", displayedItemCount)).GetComponent<UILabel>().text = string.Empty;
                    }

                    displayedItemCount++;
                }
            }
        }

        //Third pass - hide remainder items.
        if (displayedItemCount < Global.InventoryLimit)
        {
            // Buttons past the last displayed item are reset to the empty frame and disabled, so
            // leftovers from a previous, longer list disappear.
            for (int i = displayedItemCount; i < Global.InventoryLimit; i++)
            {
                UIButton inventoryButton = GameObject.Find(string.Format("ButtonInventoryItem_{0}", i)).GetComponent<UIButton>();
                inventoryButton.normalSprite = "Empty_Item_Frame";
                inventoryButton.isEnabled = false;
            }
        }

        // The total shows GetInventoryCount against the limit, for example "7/20", not the number
        // of buttons in use.
        LabelInventoryCount.text = string.Format("{0}/{1}", Party.Instance.GetInventoryCount(), Global.InventoryLimit);

        // The scroll position is reset only when asked. Equipping and potion use keep the current
        // scroll.
        if (withPositionReset)
        {
            ScrollViewInventory.ResetPosition();
        }
    }

    /// <summary>
    /// Returns the Quit button to its first stage, so the next press asks for confirmation again.
    /// </summary>
    private void ResetSettingsQuitLabel()
    {
        _pressedSettingsQuit = false;
        LabelSettingsQuit.text = "Quit";
    }

    /// <summary>
    /// Clears the flag and opens the save dialog.
    /// </summary>
    private void Save_Action()
    {
        _pressedButton = false;
        SaveShow();
    }

    /// <summary>
    /// Clears the flag and closes the save dialog.
    /// </summary>
    private void SaveClose_Action()
    {
        _pressedButton = false;
        SaveHide();
    }

    /// <summary>
    /// A save goes ahead only if the name is not empty, does not contain "AutoSave" and differs
    /// from SaveLoad.Instance.CurrentLoadName. The dialog is hidden before ExecuteSaveGame runs.
    /// Any refusal plays the negative sound, and only the current-save case adds a message.
    /// </summary>
    private void SaveSave_Action()
    {
        _pressedButton = false;
        if (TextSaveGameName.value.Length > 0 && !TextSaveGameName.value.Contains("AutoSave") && TextSaveGameName.value != SaveLoad.Instance.CurrentLoadName)
        {
            SaveHide();
            SaveLoad.Instance.ExecuteSaveGame(TextSaveGameName.value);
        }
        else
        {
            SoundManager.PlaySFX("Negative", false, 0.0f, 1.0f, 1.0f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);

            if (TextSaveGameName.value == SaveLoad.Instance.CurrentLoadName)
            {
                Location.Instance.Feedback.Add(string.Format("Cannot overwrite the active [{0}]Save[-]. Please create a new [{1}]Save[-] or overwrite an old one.", Global.Instance.ColorSecondary, Global.Instance.ColorSecondary));
            }
        }
    }

    /// <summary>
    /// Clears the flag and opens settings.
    /// </summary>
    private void Settings_Action()
    {
        _pressedButton = false;
        SettingsShow();
    }

    /// <summary>
    /// Resetting the Quit label first means that leaving settings cancels a pending confirmation.
    /// </summary>
    private void SettingsClose_Action()
    {
        _pressedButton = false;
        ResetSettingsQuitLabel();
        SettingsHide();
    }

    /// <summary>
    /// Quitting takes two presses. The first changes the label to Confirm and sets
    /// _pressedSettingsQuit, and the second loads MainMenu through Global.
    /// </summary>
    private void SettingsQuit_Action()
    {
        _pressedButton = false;
        if (_pressedSettingsQuit)
        {
            Global.Instance.LoadLocation("MainMenu", 1, "N", false);
        }
        else
        {
            _pressedSettingsQuit = true;
            LabelSettingsQuit.text = "Confirm";
        }
    }

    /// <summary>
    /// Second half of SignShow, run 0.5 seconds after it. It blocks interaction, shows the panel,
    /// marks the modal and pauses the game.
    /// </summary>
    private void SignShowComplete()
    {
        Global.Instance.BlockInteraction("InterfaceSign");

        Global.Instance.SetInterfaceIsInteractive("InterfaceMain", false);
        NGUITools.SetActive(_interfaceSign, true);

        ModalDialogShowing = true;
        ModalDialogName = "Sign";

        Global.Instance.GamePaused = true;
    }

    /// <summary>
    /// Caches every widget by GameObject name. All lookups happen before the panels are deactivated
    /// at the end, because GameObject.Find only returns active objects, so every panel must start
    /// active in the scene. If an object is renamed, its Find returns null and the following
    /// GetComponent throws, which stops the rest of Awake.
    /// </summary>
    void Awake()
    {
        // PrismEffects must be on the main camera. Its enabled state is set here from the stored
        // setting, and again later by ApplySettings.
        PrismComponent = Camera.main.GetComponent<PrismEffects>();
        PrismComponent.enabled = Global.Instance.SettingAdvancedEffects;

        _interfaceSettings = GameObject.Find("InterfaceSettings");
        _interfaceSign = GameObject.Find("InterfaceSign");

        // The on-screen movement controls are the AnchorBottomRight object, which ApplySettings
        // shows or hides.
        _interfaceMovementControls = GameObject.Find("AnchorBottomRight");
        _interfaceCharacterSheet = GameObject.Find("InterfaceCharacterSheet");
        _interfaceConversation = GameObject.Find("InterfaceConversation");
        _interfaceSave = GameObject.Find("InterfaceSave");
        _interfaceChestContent = GameObject.Find("InterfaceChestContent");
        _interfaceMap = GameObject.Find("InterfaceMap");
        _interfaceLetter = GameObject.Find("InterfaceLetter");
        _interfaceGameOver = GameObject.Find("InterfaceGameOver");

        LabelMapTitle = GameObject.Find("LabelMapTitle").GetComponent<UILabel>();
        ScrollViewMap = GameObject.Find("ScrollViewMap").GetComponent<UIScrollView>();
        Map_Root_0 = GameObject.Find("Map_Root_0");
        Map_Root_1 = GameObject.Find("Map_Root_1");
        Map_Root_2 = GameObject.Find("Map_Root_2");
        Map_Root_3 = GameObject.Find("Map_Root_3");
        Map_Root_4 = GameObject.Find("Map_Root_4");
        Map_Root_5 = GameObject.Find("Map_Root_5");
        Map_Root_6 = GameObject.Find("Map_Root_6");
        Map_Root_7 = GameObject.Find("Map_Root_7");
        Map_Root_8 = GameObject.Find("Map_Root_8");
        Map_Root_9 = GameObject.Find("Map_Root_9");
        Map_Root_10 = GameObject.Find("Map_Root_10");
        Map_Root_11 = GameObject.Find("Map_Root_11");
        Map_Root_12 = GameObject.Find("Map_Root_12");
        Map_Root_13 = GameObject.Find("Map_Root_13");
        Map_Root_14 = GameObject.Find("Map_Root_14");
        Map_Root_1000 = GameObject.Find("Map_Root_1000");
        SpriteMapMarker = GameObject.Find("SpriteMapMarker").GetComponent<UISprite>();

        SpriteConversationPortrait = GameObject.Find("SpriteConversationPortrait").GetComponent<UISprite>();
        LabelConversationTitle = GameObject.Find("LabelConversationTitle").GetComponent<UILabel>();
        LabelConversationDialog = GameObject.Find("LabelConversationDialog").GetComponent<UILabel>();
        LabelConversationProgress = GameObject.Find("LabelConversationProgress").GetComponent<UILabel>();
        ButtonConversationNext = GameObject.Find("ButtonConversationNext").GetComponent<UIButton>();
        ButtonConversationPrev = GameObject.Find("ButtonConversationPrev").GetComponent<UIButton>();

        ButtonCharacter0Portrait = GameObject.Find("ButtonCharacter0Portrait").GetComponent<UIButton>();
        ButtonCharacter1Portrait = GameObject.Find("ButtonCharacter1Portrait").GetComponent<UIButton>();
        ButtonCharacter2Portrait = GameObject.Find("ButtonCharacter2Portrait").GetComponent<UIButton>();
        ButtonCharacter3Portrait = GameObject.Find("ButtonCharacter3Portrait").GetComponent<UIButton>();
        ButtonMap = GameObject.Find("ButtonMap").GetComponent<UIButton>();
        // Each portrait sprite is taken from the same GameObject as its button.
        SpriteCharacter0Portrait = ButtonCharacter0Portrait.GetComponent<UISprite>();
        SpriteCharacter1Portrait = ButtonCharacter1Portrait.GetComponent<UISprite>();
        SpriteCharacter2Portrait = ButtonCharacter2Portrait.GetComponent<UISprite>();
        SpriteCharacter3Portrait = ButtonCharacter3Portrait.GetComponent<UISprite>();

        LabelCharacterSheetTitle = GameObject.Find("LabelCharacterSheetTitle").GetComponent<UILabel>();
        ButtonCharacterSheetPortrait = GameObject.Find("SpriteCharacterSheetPortrait").GetComponent<UIButton>();
        LabelCharacterSheetClass = GameObject.Find("LabelCharacterSheetClass").GetComponent<UILabel>();
        LabelCharacterSheetLevel = GameObject.Find("LabelCharacterSheetLevel").GetComponent<UILabel>();
        LabelCharacterSheetHealth = GameObject.Find("LabelCharacterSheetHealth").GetComponent<UILabel>();
        LabelCharacterSheetMana = GameObject.Find("LabelCharacterSheetMana").GetComponent<UILabel>();
        LabelCharacterSheetAc = GameObject.Find("LabelCharacterSheetAc").GetComponent<UILabel>();
        LabelCharacterSheetStrength = GameObject.Find("LabelCharacterSheetStrength").GetComponent<UILabel>();
        LabelCharacterSheetDexterity = GameObject.Find("LabelCharacterSheetDexterity").GetComponent<UILabel>();
        LabelCharacterSheetVitality = GameObject.Find("LabelCharacterSheetVitality").GetComponent<UILabel>();
        LabelCharacterSheetIntellect = GameObject.Find("LabelCharacterSheetIntellect").GetComponent<UILabel>();
        LabelCharacterSheetArrows = GameObject.Find("LabelCharacterSheetArrows").GetComponent<UILabel>();
        LabelCharacterSheetGold = GameObject.Find("LabelCharacterSheetGold").GetComponent<UILabel>();
        LabelCharacterSheetTotems = GameObject.Find("LabelCharacterSheetTotems").GetComponent<UILabel>();
        SpriteSortOrder = GameObject.Find("SpriteSortOrder").GetComponent<UIPopupList>();
        ButtonHealthPotionShortcut = GameObject.Find("ButtonHealthPotionShortcut").GetComponent<UIButton>();
        ButtonManaPotionShortcut = GameObject.Find("ButtonManaPotionShortcut").GetComponent<UIButton>();

        TextSaveGameName = GameObject.Find("TextSaveGameName").GetComponent<UIInput>();
        LabelTextTipSaveGameName = GameObject.Find("LabelTextTipSaveGameName").GetComponent<UILabel>();

        LabelNoMap = GameObject.Find("LabelNoMap");
        LabelChestEntryInformation = GameObject.Find("LabelChestEntryInformation").GetComponent<UILabel>();
        SpriteCharacter0Block = GameObject.Find("SpriteCharacter0Block").GetComponent<UISprite>();
        SpriteCharacter1Block = GameObject.Find("SpriteCharacter1Block").GetComponent<UISprite>();
        SpriteCharacter2Block = GameObject.Find("SpriteCharacter2Block").GetComponent<UISprite>();
        SpriteCharacter3Block = GameObject.Find("SpriteCharacter3Block").GetComponent<UISprite>();
        SpriteCharacter0PoolPoints = GameObject.Find("SpriteCharacter0PoolPoints").GetComponent<UISprite>();
        SpriteCharacter1PoolPoints = GameObject.Find("SpriteCharacter1PoolPoints").GetComponent<UISprite>();
        SpriteCharacter2PoolPoints = GameObject.Find("SpriteCharacter2PoolPoints").GetComponent<UISprite>();
        SpriteCharacter3PoolPoints = GameObject.Find("SpriteCharacter3PoolPoints").GetComponent<UISprite>();

        ButtonAttackPrimary0 = GameObject.Find("ButtonCharacter0Primary").GetComponent<UIButton>();
        ButtonAttackSecondary0 = GameObject.Find("ButtonCharacter0Secondary").GetComponent<UIButton>();
        SpriteAttackPrimary0 = GameObject.Find("SpriteCharacter0Primary").GetComponent<UISprite>();
        SpriteAttackSecondary0 = GameObject.Find("SpriteCharacter0Secondary").GetComponent<UISprite>();
        ButtonAttackPrimary1 = GameObject.Find("ButtonCharacter1Primary").GetComponent<UIButton>();
        ButtonAttackSecondary1 = GameObject.Find("ButtonCharacter1Secondary").GetComponent<UIButton>();
        SpriteAttackPrimary1 = GameObject.Find("SpriteCharacter1Primary").GetComponent<UISprite>();
        SpriteAttackSecondary1 = GameObject.Find("SpriteCharacter1Secondary").GetComponent<UISprite>();
        ButtonAttackPrimary2 = GameObject.Find("ButtonCharacter2Primary").GetComponent<UIButton>();
        ButtonAttackSecondary2 = GameObject.Find("ButtonCharacter2Secondary").GetComponent<UIButton>();
        SpriteAttackPrimary2 = GameObject.Find("SpriteCharacter2Primary").GetComponent<UISprite>();
        SpriteAttackSecondary2 = GameObject.Find("SpriteCharacter2Secondary").GetComponent<UISprite>();
        ButtonAttackPrimary3 = GameObject.Find("ButtonCharacter3Primary").GetComponent<UIButton>();
        ButtonAttackSecondary3 = GameObject.Find("ButtonCharacter3Secondary").GetComponent<UIButton>();
        SpriteAttackPrimary3 = GameObject.Find("SpriteCharacter3Primary").GetComponent<UISprite>();
        SpriteAttackSecondary3 = GameObject.Find("SpriteCharacter3Secondary").GetComponent<UISprite>();
        ButtonEquipmentPrimary = GameObject.Find("ButtonEquipmentPrimary").GetComponent<UIButton>();
        ButtonEquipmentSecondary = GameObject.Find("ButtonEquipmentSecondary").GetComponent<UIButton>();
        SpriteFeedbackUnderlay = GameObject.Find("SpriteFeedbackUnderlay").GetComponent<UISprite>();

        ScrollViewInventory = GameObject.Find("ScrollViewInventory").GetComponent<UIScrollView>();
        LabelItemInformation = GameObject.Find("LabelItemInformation").GetComponent<UILabel>();
        LabelLetterText = GameObject.Find("LabelLetterText").GetComponent<UILabel>();
        LabelInventoryCount = GameObject.Find("LabelInventoryCount").GetComponent<UILabel>();

        SpriteEquipmentNecklace = GameObject.Find("SpriteEquipmentNecklace").GetComponent<UISprite>();
        SpriteEquipmentArmour = GameObject.Find("SpriteEquipmentArmour").GetComponent<UISprite>();
        SpriteEquipmentPrimary = GameObject.Find("SpriteEquipmentPrimary").GetComponent<UISprite>();
        SpriteEquipmentSecondary = GameObject.Find("SpriteEquipmentSecondary").GetComponent<UISprite>();
        SpriteEquipmentShield = GameObject.Find("SpriteEquipmentShield").GetComponent<UISprite>();
        SpriteEquipmentRing = GameObject.Find("SpriteEquipmentRing").GetComponent<UISprite>();

        SpriteCharacter0StatusPoison = GameObject.Find("SpriteCharacter0StatusPoison").GetComponent<UISprite>();
        SpriteCharacter0StatusBlind = GameObject.Find("SpriteCharacter0StatusBlind").GetComponent<UISprite>();
        SpriteCharacter0StatusWeak = GameObject.Find("SpriteCharacter0StatusWeak").GetComponent<UISprite>();
        SpriteCharacter1StatusPoison = GameObject.Find("SpriteCharacter1StatusPoison").GetComponent<UISprite>();
        SpriteCharacter1StatusBlind = GameObject.Find("SpriteCharacter1StatusBlind").GetComponent<UISprite>();
        SpriteCharacter1StatusWeak = GameObject.Find("SpriteCharacter1StatusWeak").GetComponent<UISprite>();
        SpriteCharacter2StatusPoison = GameObject.Find("SpriteCharacter2StatusPoison").GetComponent<UISprite>();
        SpriteCharacter2StatusBlind = GameObject.Find("SpriteCharacter2StatusBlind").GetComponent<UISprite>();
        SpriteCharacter2StatusWeak = GameObject.Find("SpriteCharacter2StatusWeak").GetComponent<UISprite>();
        SpriteCharacter3StatusPoison = GameObject.Find("SpriteCharacter3StatusPoison").GetComponent<UISprite>();
        SpriteCharacter3StatusBlind = GameObject.Find("SpriteCharacter3StatusBlind").GetComponent<UISprite>();
        SpriteCharacter3StatusWeak = GameObject.Find("SpriteCharacter3StatusWeak").GetComponent<UISprite>();

        LabelCharacter0ArrowCount = GameObject.Find("LabelCharacter0ArrowCount").GetComponent<UILabel>();
        LabelCharacter1ArrowCount = GameObject.Find("LabelCharacter1ArrowCount").GetComponent<UILabel>();
        LabelCharacter2ArrowCount = GameObject.Find("LabelCharacter2ArrowCount").GetComponent<UILabel>();
        LabelCharacter3ArrowCount = GameObject.Find("LabelCharacter3ArrowCount").GetComponent<UILabel>();

        LabelHealthPotionShortcutCount = GameObject.Find("LabelHealthPotionShortcutCount").GetComponent<UILabel>();
        LabelManaPotionShortcutCount = GameObject.Find("LabelManaPotionShortcutCount").GetComponent<UILabel>();
        SpriteHealthPotionShortcut = GameObject.Find("ButtonHealthPotionShortcut").GetComponent<UISprite>();
        SpriteManaPotionShortcut = GameObject.Find("ButtonManaPotionShortcut").GetComponent<UISprite>();

        ButtonStrengthPlus = GameObject.Find("ButtonStrengthPlus").GetComponent<UIButton>();
        ButtonDexterityPlus = GameObject.Find("ButtonDexterityPlus").GetComponent<UIButton>();
        ButtonIntellectPlus = GameObject.Find("ButtonIntellectPlus").GetComponent<UIButton>();
        ButtonVitalityPlus = GameObject.Find("ButtonVitalityPlus").GetComponent<UIButton>();

        SliderCharacter0ManaFull = GameObject.Find("SliderCharacter0ManaFull").GetComponent<UISprite>();
        SliderCharacter1ManaFull = GameObject.Find("SliderCharacter1ManaFull").GetComponent<UISprite>();
        SliderCharacter2ManaFull = GameObject.Find("SliderCharacter2ManaFull").GetComponent<UISprite>();
        SliderCharacter3ManaFull = GameObject.Find("SliderCharacter3ManaFull").GetComponent<UISprite>();

        LabelSettingsQuit = GameObject.Find("LabelSettingsQuit").GetComponent<UILabel>();
        LabelSign = GameObject.Find("LabelSign").GetComponent<UILabel>();

        ScrollViewChestContent = GameObject.Find("ScrollViewChestContent").GetComponent<UIScrollView>();
        GridChestContent = GameObject.Find("GridChestContent").GetComponent<UIGrid>();

        GridPotionShortcuts = GameObject.Find("GridPotionShortcuts").GetComponent<UIGrid>();

        // The panels are hidden only after every Find above has run.
        NGUITools.SetActive(_interfaceSettings, false);
        NGUITools.SetActive(_interfaceSign, false);
        NGUITools.SetActive(_interfaceCharacterSheet, false);
        NGUITools.SetActive(_interfaceConversation, false);
        NGUITools.SetActive(_interfaceSave, false);
        NGUITools.SetActive(_interfaceChestContent, false);
        NGUITools.SetActive(_interfaceMap, false);
        NGUITools.SetActive(_interfaceLetter, false);
        NGUITools.SetActive(_interfaceGameOver, false);

        // Conversations are collected once. The array holds the Conversation components present
        // and active when this Awake runs, and the close, next and previous actions search only
        // it.
        conversations = FindObjectsOfType(typeof(Conversation)) as Conversation[];

        SelectedChestEntry = string.Empty;
        SelectedSaveGameEntry = string.Empty;

        DoubleClickObject = string.Empty;

        // -1 means no portrait is the drop target.
        OnDropCharacterPortraitIndex = -1;

        // Zoom starts at 1.0, the lower bound the zoom buttons keep.
        MapZoomLevel = 1.0f;
    }

    /// <summary>
    /// Starts with both potion shortcuts disabled and blank until ShowHidePotionShortcuts finds a
    /// reason to show them.
    /// </summary>
    private void Start()
    {
        LabelHealthPotionShortcutCount.text = string.Empty;
        LabelManaPotionShortcutCount.text = string.Empty;
        ButtonHealthPotionShortcut.isEnabled = false;
        ButtonManaPotionShortcut.isEnabled = false;

        // After a drag on the map stops moving, the view returns to the party marker.
        ScrollViewMap.onStoppedMoving += MapReturnToCenter;
    }

    /// <summary>
    /// For each held direction flag, a new Move or Turn coroutine is started every frame while
    /// interaction is enabled. Holding two flags starts both kinds in the same frame.
    /// </summary>
    public void Update()
    {
        if (_movingForwardPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Move("Forward"));
        }
        if (_movingBackwardPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Move("Backward"));
        }
        if (_movingLeftPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Move("Left"));
        }
        if (_movingRightPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Move("Right"));
        }
        if (_turningLeftPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Turn("Left"));
        }
        if (_turningRightPressed && Global.Instance.IsInteractionEnabled())
        {
            StartCoroutine(Player.Instance.Turn("Right"));
        }
    }

    #endregion

    #region [PROPERTIES]
    /// <summary>
    /// Camera effect component, switched by the Advanced Effects setting.
    /// </summary>
    public PrismEffects PrismComponent { get; set; }
    public UIButton ButtonAttackPrimary0 { get; set; }
    public UIButton ButtonAttackPrimary1 { get; set; }
    public UIButton ButtonAttackPrimary2 { get; set; }
    public UIButton ButtonAttackPrimary3 { get; set; }
    public UIButton ButtonAttackSecondary0 { get; set; }
    public UIButton ButtonAttackSecondary1 { get; set; }
    public UIButton ButtonAttackSecondary2 { get; set; }
    public UIButton ButtonAttackSecondary3 { get; set; }
    public UIButton ButtonCharacter0Portrait { get; set; }
    public UIButton ButtonCharacter1Portrait { get; set; }
    public UIButton ButtonCharacter2Portrait { get; set; }
    public UIButton ButtonCharacter3Portrait { get; set; }
    public UIButton ButtonCharacterSheetPortrait { get; set; }
    public UIButton ButtonConversationNext { get; set; }
    public UIButton ButtonConversationPrev { get; set; }
    public UIButton ButtonDexterityPlus { get; set; }
    public UIButton ButtonEquipmentPrimary { get; set; }
    public UIButton ButtonEquipmentSecondary { get; set; }
    public UIButton ButtonHealthPotionShortcut { get; set; }
    public UIButton ButtonIntellectPlus { get; set; }
    public UIButton ButtonManaPotionShortcut { get; set; }
    public UIButton ButtonMap { get; set; }
    public UIButton ButtonStrengthPlus { get; set; }
    public UIButton ButtonVitalityPlus { get; set; }
    public float Character0HpPercent { get; set; }
    public float Character0MpPercent { get; set; }
    public string Character0PortraitName { get; set; }
    public string Character0PortraitNameDisabled { get; set; }
    public float Character0XpPercent { get; set; }
    public float Character1HpPercent { get; set; }
    public float Character1MpPercent { get; set; }
    public string Character1PortraitName { get; set; }
    public string Character1PortraitNameDisabled { get; set; }
    public float Character1XpPercent { get; set; }
    public float Character2HpPercent { get; set; }
    public float Character2MpPercent { get; set; }
    public string Character2PortraitName { get; set; }
    public string Character2PortraitNameDisabled { get; set; }
    public float Character2XpPercent { get; set; }
    public float Character3HpPercent { get; set; }
    public float Character3MpPercent { get; set; }
    public string Character3PortraitName { get; set; }
    public string Character3PortraitNameDisabled { get; set; }
    public float Character3XpPercent { get; set; }
    /// <summary>
    /// Name of the UI object hovered when an inventory item was last pressed. CharacterSheetShow
    /// clears it.
    /// </summary>
    public string DoubleClickObject { get; set; }
    public string DragDropDestination { get; set; }
    public UIGrid GridChestContent { get; set; }
    public UIGrid GridPotionShortcuts { get; set; }
    public UILabel LabelCharacter0ArrowCount { get; set; }
    public UILabel LabelCharacter1ArrowCount { get; set; }
    public UILabel LabelCharacter2ArrowCount { get; set; }
    public UILabel LabelCharacter3ArrowCount { get; set; }
    public UILabel LabelCharacterSheetAc { get; set; }
    public UILabel LabelCharacterSheetArrows { get; set; }
    public UILabel LabelCharacterSheetClass { get; set; }
    public UILabel LabelCharacterSheetDexterity { get; set; }
    public UILabel LabelCharacterSheetGold { get; set; }
    public UILabel LabelCharacterSheetHealth { get; set; }
    public UILabel LabelCharacterSheetIntellect { get; set; }
    public UILabel LabelCharacterSheetLevel { get; set; }
    public UILabel LabelCharacterSheetMana { get; set; }
    public UILabel LabelCharacterSheetStrength { get; set; }
    public UILabel LabelCharacterSheetTitle { get; set; }
    public UILabel LabelCharacterSheetTotems { get; set; }
    public UILabel LabelCharacterSheetVitality { get; set; }
    public UILabel LabelChestEntryInformation { get; set; }
    public UILabel LabelConversationDialog { get; set; }
    public UILabel LabelConversationProgress { get; set; }
    public UILabel LabelConversationTitle { get; set; }
    public UILabel LabelHealthPotionShortcutCount { get; set; }
    public UILabel LabelInventoryCount { get; set; }
    public UILabel LabelItemInformation { get; set; }
    public UILabel LabelLetterText { get; set; }
    public UILabel LabelManaPotionShortcutCount { get; set; }
    public UILabel LabelMapTitle { get; set; }
    public GameObject LabelNoMap { get; set; }
    public UILabel LabelSettingsQuit { get; set; }
    public UILabel LabelSign { get; set; }
    public UILabel LabelTextTipSaveGameName { get; set; }
    /// <summary>
    /// Text of the letter. LetterShow reads it when the letter opens.
    /// </summary>
    public string LetterContent { get; set; }
    /// <summary>
    /// Name of a scene target run when the letter closes. An empty string runs nothing.
    /// </summary>
    public string LetterTarget { get; set; }
    public GameObject Map_Root_0 { get; set; }
    public GameObject Map_Root_1 { get; set; }
    public GameObject Map_Root_10 { get; set; }
    public GameObject Map_Root_1000 { get; set; }
    public GameObject Map_Root_11 { get; set; }
    public GameObject Map_Root_12 { get; set; }
    public GameObject Map_Root_13 { get; set; }
    public GameObject Map_Root_14 { get; set; }
    public GameObject Map_Root_2 { get; set; }
    public GameObject Map_Root_3 { get; set; }
    public GameObject Map_Root_4 { get; set; }
    public GameObject Map_Root_5 { get; set; }
    public GameObject Map_Root_6 { get; set; }
    public GameObject Map_Root_7 { get; set; }
    public GameObject Map_Root_8 { get; set; }
    public GameObject Map_Root_9 { get; set; }
    /// <summary>
    /// Scale of the current map root. The zoom buttons keep it between 1.0 and 2.5 in steps of 0.5.
    /// </summary>
    public float MapZoomLevel { get; set; }
    /// <summary>
    /// Which modal dialog opened last. It is set by each Show and left unchanged by Hide.
    /// </summary>
    public string ModalDialogName { get; set; }
    /// <summary>
    /// True while one of the eight modal panels is open. Every Show method refuses to open while it
    /// is set, and SetStateCombatIcons leaves attack buttons unchanged while it is set.
    /// </summary>
    public bool ModalDialogShowing { get; set; }
    public int OnDropCharacterPortraitIndex { get; set; }
    public UIScrollView ScrollViewChestContent { get; set; }
    public UIScrollView ScrollViewInventory { get; set; }
    public UIScrollView ScrollViewMap { get; set; }
    /// <summary>
    /// Chest entry picked for Take. An empty string means none is selected.
    /// </summary>
    public string SelectedChestEntry { get; set; }
    public string SelectedSaveGameEntry { get; set; }
    public UISprite SliderCharacter0ManaFull { get; set; }
    public UISprite SliderCharacter1ManaFull { get; set; }
    public UISprite SliderCharacter2ManaFull { get; set; }
    public UISprite SliderCharacter3ManaFull { get; set; }
    public UISprite SpriteAttackPrimary0 { get; set; }
    public UISprite SpriteAttackPrimary1 { get; set; }
    public UISprite SpriteAttackPrimary2 { get; set; }
    public UISprite SpriteAttackPrimary3 { get; set; }
    public UISprite SpriteAttackSecondary0 { get; set; }
    public UISprite SpriteAttackSecondary1 { get; set; }
    public UISprite SpriteAttackSecondary2 { get; set; }
    public UISprite SpriteAttackSecondary3 { get; set; }
    public UISprite SpriteCharacter0Block { get; set; }
    public UISprite SpriteCharacter0PoolPoints { get; set; }
    public UISprite SpriteCharacter0Portrait { get; set; }
    public UISprite SpriteCharacter0StatusBlind { get; set; }
    public UISprite SpriteCharacter0StatusPoison { get; set; }
    public UISprite SpriteCharacter0StatusWeak { get; set; }
    public UISprite SpriteCharacter1Block { get; set; }
    public UISprite SpriteCharacter1PoolPoints { get; set; }
    public UISprite SpriteCharacter1Portrait { get; set; }
    public UISprite SpriteCharacter1StatusBlind { get; set; }
    public UISprite SpriteCharacter1StatusPoison { get; set; }
    public UISprite SpriteCharacter1StatusWeak { get; set; }
    public UISprite SpriteCharacter2Block { get; set; }
    public UISprite SpriteCharacter2PoolPoints { get; set; }
    public UISprite SpriteCharacter2Portrait { get; set; }
    public UISprite SpriteCharacter2StatusBlind { get; set; }
    public UISprite SpriteCharacter2StatusPoison { get; set; }
    public UISprite SpriteCharacter2StatusWeak { get; set; }
    public UISprite SpriteCharacter3Block { get; set; }
    public UISprite SpriteCharacter3PoolPoints { get; set; }
    public UISprite SpriteCharacter3Portrait { get; set; }
    public UISprite SpriteCharacter3StatusBlind { get; set; }
    public UISprite SpriteCharacter3StatusPoison { get; set; }
    public UISprite SpriteCharacter3StatusWeak { get; set; }
    public UISprite SpriteConversationPortrait { get; set; }
    public UISprite SpriteEquipmentArmour { get; set; }
    public UISprite SpriteEquipmentNecklace { get; set; }
    public UISprite SpriteEquipmentPrimary { get; set; }
    public UISprite SpriteEquipmentRing { get; set; }
    public UISprite SpriteEquipmentSecondary { get; set; }
    public UISprite SpriteEquipmentShield { get; set; }
    public UISprite SpriteFeedbackUnderlay { get; set; }
    public UISprite SpriteHealthPotionShortcut { get; set; }
    public UISprite SpriteManaPotionShortcut { get; set; }
    public UISprite SpriteMapMarker { get; set; }
    public UIPopupList SpriteSortOrder { get; set; }
    public UIInput TextSaveGameName { get; set; }

    private GameObject _interfaceCharacterSheet;
    private GameObject _interfaceChestContent;
    private GameObject _interfaceConversation;
    private GameObject _interfaceGameOver;
    private GameObject _interfaceLetter;
    private GameObject _interfaceMap;
    private GameObject _interfaceMovementControls;
    private GameObject _interfaceSave;
    private GameObject _interfaceSettings;
    private GameObject _interfaceSign;

    /// <summary>
    /// Movement flags set by the press handlers and cleared by the release handlers or
    /// CancelMovement. Update reads them every frame.
    /// </summary>
    private bool _movingBackwardPressed;
    private bool _movingForwardPressed;
    private bool _movingLeftPressed;
    private bool _movingRightPressed;
    /// <summary>
    /// Shared debounce flag. Each _Pressed handler sets it and its _Action clears it, and while it
    /// is true every other debounced button ignores presses.
    /// </summary>
    private bool _pressedButton;
    /// <summary>
    /// True after the first Quit press. A second press then quits, and closing settings resets it.
    /// </summary>
    private bool _pressedSettingsQuit;
    private bool _turningLeftPressed;
    private bool _turningRightPressed;
    /// <summary>
    /// Party slot from 0 to 3 shown in the character sheet. The equipment, potion and stat handlers
    /// all act on this slot.
    /// </summary>
    public int _characterSheetIndex = 0;
    /// <summary>
    /// Conversations found in Awake. ConversationClose, Next and Prev search this array for the one
    /// in progress.
    /// </summary>
    private Conversation[] conversations;
    public UIAtlas itemDragAtlas;

    #endregion
}
