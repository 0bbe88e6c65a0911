/*
 * Holds a static slot for an ad manager component and nothing else.
 */
using UnityEngine;
using UnityEngine.UI;
public class AdManager : MonoBehaviour
{
	public static AdManager instance;
}
