using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The party: its four characters, the shared inventory and supplies, and everything that changes
/// them. It sits on the first scene's persistent object beside Global, so it survives every scene
/// load.
/// </summary>
public class Party : MonoBehaviour
{
	// Characters in slot order 0-3. Most of the interface assumes exactly four.
	public List<Character> Characters = new List<Character>();

	// One entry per physical item. Equipped items stay here, and the character's slots reference
	// the same ItemData.
	public List<ItemData> Inventory = new List<ItemData>();

	// Scene names whose map the party owns.
	public List<string> Maps = new List<string>();

	// Timed statuses on party members. CharacterIndex holds the slot.
	public List<StatusEffect> StatusEffects = new List<StatusEffect>();

	// Feedback wording, indexed by Global.Statuses.
	private static readonly string[] _statusAdjectives = { "Blinded", "Poisoned", "Weakened" };
	private static readonly string[] _statusNouns = { "Blindness", "Poison", "Weakness" };

	private static Party _privateInstance = null;

	public static Party Instance
	{
		get
		{
			if (_privateInstance == null)
			{
				_privateInstance = (Party)FindObjectOfType(typeof(Party));
			}

			return _privateInstance;
		}
	}

	// Index of the character acting in the delayed attack action.
	public int ActiveCharacterIndex { get; set; }

	// Shared arrow supply; a quiver adds Global.ArrowsPerQuiver.
	public int ArrowCount { get; set; }

	public int GoldCount { get; set; }

	// Statues found. Each one is also one percent of party XP bonus.
	public int TotemCount { get; set; }

	// Minutes played.
	public int Playtime { get; set; }

	#region Queries

	public bool HasItem(string prefabName)
	{
		return Inventory.Any(x => x.PrefabName == prefabName);
	}

	/// <summary>
	/// The bonus of the first carried item with that prefab name, or 0 when none is carried.
	/// </summary>
	public int GetItemStatBonus(string prefabName)
	{
		ItemData item = Inventory.FirstOrDefault(x => x.PrefabName == prefabName);
		return item == null ? 0 : item.StatBonus;
	}

	// Both counts include equipped entries; they differ only in the key.
	public int CountItemByCaption(string caption)
	{
		return Inventory.Count(x => x.Caption == caption);
	}

	public int CountItemByPrefabName(string prefabName)
	{
		return Inventory.Count(x => x.PrefabName == prefabName);
	}

	// Raw entries, so a stack of 5 counts as 5.
	public int GetInventoryCount()
	{
		return Inventory.Count;
	}

	public bool IsInventoryFull()
	{
		return GetInventoryCount() >= Global.InventoryLimit;
	}

	// Death is not considered here; callers test it separately.
	public bool HasProfession(string profession)
	{
		return Characters.Any(x => x.Profession == profession);
	}

	/// <summary>
	/// A random slot among the characters of that profession. Present, living characters free of
	/// status effects are preferred, then living ones, then any. Returns -1 when there is none.
	/// </summary>
	public int RandomCharacterOfProfession(string profession)
	{
		List<int> candidates = new List<int>();
		for (int pass = 0; pass < 3 && candidates.Count == 0; pass++)
		{
			for (int i = 0; i < Characters.Count; i++)
			{
				Character character = Characters[i];
				bool isCapable = character.IsPresentInParty && !character.IsBlinded && !character.IsPoisoned && !character.IsWeakened;
				if (character.Profession == profession && (pass == 2 || (!character.IsDead && (pass == 1 || isCapable))))
				{
					candidates.Add(i);
				}
			}
		}

		return candidates.Count > 0 ? candidates[Random.Range(0, candidates.Count)] : -1;
	}

	// Gender 1 is male, 0 is female.
	public bool IsAllMale()
	{
		return Characters.All(x => x.Gender == 1);
	}

	public bool IsAllFemale()
	{
		return Characters.All(x => x.Gender == 0);
	}

	// The party stops for good once every character is dead.
	public bool PartyCanMove()
	{
		return !IsPartyDefeated();
	}

