/*
 * Types a string into a Text, or else a TextMeshProUGUI, one character at a time. Invoke schedules
 * each next character after a randomized delay. A new type call cancels any pending character.
 * With avoidRetype set, it keeps the part of the shown text that matches the start of the new
 * string.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TypeWriter : MonoBehaviour {
	[SerializeField]
	private float normalCharacterDelay = 0.2f;
	[SerializeField]
	private float spaceDelay = 0.4f;
	[SerializeField]
	private int delayRandomness = 50;
	[SerializeField]
	private bool avoidRetype;

	System.Random rng = new System.Random();

	int index;
	string currentText;
	private Text text;

	private TextMeshProUGUI textTMP;

	private void Awake() {
		text = GetComponent<Text>();
		if(text == null) {
			textTMP = GetComponent<TextMeshProUGUI>();
		}
	}

	public void type(string toType) {
		CancelInvoke();

		if(toType == null) {
			throw new ArgumentNullException("toType cannot be null");
		}

		index = 0;

		if(avoidRetype && toType.Length > 0) {
			string str = text?.text ?? textTMP?.text ?? string.Empty;

			// Example: with HELLO shown, typing HELP stops index at 3, so typing resumes at P. The
			// last character of either string is never compared, so typing HELLO over HELLO stops
			// at 4 and retypes the final O.
			while(index < str.Length - 1 && index < toType.Length - 1 && toType[index] == str[index]) {
				index++;
			}

			if(index > 0) {
				setText(TextUtil.getFirstCharacters(toType, index));
			} else {
				setText(string.Empty);
			}
		} else {
			setText(string.Empty);
		}

		currentText = toType;
		typeRec();
	}

	protected void typeRec() {
		if(index >= currentText.Length) { return; }
		addChar(currentText[index]);
		index++;

		if(index >= currentText.Length) { return; }
		if(currentText[index] == ' ') {
			Invoke("typeRec", randomizeDelay(spaceDelay));
		} else {
			Invoke("typeRec", randomizeDelay(normalCharacterDelay));
		}
	}

	protected float randomizeDelay(float delay) {
		// The delay varies uniformly by delayRandomness percent either way. For example, 50 on a
		// 0.2 delay gives 0.1 to 0.3.
		float range = (float)delayRandomness / 100 * delay;
		float low = -range;
		return delay + (float)(low + (rng.NextDouble() * (range - low)));
	}

	public void addChar(char c) {
		if(text != null) {
			text.text += c;
		} else if(textTMP != null) {
			textTMP.text += c;
		}
	}

	public void setText(string str) {
		if(str == null) {
			throw new ArgumentNullException("str cannot be null");
		}
		if(text != null) {
			text.text = str;
		} else if(textTMP != null) {
			textTMP.text = str;
		}
	}
}
