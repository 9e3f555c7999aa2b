/*
 * Exposes leftButton and rightButton flags; Start and Update do nothing.
 */
using UnityEngine;

public class InputCollector : MonoBehaviour {

    public bool leftButton;
    public bool rightButton;

	void Start () {
	}

	void Update () {
	}
}
