/*
 * A UI Text that keeps a reference to its required Outline, fetched in Awake when none is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Outline))]
public class OutlinedText : Text {

	public Outline outline;

	protected override void Awake() {
		base.Awake();
		if(outline == null) {
			outline = GetComponent<Outline>();
		}
	}
}
