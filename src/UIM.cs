/// <summary>
/// Shorthand for reading the current theme from the UI manager singleton.
/// </summary>
public static class UIM {
	public static Theme theme {
		get {
			return MonoSingleton<UIManager>.Instance.Theme;
		}
	}
}
