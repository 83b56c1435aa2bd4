/// <summary>
/// Describes a saved game by id, caption, numeric age and playtime text.
/// </summary>
public class SaveGame {
	public string	Id { get; set; }
	public string	Caption { get; set; }
	public double	Age { get; set; }
	public string	Playtime { get; set; }
}
