/// <summary>
/// One letter of the hidden word. Each letter is its own Slot, so equal letters are told apart.
/// </summary>
public class Slot {

	public char letter;

	public Slot(char letter){
		this.letter = letter;
	}
}
