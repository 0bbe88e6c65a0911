/*
 * Constants set in the Inspector and exposed through a static Instance assigned in Awake: the
 * percentage of a nation's levels that get a video lock, the lock icon and a help delay.
 */
using UnityEngine;

public class ConfigConst : MonoBehaviour {
	public static ConfigConst Instance;
	[SerializeField]
	private int _videoLockProbality;
	[SerializeField]
	private Sprite _videoLockSprite;
	[SerializeField]
	private float _delayShowHelpTime = 5f;
	private void Awake(){
		Instance = this;
	}

	public int VideoLockProbality{
		get{
			return this._videoLockProbality;
		}
	}

	public Sprite VideoLockSprite {
		get {
			return _videoLockSprite;
		}
	}

	public float DelayShowHelpTime {
		get {
			return this._delayShowHelpTime;
		}
	}
}
