/*
 * Drives a split-flap display of fixed length across two Text fields. display maps the string to
 * indexes in the sign list. flap then steps each mismatched position one sign forward per tick,
 * until every position matches. Each tick updates the top text at once and the bottom text half a
 * tick later. Start builds the index lists, so it must run before display or reset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class SplitFlap : MonoBehaviour {
    /// <summary>
    /// Index 0 is the blank. Positions only move forward through this order and wrap around, so a
    /// change from B back to A passes through every later sign first.
    /// </summary>
    private readonly List<char> signs = new List<char>() {
        ' ',
        'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
        '0','1','2','3','4','5','6','7','8','9'
    };

    [SerializeField]
    private int displayLength = 20;
    [SerializeField]
    private float flapDuration = 0.05f;
    [SerializeField]
    private Text topText;
    [SerializeField]
    private Text bottomText;

    private List<int> currentIndexes;
    private List<int> targetIndexes;

    private void Start() {
        currentIndexes = new List<int>();
        targetIndexes = new List<int>();

        for (int i = 0; i < displayLength; i++) {
            currentIndexes.Add(0);
            targetIndexes.Add(0);
        }
        updateTopDisplay();
        updateBottomDisplay();
    }

    /// <summary>
    /// Characters past the end of the string, or not in the sign list, become blank. Characters
    /// beyond displayLength are ignored.
    /// </summary>
    public void display(string toDisplay) {
        if (toDisplay == null) {
            throw new ArgumentNullException("toDisplay cannot be null");
        }

        string toDisplayUpper = toDisplay.ToUpper();

        for (int i = 0; i < displayLength; i++) {
            if (i >= toDisplayUpper.Length || !signs.Contains(toDisplayUpper[i])) {
                targetIndexes[i] = 0; // index of the blank sign
                continue;
            }
            targetIndexes[i] = signs.IndexOf(toDisplayUpper[i]);
        }

        // A running animation's next flap is cancelled, so only one chain of flaps runs.
        CancelInvoke("flap");
        flap();
    }

    protected void flap() {
        updateIndexes();
        updateTopDisplay();

        // The bottom text catches up half a tick later, so the two texts differ for half of each
        // tick.
        Invoke("updateBottomDisplay", flapDuration/2);

        if (!targetReached()) {
            Invoke("flap", flapDuration);
        }
    }

    protected void updateIndexes() {
        for (int i = 0; i < displayLength; i++) {
            if (currentIndexes[i] == targetIndexes[i]) {
                continue;
            }

            currentIndexes[i]++;
            if (currentIndexes[i] >= signs.Count) {
                currentIndexes[i] = 0;
            }
        }
    }

    /// <summary>
    /// Clears at once without animating. A flap already scheduled then finds the target reached and
    /// schedules no further tick.
    /// </summary>
    public void reset() {
        for (int i = 0; i < displayLength; i++) {
            currentIndexes[i] = 0;
            targetIndexes[i] = 0;
        }
        updateTopDisplay();
        updateBottomDisplay();

    }

    protected void updateTopDisplay() {
        topText.text = getCurrentString();
    }

    protected void updateBottomDisplay() {
        bottomText.text = getCurrentString();
    }

    protected string getCurrentString() {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < displayLength; i++) {
            sb.Append(signs[currentIndexes[i]]);
        }

        return sb.ToString();
    }

    protected bool targetReached() {
        for (int i = 0; i < displayLength; i++) {
            if (currentIndexes[i] != targetIndexes[i]) {
                return false;
            }
        }

        return true;
    }
}
