/*
 * Names entries of GameFlow.quests by their index. Mokou sets entry 9 when beaten, and Player.Start
 * reads the same entry to grant the double jump.
 */
public enum Quest {
	MOKOU = 9
}
