// One letter of the hidden word, each its own Slot.
public class Slot {

	public char letter;

	public Slot(char letter){
		this.letter = letter;
	}
}
