/// <summary>
/// One status on the character at CharacterIndex, with turns left, power and an expiry flag.
/// </summary>
public class StatusEffect {
	public Global.Statuses StatusType { get; set; }
	public int TurnsRemaining { get; set; }
	public int CharacterIndex { get; set; }
	public int PowerLevel { get; set; }
	public bool IsExpired { get; set; }
}
