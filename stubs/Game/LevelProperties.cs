// Plain stand-in for the base of the game's level property groups (the tuning numbers of a
// level's attacks, grouped per state).
public abstract class AbstractLevelPropertyGroup
{
}
