/*
 * Holds session flags for the game and pauses or resumes play by changing Unity's global
 * Time.timeScale, which scales time for all time-based updates.
 */
using UnityEngine;

public class GameModel
{
    public bool inGame { get; set; }
    public bool loadingGame { get; set; }
    public bool multiplayerSession { get; set; }
    public float previousTimeScale { get; protected set; }
    public bool gamePaused { get; protected set; }

    public bool playingScenario { get; set; }

    public GameModel()
    {
        multiplayerSession = false;
        inGame = false;
        previousTimeScale = Time.timeScale;
    }

    /// <summary>
    /// Saves the current scale before setting it to zero, so previousTimeScale holds the scale from
    /// just before the last pause.
    /// </summary>
    public void pause()
    {
        previousTimeScale = Time.timeScale;
        Time.timeScale = 0;
        gamePaused = true;
    }

    public void resume()
    {
        gamePaused = false;
        Time.timeScale = 1f;
    }
}
