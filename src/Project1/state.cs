/*
 * Lists five stages the game can be in, from Load to Play.
 */
namespace Hotel_Danger
{
    public enum state
    {
        Load,
        Title,
        Intro,
        Help,
        Play
    }
}