	/// <summary>
	/// Percent chance that an unaware monster does not notice the party: the best detection chance
	/// among living Rogues, or 0 without one. A negative rating means the party is always noticed.
	/// </summary>
	public int StealthRating()
	{
		List<Character> rogues = Characters.Where(x => x.Profession == "Rogue" && !x.IsDead && x.IsPresentInParty).ToList();
		return rogues.Count > 0 ? rogues.Max(x => x.DetectionChance()) : 0;
	}

	// Expenses are added to the caster's level by Character.GetSpellCost.
	public int GetSpellExpensePrimary(int characterIndex)
	{
		return GetWandExpense(Characters[characterIndex].EquipmentPrimary);
	}

	public int GetSpellExpenseSecondary(int characterIndex)
	{
		return GetWandExpense(Characters[characterIndex].EquipmentSecondary);
	}

	// Each character taking part gets this amount, before the XP bonus. Example: CR 2 gives 100.
	public int CalculateXPBasedOnCR(float challengeRating)
	{
		return challengeRating > 0f ? Mathf.CeilToInt(challengeRating * 50f) : 0;
	}

	public int AverageCharacterLevel()
	{
		if (Characters.Count == 0)
			return 0;

		return Mathf.RoundToInt((float)Characters.Sum(x => x.Level) / Characters.Count);
	}

	// Example: "Wus:Fighter:3|Eto:Mage:2|..."
	public string GetPartySummaryString()
	{
		return string.Join("|", Characters.Select(x => string.Format("{0}:{1}:{2}", x.Caption, x.Profession, x.Level)).ToArray());
	}

	public string GetPlaytimeAsString()
	{
		return GetPlaytimeAsStringByPlaytime(Playtime);
	}

	// Example: 125 minutes gives "2h 05m".
	public string GetPlaytimeAsStringByPlaytime(int playtime)
	{
		return string.Format("{0}h {1:00}m", playtime / 60, playtime % 60);
	}

	#endregion

	#region Commands

	/// <summary>
	/// Gives XP to one character, or with index -1 to every living member present. Each gain is
	/// raised by the character's XpMultiplier percent, e.g. 50 XP with 3 statues gives 52. A level
	/// is gained every Global.XpPerLevel XP, with one pool point each. isPuzzleOrSecret only adds
	/// the secret sound; it does not change the amount.
	/// </summary>
	public void AwardXp(int xp, bool isPuzzleOrSecret = false, int characterIndex = -1)
	{
		if (isPuzzleOrSecret)
		{
			SoundManager.PlaySFX("Secret", false, 0f, 1f, 1f, Player.Instance.MyTransform.position);
		}

		// A party award is announced once, at its base amount.
		if (characterIndex == -1)
		{
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] gained [{1}]{2}[-] [{3}]XP[-].", Global.Instance.ColorPrimary, Global.Instance.ColorPositive, xp, Global.Instance.ColorSecondary));
		}

