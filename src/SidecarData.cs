namespace CupheadArsenal;

/// <summary>One save slot's mod content, kept in its own side file.</summary>
public class SidecarData
{
	public int version = 1;
	public SidecarPlayer playerOne = new SidecarPlayer();
	public SidecarPlayer playerTwo = new SidecarPlayer();
}
