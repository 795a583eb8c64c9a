/*
 * A Text whose coroutine shows random integers from min to max inclusive, about every 0.03
 * seconds, for the given wall-clock duration. It then shows endValue and runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;

public class ScrambleText : Text {

	protected DateTime scrambleStartTime;

	public IEnumerator Scramble(int min, int max, int endValue, float duration, CommonDelegates.VoidDelegate callback) {
		scrambleStartTime = DateTime.Now;
		while((DateTime.Now - scrambleStartTime).TotalSeconds < duration) {
			text = UnityEngine.Random.Range(min, max + 1).ToString();
			yield return new WaitForSeconds(0.03f);
		}

		text = endValue.ToString();
		if(callback != null) {
			callback();
		}
	}

	public void Clear() {
		text = string.Empty;
	}
}
