using System.Collections.Generic;

namespace CupheadArsenal;

/// <summary>A player's mod items and the equipped mod loadout, as ints.</summary>
public class SidecarPlayer
{
	public List<int> weapons = new List<int>();
	public List<int> charms = new List<int>();
	public List<int> supers = new List<int>();
	public bool weaponsSaved;
	public int primary, secondary, charm, super;
}
