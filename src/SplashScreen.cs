/*
 * Plays up to three title animations in turn and then opens the main menu. Start makes the editor,
 * team and game titles transparent. Each launch method fades its title in and out and chains to
 * the next, or skips straight to the next when its image is missing; the last one fades in and
 * grows the game title before calling loadMainMenu. Any key or touch cuts the chain short and
 * loads the menu at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SplashScreen : MonoBehaviour
{
	public Image editorTitle;
	public Image teamTitle;
	public Image gameTitle;
	public float fadeDuration = 3f;
	public float scaleDuration = 3f;
	public float scaleMax = 1.5f;

	/// <summary>
	/// Set on the first key press or touch so that further input loads the menu only once.
	/// </summary>
	protected bool pIsLoadingMain;
	
	protected void loadMainMenu()
	{
		// The running sequence is killed so the skipped animation does not go on to its next step.
		if (tweenSequence != null && tweenSequence.IsPlaying())
		{
			tweenSequence.Kill();
		}
		
		MonoSingleton<GlobalManager>.Instance.showMainMenu();
	}

	private void Awake()
	{
        PathGameData.Init(UIM.theme.defaultScenario); //a bit cludgy but forces a reload on init theme
        GM.sc.updateAvailableScenarios();

		MonoSingleton<GlobalManager>.Instance.updateVSyncCount();
	}
	
	protected void Start()
	{
		if (gameTitle != null)
		{
			gameTitle.color = gameTitle.color.toAlphaColor(0f);
		}

		if (editorTitle != null)
		{
			editorTitle.color = editorTitle.color.toAlphaColor(0f);
		}

		if (teamTitle != null)
		{
			teamTitle.color = teamTitle.color.toAlphaColor(0f);
		}

        launchEditorTitle();
    }

	

	protected void Update()
	{
		if (Input.anyKeyDown || Input.touchCount > 0)
		{
			if(!pIsLoadingMain)
			{
				pIsLoadingMain = true;
				tweenSequence?.Kill();

				loadMainMenu();
			}
		}
	}

    #region animation

	private Sequence tweenSequence;
	public void launchEditorTitle()
    {
        if (editorTitle != null)
        {
            tweenSequence = DOTween.Sequence()
                .Append(editorTitle.DOFade(1f, fadeDuration))
                .Append(editorTitle.DOFade(0f, fadeDuration))
                .OnComplete(launchTeamTitle);
        }
        else launchTeamTitle();
    }

    public void launchTeamTitle()
    {
        if (teamTitle != null)
        {
            tweenSequence = DOTween.Sequence()
				.Append(teamTitle.DOFade(1f, fadeDuration))
				.Append(teamTitle.DOFade(0f, fadeDuration))
				.OnComplete(launchGameTitle);
        }
        else launchGameTitle();
    }

    public void launchGameTitle()
    {
        if (gameTitle != null)
        {
            // Fade and scale run together, and the menu loads when the sequence completes; with
            // the default durations both tweens end after 3 seconds.
            tweenSequence = DOTween.Sequence()
				.Append(gameTitle.DOFade(1f, fadeDuration))
				.Join(gameTitle.transform.DOScale(new Vector3(scaleMax, scaleMax, 1), scaleDuration))
				.OnComplete(loadMainMenu);
        }
        else loadMainMenu();
    }
    #endregion
}
