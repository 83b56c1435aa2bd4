/*
 * Runs a one-time dialog for the party and then applies its after-effects. Start restores the
 * saved "used" flag and parses conversationText into ConversationLine entries. Action opens the
 * window when the trigger condition holds, and ShowNext and ShowPrev step _lineIndex.
 * UpdateConversationWindow redraws the speaker, portrait, text and progress from that index.
 * Closing runs the target, deactivation, movement-lock and load-or-autosave effects. Player entry
 * into the capsule trigger calls Action automatically unless IsTriggeredManually is set, in which
 * case Start disables the collider.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Text.RegularExpressions;

[RequireComponent(typeof(Recordable), typeof(CapsuleCollider))]
public class Conversation : MonoBehaviour {
	public bool CausesAutoSave;

	public bool CausesLoad;

	/// <summary>
	/// Empty means unconditional; otherwise Action runs only once
	/// Global.Instance.ConditionalTriggers contains this exact string.
	/// </summary>
	public string ConditionalTrigger = string.Empty;

	public string ConversationFacing;

	[Multiline]
	public string conversationText;

	public string DestinationFacing;

	public string DestinationLocation;

	public int DestinationSpawnPoint;

	public List<string> DeactivationTargets = new List<string>();

	public bool InProgress {
		get;
		set;
	}

	public bool LockForwardMovementOnly;

	public Recordable MyRecordable {
		get;
		set;
	}

	public Transform MyTransform {
		get;
		set;
	}

	public List<string> Targets = new List<string>();

	/// <summary>
	/// Set the first time Action succeeds, so each conversation plays at most once; persisted by
	/// Save and restored in Start.
	/// </summary>
	private bool _isDeactivated;

	public bool IsTriggeredManually;

	private List<ConversationLine> _conversationLines = new List<ConversationLine>();

	/// <summary>
	/// Zero-based position in _conversationLines; ShowNext and ShowPrev move it and
	/// UpdateConversationWindow reads it.
	/// </summary>
	private int _lineIndex;

	#region Interaction Methods

	public void Action() {
		if (_isDeactivated == false) {
			// Both the "used" flag and InProgress are set before the window is drawn, so a second
			// trigger entry during the dialog is ignored.
			if (ConditionalTrigger.Length == 0 || (ConditionalTrigger.Length > 0 && Global.Instance.ConditionalTriggers.Contains(ConditionalTrigger))) {
				_isDeactivated = true;
				InProgress = true;
				
				InterfaceResponse.Instance.ConversationShow();

				UpdateConversationWindow();

				if (_conversationLines.Count == 1) {
					InterfaceResponse.Instance.ButtonConversationNext.isEnabled = false;
					InterfaceResponse.Instance.ButtonConversationPrev.isEnabled = false;
				}
				else if (_conversationLines.Count > 1) {
					InterfaceResponse.Instance.ButtonConversationNext.isEnabled = true;
					InterfaceResponse.Instance.ButtonConversationPrev.isEnabled = false;
				}

				// If a facing is given and the player is not already facing it, the turn is
				// delayed one second via Invoke by method name.
				if (ConversationFacing.Length > 0 && Player.Instance.Facing != ConversationFacing) {
					Invoke("TurnToFacing", 1f);
				}
			}
		}
	}

	/// <summary>
	/// Effects apply in this order: movement lock, targets actioned after a 1 s delay, deactivation
	/// targets with no delay, then either a location load or an autosave one second later.
	/// CausesLoad wins over CausesAutoSave when both are set.
	/// </summary>
	public void Closing() {
		if (LockForwardMovementOnly) {
			Global.Instance.LockForwardMovementOnly = true;
		}

		if (Targets.Count > 0) {
			StartCoroutine(Location.Instance.ActionTargets(Targets, 1f));
		}

		if (DeactivationTargets.Count > 0) {
			StartCoroutine(Location.Instance.DeactivateTargets(DeactivationTargets, 0f));
		}

		if (CausesLoad) {
			// The loader fields on Global are filled now, and LoadNewLocation passes the same
			// values again when it fires.
			Global.Instance.LoaderLocation = DestinationLocation;
			Global.Instance.LoaderSpawnPoint = DestinationSpawnPoint;
			Global.Instance.LoaderFacing = DestinationFacing;

			Invoke("LoadNewLocation", 1);
		}
		else if (CausesAutoSave) {
			Invoke("PerformSave", 1);
		}
	}

	private void PerformSave() {
		SaveLoad.Instance.ExecuteSaveGame(SaveLoad.Instance.GetAutosaveName());
	}

	public void Deactivate() {
		_isDeactivated = true;
	}

	/// <summary>
	/// Writes only a true flag, under the key "GlobalId:_isDeactivated". Start reads a missing key
	/// as false, so an unused conversation needs no entry.
	/// </summary>
	public void Save() {
		if (_isDeactivated == true) {
			SaveLoad.Instance.SaveBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"), _isDeactivated, string.Empty);
		}
	}

	public void ShowNext() {
		_lineIndex++;

		UpdateConversationWindow();

		// Next stays enabled while a line exists after the new index. For example, with 3 lines
		// and _lineIndex now 1, 3 > 2 keeps it enabled; at index 2 it is disabled.
		if (_conversationLines.Count > _lineIndex + 1) {
			InterfaceResponse.Instance.ButtonConversationNext.isEnabled = true;
		}
		else {
			InterfaceResponse.Instance.ButtonConversationNext.isEnabled = false;
		}

		InterfaceResponse.Instance.ButtonConversationPrev.isEnabled = true;
	}

	public void ShowPrev() {
		_lineIndex--;

		UpdateConversationWindow();

		// Prev is disabled once the index is back at 0; Next is always re-enabled because stepping
		// back leaves a later line.
		if (_lineIndex > 0) {
			InterfaceResponse.Instance.ButtonConversationPrev.isEnabled = true;
		}
		else {
			InterfaceResponse.Instance.ButtonConversationPrev.isEnabled = false;
		}

		InterfaceResponse.Instance.ButtonConversationNext.isEnabled = true;
	}

	#endregion

	#region Utility Methods

	private void Awake() {
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
	}

	private void LoadNewLocation() {
		Global.Instance.LoadLocation(DestinationLocation, DestinationSpawnPoint, DestinationFacing, true);
	}

	void OnTriggerEnter(Collider other) {
		// Only the object named "_Player" fires the conversation, and only while it is unused.
		if (_isDeactivated == false && other.name == "_Player") {
			if (!IsTriggeredManually) {
				Action();
			}
		}
	}

	private void PrepareConversation() {
		// Every newline starts a line and empty segments are kept, so any non-"..." line must
		// contain at least two "|" separators.
		string[] lines = conversationText.Split(new string[] { "\n" }, StringSplitOptions.None);

		if (lines.Length > 0) {
			for (int i = 0; i < lines.Length; i++) {
				if (lines[i] == "...") {
					ConversationLine cl = new ConversationLine();
					cl.Dialog = string.Empty;
					cl.Speaker = "...";
					cl.Sprite = "Blank";
					_conversationLines.Add(cl);
				}
				else {
					// parts[0] is the speaker code, parts[1] the portrait sprite name and parts[2]
					// the dialog text that gets substituted below.
					string[] parts = lines[i].Split(new string[] { "|" }, StringSplitOptions.None);
					string parsedDialog = parts[2];

					// Non-greedy match, so each <...> tag is taken separately even when several
					// share a line.
					Regex rx = new Regex("<.*?>");
					MatchCollection mc = rx.Matches(parts[2]);

					foreach (object o in mc) {
						// <0:he:she>
						string tag = o.ToString();
						tag = tag.Replace("<", string.Empty);
						tag = tag.Replace(">", string.Empty);

						string[] tagParts = tag.Split(new string[] { ":" }, StringSplitOptions.None);

						// Tag form is index:whenGender0:otherwise. For example, "<0:he:she>"
						// becomes "he" when party character 0 has Gender 0, and "she" otherwise.
						string replaceWith = Party.Instance.Characters[int.Parse(tagParts[0])].Gender == 0 ? tagParts[1] : tagParts[2];
						parsedDialog = parsedDialog.Replace(o.ToString(), replaceWith);
					}

					// "(0)" to "(3)" become the captions of party characters 0 to 3; "(P)", "(S)"
					// and "(N)" become the global color codes used in bracket color markup.
					parsedDialog = parsedDialog.Replace("(0)", Party.Instance.Characters[0].Caption);
					parsedDialog = parsedDialog.Replace("(1)", Party.Instance.Characters[1].Caption);
					parsedDialog = parsedDialog.Replace("(2)", Party.Instance.Characters[2].Caption);
					parsedDialog = parsedDialog.Replace("(3)", Party.Instance.Characters[3].Caption);
					parsedDialog = parsedDialog.Replace("(P)", Global.Instance.ColorPrimary);
					parsedDialog = parsedDialog.Replace("(S)", Global.Instance.ColorSecondary);
					parsedDialog = parsedDialog.Replace("(N)", Global.Instance.ColorNarration);

					ConversationLine cl = new ConversationLine();
					cl.Dialog = parsedDialog;
					cl.Speaker = parts[0];
					cl.Sprite = parts[1];

					_conversationLines.Add(cl);
				}
			}
		}
	}

	/// <summary>
	/// Restores the used flag before parsing, so a conversation already played in a saved game will
	/// not fire again.
	/// </summary>
	private void Start() {
		if (SaveLoad.Instance.KeyExistsBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"))) {
			_isDeactivated = SaveLoad.Instance.LoadBool(string.Format("{0}:{1}", MyRecordable.GlobalId, "_isDeactivated"));
		}
		else {
			_isDeactivated = false;
		}
		
		if (IsTriggeredManually) {
			GetComponent<Collider>().enabled = false;
		}

		// Parsing happens here rather than in Awake because it reads Party captions and genders.
		PrepareConversation();
	}

	private void TurnToFacing() {
		switch (ConversationFacing) {
			case "N":
				Player.Instance.FaceNorth();
				break;
			case "E":
				Player.Instance.FaceEast();
				break;
			case "S":
				Player.Instance.FaceSouth();
				break;
			case "W":
				Player.Instance.FaceWest();
				break;
		}
	}

	/// <summary>
	/// Speaker "0" to "3" shows that party member's caption and portrait. "F", "R" or "M" picks a
	/// party member as described below. Any other code is shown literally with the line's own
	/// sprite.
	/// </summary>
	private void UpdateConversationWindow() {
		if (_conversationLines[_lineIndex].Speaker == "0") {
			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[0].Caption);
			InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character0PortraitName;
		}
		else if (_conversationLines[_lineIndex].Speaker == "1") {
			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[1].Caption);
			InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character1PortraitName;
		}
		else if (_conversationLines[_lineIndex].Speaker == "2") {
			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[2].Caption);
			InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character2PortraitName;
		}
		else if (_conversationLines[_lineIndex].Speaker == "3") {
			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[3].Caption);
			InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character3PortraitName;
		}
		else if (_conversationLines[_lineIndex].Speaker == "F" || _conversationLines[_lineIndex].Speaker == "R" || _conversationLines[_lineIndex].Speaker == "M") {
			int characterIndex = -1;

			switch(_conversationLines[_lineIndex].Speaker) {
				case "F":
					// Picks a random member of the matching profession, or any of the four slots
					// (Range 0 to 4 excludes 4) if none has it. The pick is repeated on every
					// redraw of this line.
					characterIndex = Party.Instance.HasProfession("Fighter") ? Party.Instance.RandomCharacterOfProfession("Fighter") : UnityEngine.Random.Range(0, 4);
					break;
				case "R":
					characterIndex = Party.Instance.HasProfession("Rogue") ? Party.Instance.RandomCharacterOfProfession("Rogue") : UnityEngine.Random.Range(0, 4);
					break;
				case "M":
					characterIndex = Party.Instance.HasProfession("Mage") ? Party.Instance.RandomCharacterOfProfession("Mage") : UnityEngine.Random.Range(0, 4);
					break;
			}

			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, Party.Instance.Characters[characterIndex].Caption);

			switch(characterIndex) {
				case 0:
					InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character0PortraitName;
					break;
				case 1:
					InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character1PortraitName;
					break;
				case 2:
					InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character2PortraitName;
					break;
				case 3:
					InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = InterfaceResponse.Instance.Character3PortraitName;
					break;
			}
		}
		else {
			InterfaceResponse.Instance.LabelConversationTitle.text = string.Format("[{0}]{1}[-]", Global.Instance.ColorPrimary, _conversationLines[_lineIndex].Speaker);
		
			// A sprite of "-" shows the "Blank" portrait.
			if (_conversationLines[_lineIndex].Sprite == "-") {
				InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = "Blank";
			}
			else {
				InterfaceResponse.Instance.SpriteConversationPortrait.spriteName = _conversationLines[_lineIndex].Sprite;
			}
		}

		InterfaceResponse.Instance.LabelConversationDialog.text = _conversationLines[_lineIndex].Dialog;
		// Progress is one-based, for example "2/5" when _lineIndex is 1 of 5 lines.
		InterfaceResponse.Instance.LabelConversationProgress.text = string.Format("{0}/{1}", (_lineIndex + 1), _conversationLines.Count);
	}
	#endregion
}
