/*
 * An empty behaviour that adds nothing but its presence as a component.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{	
}
