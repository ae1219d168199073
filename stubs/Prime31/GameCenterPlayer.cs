// Stands in for Prime31 GameCenter's GameCenterPlayer: a player the sign-in service knows.
public class GameCenterPlayer
{
    public string playerId;
    public bool isFriend;
}
