using System.Collections.Generic;

/// <summary>
///  Every game element in the game must inherit from CoreController and should be in World.
/// </summary>
public abstract class CoreController
{
    /// <summary>
    /// Base for game controllers. Each step below is an empty hook, so overrides may skip calling
    /// the base.
    /// </summary>
    public CoreController ()
	{

	}

	/// <summary>
	/// Used at the initialization to set the parent scenario controller of the controller.
	/// </summary>
	/// <param name="sc">The parent scenario controller.</param>
	public virtual void init(ScenarioController sc)
	{
		
	}

	/// <summary>
	/// Clears the controller. Used when we want to reuse it. 
	/// Should call init again afterward.
	/// 
	/// Should be called after a save was loaded.
	/// </summary>
	public virtual void reset()
	{
		
	}

	/// <summary>
	/// Serializes the controller and all its sub models.
	/// </summary>
	/// <returns>The dictionary.</returns>
	public virtual Dictionary<string, object> toDictionary()
	{
		// The base adds nothing, so a subclass that does not override this serializes to an empty
		// dictionary.
		return new Dictionary<string, object>();
	}

	/// <summary>
	/// Deserializes the controller and all its sub models.
	/// </summary>
	/// <returns><c>true</c>, if dictionary was froned, <c>false</c> otherwise.</returns>
	/// <param name="parser">Parser.</param>
	/// <param name="fromSave">If set to <c>true</c> from save.</param>
	public virtual bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
	{
		// Only a null parser fails; any other dictionary is accepted without being read.
		if (parser == null)
			return false;

		return true;
	}

	// Update ID for a particular core model 
	public virtual void updateIdModels(ScenarioController sc, bool fromSave)
	{
		// Do nothing
	}

	/// <summary>
	/// Finalizes the initialization. Called after the loads of the scenario is complete.
	/// </summary>
	public virtual void finalizeLoading(ScenarioController sc)
	{

	}
}
