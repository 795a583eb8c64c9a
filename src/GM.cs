/// <summary>
/// Static face of the running game: the scenario controller and shortcuts into it.
/// </summary>
public static class GM
{
    private static ScenarioController pSc;

    public static ScenarioController sc
    {
        get
        {
            if (pSc == null)
                pSc = new ScenarioController();
            return pSc;
        }
    }
}
