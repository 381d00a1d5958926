/*
 * Holds scene references to separate landscape and portrait cameras, character roots and light
 * roots.
 */
using UnityEngine;

public class Environment : MonoBehaviour
{
    public Camera landscapeCamera;
    public Camera portraitCamera;

    public Transform characterRoot;
    public Transform characterRootPortrait;

    public Transform lightRoot;
    public Transform lightPortrait;
}
