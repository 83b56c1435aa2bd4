/// <summary>
/// Outcome of one Utility.Hits roll: whether it hit, and whether critically.
/// </summary>
public class HitResult {
	public bool hit { get; set; }
	public bool critical { get; set; }
}
