/// <summary>
/// Static face of the running game: the scenario controller and shortcuts into it.
/// </summary>
public static class GM
{
    /// <summary>
    /// Backing field for sc. It is filled on the first read and never reset here, so every shortcut
    /// below works through the same controller.
    /// </summary>
    private static ScenarioController pSc;

    public static ScenarioController sc
    {
        get
        {
            // Built lazily on first access. Later reads return the same instance.
            if (pSc == null)
                pSc = new ScenarioController();
            return pSc;
        }
    }

    public static UserProfile userProfile { get; } = new UserProfile();

    public static Scenario currentScenario
    {
        get { return sc.Current; }
    }

    public static Player currentPlayer
    {
        // Gives null instead of throwing when the controller has no player list yet.
        get { return sc.Players == null ? null : sc.Players.current; }
    }

    public static NationSide currentSide
    {
        // The null check chains: no player list and no current player both end as a null side.
        get { return currentPlayer == null ? null : currentPlayer.nationSide; }
    }

    public static PlayerController players
    {
        // This and the other controller shortcuts pass sc's member straight through with no null
        // check, so they give null wherever sc holds none.
        get { return sc.Players; }
    }

    public static NationSideController nationSides
    {
        get { return sc.NationSides; }
    }

    public static RegionController regions
    {
        get { return sc.Regions; }
    }

    public static UnitController units
    {
        get { return sc.Units; }
    }

    public static CardController cards
    {
        get { return sc.Cards; }
    }

    public static PhaseController phases
    {
        get { return sc.Phases; }
    }

    public static Phase currentPhase
    {
        get { return sc.Phases == null ? null : sc.Phases.current; }
    }

    /// <summary>
    /// The game scene, while it is open.
    /// </summary>
    public static GameScene gameScene
    {
        get { return MonoSingleton<GameScene>.Instance; }
    }
}
