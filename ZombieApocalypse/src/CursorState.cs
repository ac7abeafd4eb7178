/*
 * Cursor modes for selection, move targets, attack, buildings, construction and repair, plus one
 * move state for each of eight directions.
 */
namespace ZombieApocalypse
{
    public enum CursorState
    {
        Invalid,
        Select,
	    SelectHover,
	    GoTo,
	    GoToClicked,
	    GoToImpassable,
        Attack,
	    EnterBuilding,
	    BuildingLocked,
        Build,
	    CannotBuild,
        ResumeBuilding,
        CannotResumeBuilding,
	    MoveLeft,
	    MoveRight,
	    MoveUp,
	    MoveDown,
	    MoveUpLeft,
	    MoveUpRight,
	    MoveDownLeft,
	    MoveDownRight,
        Repair,
    }
}
