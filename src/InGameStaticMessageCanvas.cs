/*
 * Displays a titled message panel with an optional picture, placing its title and content areas by
 * percentage anchors, and plays card message effects one after another through it. The show
 * overloads chain from the richest down to the one taking only positions, each filling in text,
 * title or picture before delegating. A blocking message dims the screen, shows the continue
 * button and keeps its callback in onClose until hide fades the panel out and disable runs it; a
 * non-blocking message calls its callback at once. displayCardMessages consumes a list of effects,
 * framing the camera and setting a UI highlight for each one before showing it.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class InGameStaticMessageCanvas : MonoBehaviour
{
    
	public TextMeshProUGUI text;
    public Text title;
    public RawImage image;

	public RectTransform titleRectTransform;
    public RectTransform contentRectTransform;
    public GlowButton maximizeButton;
    public GameObject maximizeButtonGO;
    public GameObject minimizeButtonGO;

    public AudioClip onShowClip;
	public AudioClip onHideClip;

    public CanvasGroup darkFilterCanvasGroup; //dark background, full screen
    public CanvasGroup mainCanvasGroup;
    public GameObject continueButtonGO;
    public NextPhaseButton continueButton;
    public CanvasGroup minimizableGroup;

    public CommonDelegates.VoidDelegate onClose;

    protected const float fadeInTime = 0.5f; //how long should the dialog shows to reach its full opacity
    protected const float filterFadeInTime = 0.1f; //how long should the dark filter takes to fade in, when opened
    protected const float fadeOutTime = 0.1f; //how long should the dialog take to fade out
    protected const float minimizeTime = 0.25f; //how long does it take to minimize or maximize messages

    protected object pSender;
    public object sender
    {
        get { return pSender; }
    }

    private void Awake()
    {
        // Title and content colors are read from the UI theme once, here at Awake.
        maximizeButton.setGlowColors(Color.white, SharedData.nextPhaseButtonFullColor);
        title.color = MonoSingleton<UIManager>.Instance.Theme.InGameMessageTitleColor;
        text.color = MonoSingleton<UIManager>.Instance.Theme.InGameMessageContentColor;
    }

    public void setTitle(string title, bool localize = true)
    {
        // Titles are shown in upper case, after localization when asked for.
        if(localize)
            this.title.text = L.str(title).ToUpper();
        else
            this.title.text = title.ToUpper();
    }

    public void setText(string text, bool localize = true)
    {
        if (localize)
            this.text.text = L.str(text);
        else
            this.text.text = text;
    }

    protected void setPicture(string path)
    {
        if (this.image == null)
            return;

        // An empty path gives no texture, which hides the image.
        Texture2D img = path.isNullOrEmpty() ? null : MonoSingleton<AssetManager>.Instance.loadTexture(path, false, true, false, true, false);
        if (img != null)
        {
            image.texture = img;
            image.gameObject.SetActive(true);
        }
        else
            image.gameObject.SetActive(false);
    }

	/// <summary>
	/// Unlike setText, this keeps the current text and adds the new one on its own line; when the
	/// current text is empty the result starts with a line break.
	/// </summary>
	public void appendText(string text, bool localize = true)
	{
		if (localize)
			text = L.str(text);

		if (this.text != null)
		{
			this.text.text = string.Format("{0}\n{1}", this.text.text, text);
		}
	}

    public void show(string title, string text, string picturePath, Vector4 titlePosition, Vector4 contentPosition, bool blocking, bool localize = true, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        show(title, text, titlePosition, contentPosition, blocking, localize, callback, sender);

        // The picture is set after the inner show, because the overload that takes a title sets an
        // empty picture.
        setPicture(picturePath);
    }

    public void show(string title, string text, Vector4 titlePosition, Vector4 contentPosition, bool blocking, bool localize = true, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        if(localize)
            title = L.str(title);

        // Text is passed on with the localize flag and localized once, in the inner overload.
        show(text, titlePosition, contentPosition, blocking, localize, callback, sender);

        // The title is set after the inner call, which blanks it; it was localized above.
        setTitle(title, false);

        // An empty path hides the picture of the message before.
        setPicture("");
    }

    public void show(string text, Vector4 titlePosition, Vector4 contentPosition, bool blocking, bool localize = true, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        if(localize)
            text = L.str(text);
        
        setText(text, false);
        // The title is blanked here; the overloads that take a title set it again after this
        // returns.
        setTitle("", false);

        show(titlePosition, contentPosition, blocking, callback, sender);
    }

    public void append(string text, bool localize = true)
    {
        if (localize)
            text = L.str(text);

        // The text is localized once here and passed on with localization off.
        appendText(text, false);
    }

    public void show(Vector4 titlePosition, Vector4 contentPosition, bool blocking, CommonDelegates.VoidDelegate callback = null, object sender = null)
    {
        // With no text the window stays hidden and the callback is called at once, so a message
        // queue goes on.
        if (string.IsNullOrEmpty(text.text))
        {
            if (callback != null)
                callback();
            return;
        }

        pSender = sender;
		// shown lets hide act only once for each show that got past the empty-text check.
		shown = true;
        gameObject.SetActive(true);
        mainCanvasGroup.DOFade(1f, fadeInTime).SetEase(Ease.InExpo);
        mainCanvasGroup.interactable = true;
        mainCanvasGroup.blocksRaycasts = true;

        // A panel left minimized by an earlier message is opened again so the new text can be
        // seen.
        if (minimized)
            onMaximizeClicked();

        // For a blocking message the callback waits in onClose and runs only from disable, after
        // hide has faded the panel out.
        if (blocking)
        {
            darkFilterCanvasGroup.DOFade(1f, filterFadeInTime);

            darkFilterCanvasGroup.blocksRaycasts = true;
            darkFilterCanvasGroup.interactable = true;
            continueButtonGO.SetActive(true);
            continueButton.enable(true);
            continueButton.glow(true);
            onClose = callback;

            if (maximizeButton != null)
                maximizeButton.glow(true, 0.7f);
        }
        else
        {
            // For a non-blocking message the filter is cleared at once, with no fade, and the
            // callback runs now, before the anchors below are applied and the show sound plays.
            darkFilterCanvasGroup.alpha = 0f;
            darkFilterCanvasGroup.blocksRaycasts = false;
            darkFilterCanvasGroup.interactable = false;
            continueButtonGO.SetActive(false);
            onClose = null;

            if (maximizeButton != null)
                maximizeButton.glow(false, 0.7f);

            if (callback != null)
                callback();
        }

        // Positions are percentages of the parent: x and y give the lower-left anchor, z and w the
        // upper-right one. For example (10, 20, 90, 80) becomes anchorMin (0.1, 0.2) and anchorMax
        // (0.9, 0.8), and a zero sizeDelta makes the rect fill exactly that area.
        if (contentRectTransform != null)
        {
            contentRectTransform.anchorMin = new Vector2(contentPosition.x, contentPosition.y) / 100;
            contentRectTransform.anchorMax = new Vector2(contentPosition.z, contentPosition.w) / 100;
            contentRectTransform.sizeDelta = Vector2.zero;
        }

        if (titleRectTransform != null)
        {
            titleRectTransform.anchorMin = new Vector2(titlePosition.x, titlePosition.y) / 100;
            titleRectTransform.anchorMax = new Vector2(titlePosition.z, titlePosition.w) / 100;
            titleRectTransform.sizeDelta = Vector2.zero;
        }
		if (onShowClip != null)
		{
			SM.playUI(onShowClip);
		}
	}
	public bool shown = false;
    public void hide()
    {
		// A second call to hide returns here, so the sound, fade and callback are not repeated.
		if (!shown) return;

		shown = false;

		if( gameObject.activeSelf && onHideClip != null)
		{
			SM.playUI(onHideClip);
		}
		pSender = null;
        // Input stops right away, while deactivation and the blocking callback wait for the fade
        // to finish in disable.
        mainCanvasGroup.DOFade(0f, fadeOutTime).OnComplete(disable);
        mainCanvasGroup.interactable = false;
        mainCanvasGroup.blocksRaycasts = false;

        if(darkFilterCanvasGroup != null)
        {
            
            darkFilterCanvasGroup.DOFade(0f, fadeOutTime);
            darkFilterCanvasGroup.blocksRaycasts = false;
            darkFilterCanvasGroup.interactable = false;

			
		}

		// Clearing the minimized state here means the panel is maximized again when next shown.
		if (minimized)
            onMaximizeClicked();

        continueButtonGO.SetActive(false);
    }

    /// <summary>
    /// Runs as the completion of the fade-out started by hide, and also hides the picture of the
    /// message that is closing.
    /// </summary>
    protected void disable()
    {
        continueButton.enable(false);
        gameObject.SetActive(false);
        image.gameObject.SetActive(false);

        CommonDelegates.VoidDelegate callback = onClose;
        onClose = null; //we must set this to null before invoking since a windows might be opening after this is closed 
        if (callback != null)
            callback();
    }

    public void clear()
    {
        if(text != null)
            text.text = string.Empty;
    }

    public void displayCardMessage(DisplayMessageEffect effect, CommonDelegates.VoidDelegate callback)
    {
        // A null effect does nothing, and the callback is then not called.
        if (effect != null)
        {
            List<DisplayMessageEffect> effects = new List<DisplayMessageEffect>();
            effects.Add(effect);

            displayCardMessages(effects, callback);
        }
    }

    protected List<DisplayMessageEffect> messageEffects;
    protected DisplayMessageEffect curMsgEffect;
    protected CommonDelegates.VoidDelegate onMsgDisplayedCallback = null;
    
    public void displayCardMessages(List<DisplayMessageEffect> effects, CommonDelegates.VoidDelegate callback)
    {
        // The list is used as a queue and emptied in place, so the caller's list loses each effect
        // as it is taken; a null or empty list calls the callback at once.
        messageEffects = effects;
        curMsgEffect = null;

        if(!ListUtil.isNullOrEmpty(messageEffects))
        {
            onMsgDisplayedCallback = callback;
            displayNextMessage();
        }
        else
        {
            if (callback != null)
                callback();
        }
    }

    protected void displayNextMessage()
    {
        // When no effects remain, or the user profile turns card messages off, the rest of the
        // queue is dropped and the completion callback is called once.
        if (GM.userProfile.showCardMessages && !ListUtil.isNullOrEmpty(messageEffects))
        {
            curMsgEffect = messageEffects[0];
            messageEffects.Remove(curMsgEffect);
            // A negative showDelay counts as zero; a positive one waits that many seconds through
            // Invoke, which calls displayCurrentMessage by name.
            int delay = curMsgEffect.showDelay < 0 ? 0 : curMsgEffect.showDelay;

            if (delay == 0)
                displayCurrentMessage();
            else
                this.Invoke("displayCurrentMessage", delay);
        }
        else
        {
            messageEffects = null;
            curMsgEffect = null;
            if (onMsgDisplayedCallback != null)
            {
                // The callback is cleared before it is called, so a new displayCardMessages
                // started from inside it keeps its own callback.
                CommonDelegates.VoidDelegate cb = onMsgDisplayedCallback;
                onMsgDisplayedCallback = null;
                cb();
            }
        }
    }

    protected void displayCurrentMessage()
    {
        // With no current effect this moves straight on to the next one in the queue.
        if (curMsgEffect == null)
        {
            displayNextMessage();
            return;
        }

        // For autoFrame, the camera is fitted to the box that encloses the framed units on the map
        // and the bounds of the framed regions, and the player hand is folded.
        if (curMsgEffect.autoFrame)
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;


            if (!Util.isNullOrEmpty(curMsgEffect.unitsToFrame))
            {
                int unitCount = curMsgEffect.unitsToFrame.count;
                for (int i = 0; i < unitCount; i++)
                {
                    Unit u = curMsgEffect.unitsToFrame[i];
                    if (u != null && u.PoolStatus == UnitStatusType.On_Map)
                    {
                        //we don't want to frame it if it's not visible yet. We do something like this is displayCommandCalls
                        Vector3 position = GSM.map.getUnitMapPosition(u);
                        // A map position of exactly zero is taken as not placed yet and left out
                        // of the box.
                        if (position != Vector3.zero)
                        {
                            if (position.x < minX)
                                minX = position.x;
                            if (position.x > maxX)
                                maxX = position.x;
                            if (position.y < minY)
                                minY = position.y;
                            if (position.y > maxY)
                                maxY = position.y;
                        }
                    }
                }
            }

            if (!Util.isNullOrEmpty(curMsgEffect.regionsToFrame))
            {
                int regionCount = curMsgEffect.regionsToFrame.Count;
                for (int i = 0; i < regionCount; i++)
                {
                    Region r = curMsgEffect.regionsToFrame[i];
                    RegionView rView = GSM.map.viewFor(r);

                    if (rView != null)
                    {
                        Bounds bounds = rView.bounds;
                        if (bounds.min.x < minX)
                            minX = bounds.min.x;
                        if (bounds.max.x > maxX)
                            maxX = bounds.max.x;
                        if (bounds.min.y < minY)
                            minY = bounds.min.y;
                        if (bounds.max.y > maxY)
                            maxY = bounds.max.y;
                    }
                }
            }

			// If no unit or region was found, the bounds are still inverted and the camera is
			// left as it is.
			if (minX <= maxX)
				GSM.map.fitCamera(minX, maxX, minY, maxY, 0.2f);

			// hide player hand
			GSM.guiCards.foldPlayerHand();
        }



        // Any earlier highlight is removed first; highlight types other than the four listed below
        // end with no highlight.
        GM.gameScene.cancelHighlight();
        // Buy buttons need only the element type, a purchasable unit also needs its unit and
        // region, and a mobile unit also needs its path and endpoint.
        switch (curMsgEffect.highlightType)
        {
            case UIHighlightableElement.CardBuyButton:
            case UIHighlightableElement.ReplacementBuyButton:
            {
                GM.gameScene.sendHighlightRequest(curMsgEffect.highlightType);
                break;
            }
            case UIHighlightableElement.PurchasableUnit:
            {
                GM.gameScene.sendHighlightRequest(curMsgEffect.highlightType, curMsgEffect.highlightedUnit, curMsgEffect.highlightRegion);
                break;
            }
            case UIHighlightableElement.MobileUnit:
            {
                GM.gameScene.sendHighlightRequest(curMsgEffect.highlightType, curMsgEffect.highlightedUnit, curMsgEffect.highlightPath, curMsgEffect.pathEndpoint, curMsgEffect.pathEndpointUnit);
                break;
            }
	        
        }

        // The picture comes from the card graphics folder when the effect's event is a Card and
        // from the event graphics folder otherwise; no picture path gives null, which hides the
        // image.
        string picturePath = curMsgEffect.picturePath.isNullOrEmpty() ? null : (curMsgEffect.evt is Card ? GM.currentScenario.pathToCardsGraphx(curMsgEffect.picturePath) : GM.currentScenario.pathToEventsGraphx(curMsgEffect.picturePath));
        // displayNextMessage is the close callback of a blocking message with text, so it advances
        // when dismissed; the others advance once show has returned, so that the next message is
        // not overwritten with this one's title, picture and positions.
        bool waits = curMsgEffect.blockUI && !curMsgEffect.content.isNullOrEmpty();
        // The effect itself is passed as sender, so it can be read through the sender property
        // while the message is shown.
        show(curMsgEffect.title, curMsgEffect.content, picturePath, curMsgEffect.titlePosition, curMsgEffect.contentPosition, curMsgEffect.blockUI, true, waits ? displayNextMessage : (CommonDelegates.VoidDelegate)null, curMsgEffect);
        if (!waits)
            displayNextMessage();
    }

    /// <summary>
    /// Minimizing only fades out and disables minimizableGroup and swaps the two buttons; the rest
    /// of the panel stays visible. Each handler returns at once when the panel is already in the
    /// state it asks for.
    /// </summary>
    protected bool minimized = false;
    public void onMinimizeClicked()
    {
        if (minimized)
            return;

        minimized = true;

        if(minimizableGroup != null)
        {
            minimizableGroup.DOFade(0, minimizeTime);
            minimizableGroup.interactable = false;
            minimizableGroup.blocksRaycasts = false;
        }

		maximizeButtonGO?.SetActive(true);
		minimizeButtonGO?.SetActive(false);
        
    }

    public void onMaximizeClicked()
    {
        if (!minimized)
            return;

        minimized = false;

        if (minimizableGroup != null)
        {
            minimizableGroup.DOFade(1, minimizeTime);
            minimizableGroup.interactable = true;
            minimizableGroup.blocksRaycasts = true;
        }

		maximizeButtonGO?.SetActive(false);
		minimizeButtonGO?.SetActive(true);
	}

    private void OnDestroy()
    {
        onClose = null;
        onMsgDisplayedCallback = null; 
    }
}
