/*
 * States of the game's top-level flow: loading and start screens, menus, a running session, and
 * error screens.
 */
namespace ZombieApocalypse
{
    public enum GameState
    {
        None,
        Loading,
        StartScreen,

        StartScreenSizer,

        TitleMenu,

        LoadingSession,

        RunningSession,
        PauseMenu,

        GameOverMenu,
        GameCompleteMenu,

        DemoTimeoutMenu,

        Intro,

        MediaPlayerError,
        SoundError,
    }
}
