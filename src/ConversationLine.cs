/// <summary>
/// One line of dialog, along with who says it and which sprite to show.
/// </summary>
public class ConversationLine {

	// Unique Id of speaker, ie Npc1, Npc2, etc
	public string Speaker;

	// Text displayed.
	public string Dialog;

	// sprite name
	public string Sprite;
}