		for (int i = 0; i < Characters.Count; i++)
		{
			Character character = Characters[i];
			if (characterIndex == -1 ? (!character.IsDead && character.IsPresentInParty) : i == characterIndex)
			{
				// Recalculated first so statues found since the last calculation count.
				character.CalculateEffectiveStats();
				int gain = xp + Mathf.RoundToInt(xp * character.XpMultiplier / 100f);
				character.Xp += gain;
				if (characterIndex != -1)
				{
					Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] gained [{2}]{3}[-] [{4}]XP[-].", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorPositive, gain, Global.Instance.ColorSecondary));
				}

				// Xp is a running total, so level N ends at N * XpPerLevel.
				while (character.Xp >= character.Level * Global.XpPerLevel)
				{
					float oldHpTotal = character.EffectiveHpTotal;
					float oldMpTotal = character.EffectiveMpTotal;
					character.Level++;
					character.PointPool++;
					character.CalculateEffectiveStats();
					// The new HP and MP are added to what remains, so damage taken is kept.
					if (!character.IsDead)
					{
						character.HpRemaining += character.EffectiveHpTotal - oldHpTotal;
						character.MpRemaining += character.EffectiveMpTotal - oldMpTotal;
					}
					Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] has reached [{2}]Level {3}[-]!", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorPositive, character.Level));
				}
			}
		}

		UpdateCharacterBlocks();
	}

	/// <summary>
	/// Mirrors Monster.AddStatusEffect without resistance or immunity. The duration is the power
	/// level clamped to 3..5 turns, and a dead character is not affected.
	/// </summary>
	public void AddStatusEffect(Global.Statuses statusType, int powerLevel, int characterIndex)
	{
		Character character = Characters[characterIndex];
		if (character.IsDead)
			return;

		if (StatusEffects.Any(x => x.CharacterIndex == characterIndex && x.StatusType == statusType && !x.IsExpired))
		{
			Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] is already [{2}]{3}[-].", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorSecondary, _statusAdjectives[(int)statusType]));
		}
		else
		{
			int turnsRemaining = (powerLevel < 3 ? 3 : (powerLevel > 5 ? 5 : powerLevel));
			StatusEffects.Add(new StatusEffect() { StatusType = statusType, PowerLevel = powerLevel, IsExpired = false, TurnsRemaining = turnsRemaining, CharacterIndex = characterIndex });
			SetStatusFlag(character, statusType);
			Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] has been [{2}]{3}[-] ({4} turns)!", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorSecondary, _statusAdjectives[(int)statusType], turnsRemaining));
			UpdateCharacterBlocks();
		}
	}

	/// <summary>
	/// Mirrors Monster.ProcessStatusEffects: the flags are rebuilt from the active effects each
	/// turn, an effect still works on the turn it reaches zero, and poison deals its damage every
	/// turn.
	/// </summary>
	public void ProcessStatusEffects()
	{
		foreach (Character character in Characters)
		{
			character.IsBlinded = false;
			character.IsPoisoned = false;
			character.IsWeakened = false;
		}

		// A poison tick may kill its character here. LoseHP then clears the flags and only marks
		// that character's effects expired, so the list is not changed while it is walked.
		foreach (StatusEffect effect in StatusEffects)
		{
			if (!effect.IsExpired)
			{
				Character character = Characters[effect.CharacterIndex];
				effect.TurnsRemaining--;

				bool expiresNow = effect.TurnsRemaining <= 0;
				effect.IsExpired = expiresNow;

				SetStatusFlag(character, effect.StatusType);
				if (effect.StatusType == Global.Statuses.Poisoned)
				{
					// Same tick as a poisoned monster takes.
					LoseHP(Mathf.CeilToInt((InterfaceResponse.Instance.GetFireballDamage(effect.PowerLevel * 2, Location.Instance.LocationPowerLevel) / 5f)), "Poison", effect.CharacterIndex);
				}
				if (expiresNow)
				{
					Location.Instance.Feedback.Add(string.Format("The [{0}]{1}[-] effect expired on [{2}]{3}[-]!", Global.Instance.ColorSecondary, _statusNouns[(int)effect.StatusType], Global.Instance.ColorPrimary, character.Caption));
				}
			}
		}

		StatusEffects.RemoveAll(x => x.IsExpired);

		UpdateCharacterBlocks();
	}

	/// <summary>
	/// Damages one character, or with index -1 every living member present (a fall, a spell
	/// projectile). Weakness adds 25% rounded up, as it does for monsters. When the last character
	/// falls the game is over.
	/// </summary>
	public void LoseHP(float amount, string cause, int characterIndex = -1)
	{
		bool someoneDied = false;

		for (int i = 0; i < Characters.Count; i++)
		{
			Character character = Characters[i];
			if (character.IsDead || (characterIndex == -1 ? !character.IsPresentInParty : i != characterIndex))
				continue;

			float damage = character.IsWeakened ? Mathf.CeilToInt(amount * 1.25f) : amount;
			character.HpRemaining -= damage;
			if (character.HpRemaining <= 0)
			{
				character.HpRemaining = 0;
			}

			if (cause.Length > 0)
			{
				Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] inflicted [{2}]{3}[-] damage on [{4}]{5}[-]!", Global.Instance.ColorSecondary, cause, Global.Instance.ColorNegative, damage, Global.Instance.ColorPrimary, character.Caption));
			}

			if (character.HpRemaining == 0)
			{
				character.IsDead = true;
				character.Status = "Dead";
				character.IsBlinded = false;
				character.IsPoisoned = false;
				character.IsWeakened = false;
				foreach (StatusEffect effect in StatusEffects.Where(x => x.CharacterIndex == i))
				{
					effect.IsExpired = true;
				}
				someoneDied = true;
				Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] has been [{2}]defeated[-]!", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorNegative));
			}
		}

		UpdateCharacterBlocks();
		InterfaceResponse.Instance.ShowHidePotionShortcuts();
		if (someoneDied)
		{
			InterfaceResponse.Instance.SetStateCombatIcons();
			if (IsPartyDefeated())
			{
				InterfaceResponse.Instance.GameOver();
			}
		}
	}

	public void LoseMP(int amount, int characterIndex)
	{
		Character character = Characters[characterIndex];
		character.MpRemaining -= amount;
		if (character.MpRemaining < 0)
		{
			character.MpRemaining = 0;
		}

		UpdateCharacterBlocks();
		InterfaceResponse.Instance.ShowHidePotionShortcuts();
	}

	/// <summary>
	/// Fills one character's health, or everyone's when allCharacters is set. A dead character is
	/// revived. The caller plays the sound and posts the feedback.
	/// </summary>
	public void RestoreFullHP(bool allCharacters, int characterIndex)
	{
		bool revived = false;
		for (int i = 0; i < Characters.Count; i++)
		{
			if (allCharacters || i == characterIndex)
			{
				Characters[i].HpRemaining = Characters[i].EffectiveHpTotal;
				if (Characters[i].IsDead)
				{
					Revive(Characters[i]);
					revived = true;
				}
			}
		}

		UpdateCharacterBlocks();
		if (revived)
		{
			InterfaceResponse.Instance.SetStateCombatIcons();
		}
	}

	public void RestoreFullMP(bool allCharacters, int characterIndex)
	{
		for (int i = 0; i < Characters.Count; i++)
		{
			if (allCharacters || i == characterIndex)
			{
				Characters[i].MpRemaining = Characters[i].EffectiveMpTotal;
			}
		}

		UpdateCharacterBlocks();
	}

	/// <summary>
	/// Each turn every character gains 1 HP and every living Mage 1 MP. The dead regenerate too and
	/// get up again at full health. Nobody recovers once the whole party is dead.
	/// </summary>
	public void RegenerateHPMP()
	{
		if (IsPartyDefeated())
			return;

		bool revived = false;
		foreach (Character character in Characters)
		{
			character.HpRemaining = System.Math.Min(character.HpRemaining + 1f, character.EffectiveHpTotal);
			if (!character.IsDead && character.Profession == "Mage")
			{
				character.MpRemaining = System.Math.Min(character.MpRemaining + 1f, character.EffectiveMpTotal);
			}
			if (character.IsDead && character.HpRemaining >= character.EffectiveHpTotal)
			{
				Revive(character);
				revived = true;
			}
		}

		UpdateCharacterBlocks();
		InterfaceResponse.Instance.ShowHidePotionShortcuts();
		if (revived)
		{
			InterfaceResponse.Instance.SetStateCombatIcons();
		}
	}

	public void ApplyHealthPotionShortcut()
	{
		ApplyPotionShortcut("Potion Of Health");
	}

	public void ApplyManaPotionShortcut()
	{
		ApplyPotionShortcut("Potion Of Mana");
	}

	/// <summary>
	/// Matched by Caption, so with two equipped items of one caption the first in the list is
	/// marked.
	/// </summary>
	public void MarkItemUnequipped(string caption)
	{
		ItemData item = Inventory.FirstOrDefault(x => x.Caption == caption && x.IsEquipped);
		if (item != null)
		{
			item.IsEquipped = false;
		}
	}

	public void DestroyFirstFound(string prefabName)
	{
		int index = Inventory.FindIndex(x => x.PrefabName == prefabName);
		if (index != -1)
		{
			Inventory.RemoveAt(index);
		}
	}

	// The sorts are stable and reorder the same list in place, because equipment slots reference
	// its entries and a held item is tracked by index.
	public void InventorySortAlpha()
	{
		ReplaceInventory(Inventory.OrderBy(x => x.Caption, System.StringComparer.OrdinalIgnoreCase));
	}

	public void InventorySortCategory()
	{
		ReplaceInventory(Inventory.OrderBy(x => x.Category, System.StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Caption, System.StringComparer.OrdinalIgnoreCase));
	}

	public void InventorySortEquipped()
	{
		ReplaceInventory(Inventory.OrderBy(x => x.IsEquipped ? 0 : 1));
	}

	// Stones change every character's totals, so what remains is kept within the new totals.
	public void RecalcAllCharacterEffectiveStats()
	{
		foreach (Character character in Characters)
		{
			character.CalculateEffectiveStats();
			character.HpRemaining = System.Math.Min(character.HpRemaining, character.EffectiveHpTotal);
			character.MpRemaining = System.Math.Min(character.MpRemaining, character.EffectiveMpTotal);
		}

		UpdateCharacterBlocks();
	}

	/// <summary>
	/// Draws the four HUD character blocks: portraits (the disabled one for a dead or absent
	/// character, whose block is darkened), the bar values as 0..1, the pool point and status
	/// markers, and the mana bar for Mages only.
	/// </summary>
	public void UpdateCharacterBlocks()
	{
		InterfaceResponse ir = InterfaceResponse.Instance;
		UIButton[] portraitButtons = { ir.ButtonCharacter0Portrait, ir.ButtonCharacter1Portrait, ir.ButtonCharacter2Portrait, ir.ButtonCharacter3Portrait };
		UISprite[] portraits = { ir.SpriteCharacter0Portrait, ir.SpriteCharacter1Portrait, ir.SpriteCharacter2Portrait, ir.SpriteCharacter3Portrait };
		UISprite[] blocks = { ir.SpriteCharacter0Block, ir.SpriteCharacter1Block, ir.SpriteCharacter2Block, ir.SpriteCharacter3Block };
		UISprite[] poolPoints = { ir.SpriteCharacter0PoolPoints, ir.SpriteCharacter1PoolPoints, ir.SpriteCharacter2PoolPoints, ir.SpriteCharacter3PoolPoints };
		UISprite[] blinds = { ir.SpriteCharacter0StatusBlind, ir.SpriteCharacter1StatusBlind, ir.SpriteCharacter2StatusBlind, ir.SpriteCharacter3StatusBlind };
		UISprite[] poisons = { ir.SpriteCharacter0StatusPoison, ir.SpriteCharacter1StatusPoison, ir.SpriteCharacter2StatusPoison, ir.SpriteCharacter3StatusPoison };
		UISprite[] weaks = { ir.SpriteCharacter0StatusWeak, ir.SpriteCharacter1StatusWeak, ir.SpriteCharacter2StatusWeak, ir.SpriteCharacter3StatusWeak };
		UISprite[] manaBars = { ir.SliderCharacter0ManaFull, ir.SliderCharacter1ManaFull, ir.SliderCharacter2ManaFull, ir.SliderCharacter3ManaFull };

		for (int i = 0; i < Characters.Count && i < 4; i++)
		{
			Character character = Characters[i];
			// Same naming as the character sheet: "m" or "f" plus the portrait index.
			string portrait = string.Format("{0}{1}", character.Gender == 1 ? "m" : "f", character.PortraitIndex);
			string portraitDisabled = string.Format("{0}_Disabled", portrait);
			bool isActive = !character.IsDead && character.IsPresentInParty;

			portraitButtons[i].normalSprite = isActive ? portrait : portraitDisabled;
			portraitButtons[i].hoverSprite = isActive ? portrait : portraitDisabled;
			portraitButtons[i].pressedSprite = isActive ? portrait : portraitDisabled;
			portraitButtons[i].disabledSprite = portraitDisabled;
			portraits[i].spriteName = isActive ? portrait : portraitDisabled;
			blocks[i].color = isActive ? Color.white : Color.black;
			poolPoints[i].enabled = character.PointPool > 0;
			blinds[i].enabled = character.IsBlinded;
			poisons[i].enabled = character.IsPoisoned;
			weaks[i].enabled = character.IsWeakened;
			manaBars[i].enabled = character.Profession == "Mage";

			float hpPercent = character.EffectiveHpTotal > 0 ? character.HpRemaining / character.EffectiveHpTotal : 0f;
			float mpPercent = character.EffectiveMpTotal > 0 ? character.MpRemaining / character.EffectiveMpTotal : 0f;
			// Progress through the current level.
			float xpPercent = Mathf.Clamp01((character.Xp - ((character.Level - 1) * Global.XpPerLevel)) / (float)Global.XpPerLevel);
			switch (i)
			{
				case 0:
					ir.Character0PortraitName = portrait;
					ir.Character0PortraitNameDisabled = portraitDisabled;
					ir.Character0HpPercent = hpPercent;
					ir.Character0MpPercent = mpPercent;
					ir.Character0XpPercent = xpPercent;
					break;
				case 1:
					ir.Character1PortraitName = portrait;
					ir.Character1PortraitNameDisabled = portraitDisabled;
					ir.Character1HpPercent = hpPercent;
					ir.Character1MpPercent = mpPercent;
					ir.Character1XpPercent = xpPercent;
					break;
				case 2:
					ir.Character2PortraitName = portrait;
					ir.Character2PortraitNameDisabled = portraitDisabled;
					ir.Character2HpPercent = hpPercent;
					ir.Character2MpPercent = mpPercent;
					ir.Character2XpPercent = xpPercent;
					break;
				case 3:
					ir.Character3PortraitName = portrait;
					ir.Character3PortraitNameDisabled = portraitDisabled;
					ir.Character3HpPercent = hpPercent;
					ir.Character3MpPercent = mpPercent;
					ir.Character3XpPercent = xpPercent;
					break;
			}
		}

		ir.UpdateCharacterBlockArrowCounts();
	}

	/// <summary>
	/// An absent character's portrait and attack buttons are disabled, and a returning character's
	/// portrait is enabled again. Only matters when Global.AllowPartySeparation is set.
	/// </summary>
	public void UpdatePartyPresence()
	{
		InterfaceResponse ir = InterfaceResponse.Instance;
		UIButton[] portraitButtons = { ir.ButtonCharacter0Portrait, ir.ButtonCharacter1Portrait, ir.ButtonCharacter2Portrait, ir.ButtonCharacter3Portrait };
		UIButton[] primaries = { ir.ButtonAttackPrimary0, ir.ButtonAttackPrimary1, ir.ButtonAttackPrimary2, ir.ButtonAttackPrimary3 };
		UIButton[] secondaries = { ir.ButtonAttackSecondary0, ir.ButtonAttackSecondary1, ir.ButtonAttackSecondary2, ir.ButtonAttackSecondary3 };

		// The combat icons are refreshed first, since they do not know about presence.
		ir.SetStateCombatIcons();
		for (int i = 0; i < Characters.Count && i < 4; i++)
		{
			portraitButtons[i].isEnabled = Characters[i].IsPresentInParty;
			if (!Characters[i].IsPresentInParty)
			{
				primaries[i].isEnabled = false;
				secondaries[i].isEnabled = false;
			}
		}

		UpdateCharacterBlocks();
	}

	// Back to the empty state of a new game, before the party builder adds four characters.
	public void PartyReset()
	{
		Characters.Clear();
		Inventory.Clear();
		Maps.Clear();
		StatusEffects.Clear();
		ActiveCharacterIndex = 0;
		ArrowCount = 0;
		GoldCount = 0;
		TotemCount = 0;
		Playtime = 0;
	}

	#endregion

	#region Helpers

	/// <summary>
	/// Every living character at or below Global.PotionShortcutThreshold percent (mana counts for
	/// Mages only) drinks one potion while any remain, as in a drink from the character sheet:
	/// the flask breaks on a d100 at or under Global.ConsumableBreakChanceFlask, otherwise an empty
	/// flask goes back into the inventory.
	/// </summary>
	private void ApplyPotionShortcut(string potionCaption)
	{
		bool isHealth = potionCaption == "Potion Of Health";
		for (int i = 0; i < Characters.Count; i++)
		{
			Character character = Characters[i];
			if (character.IsDead || (!isHealth && character.Profession != "Mage") || CountItemByCaption(potionCaption) == 0)
				continue;

			float percent = isHealth ? character.HpRemaining * 100f / character.EffectiveHpTotal : character.MpRemaining * 100f / character.EffectiveMpTotal;
			if (Mathf.FloorToInt(percent) > Global.PotionShortcutThreshold)
				continue;

			SoundManager.PlaySFX("Drink", false, 0f, 1f, 1f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			if (isHealth)
			{
				RestoreFullHP(false, i);
			}
			else
			{
				RestoreFullMP(false, i);
			}
			Inventory.RemoveAt(Inventory.FindIndex(x => x.Caption == potionCaption));

			if (Utility.RollD100() <= Global.ConsumableBreakChanceFlask)
			{
				SoundManager.PlaySFX("BreakFlask", false, 1f, 1f, 1f, Player.Instance.MyTransform.position, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
				Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]{3}[-], but the fragile [{4}]Potion Flask[-] shattered!", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorSecondary, potionCaption, Global.Instance.ColorSecondary));
			}
			else
			{
				Inventory.Add(Global.Instance.CreateItemDataFromPrefab("Itm_Potion_Empty"));
				Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] consumed a [{2}]{3}[-], and kept the [{4}]Potion Flask[-].", Global.Instance.ColorPrimary, character.Caption, Global.Instance.ColorSecondary, potionCaption, Global.Instance.ColorSecondary));
			}
		}
	}

	/// <summary>
	/// Spell expense by wand: Iceball 1, Fireball 2, the status wands 3. An empty slot or any
	/// other item costs nothing extra.
	/// </summary>
	private int GetWandExpense(ItemData item)
	{
		if (item == null)
			return 0;

		switch (item.PrefabName)
		{
			case "Itm_Wand_Iceball":
				return 1;
			case "Itm_Wand_Fireball":
				return 2;
			case "Itm_Wand_Blindness":
			case "Itm_Wand_Poison":
			case "Itm_Wand_Weakness":
				return 3;
		}

		return 0;
	}

	private bool IsPartyDefeated()
	{
		return Characters.Count > 0 && Characters.All(x => x.IsDead);
	}

	private void ReplaceInventory(IEnumerable<ItemData> sortedItems)
	{
		List<ItemData> items = sortedItems.ToList();
		Inventory.Clear();
		Inventory.AddRange(items);
	}

	private void Revive(Character character)
	{
		character.IsDead = false;
		character.Status = character.IsPresentInParty ? "Active" : "Absent";
		Location.Instance.Feedback.Add(string.Format("[{0}]{1}[-] has recovered!", Global.Instance.ColorPrimary, character.Caption));
	}

	private void SetStatusFlag(Character character, Global.Statuses statusType)
	{
		switch (statusType)
		{
			case Global.Statuses.Blind:
				character.IsBlinded = true;
				break;
			case Global.Statuses.Poisoned:
				character.IsPoisoned = true;
				break;
			case Global.Statuses.Weakened:
				character.IsWeakened = true;
				break;
		}
	}

	#endregion
}
