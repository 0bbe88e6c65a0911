using UnityEngine;

public class DialogManager : MonoBehaviour {

	[SerializeField]
	private GameObject _videoUnloadedDialog;

	public static DialogManager Instance;
	private void Awake(){
		Instance = this;
	}
	/// <summary>
	/// Shown when a video-locked level is tapped with no video ready. HideVideoUnloadedDialog
	/// closes it.
	/// </summary>
	public void ShowVideoUnloadedDialog(){
		this._videoUnloadedDialog.SetActive (true);
	}

	public void HideVideoUnloadedDialog(){
		this._videoUnloadedDialog.SetActive (false);
	}
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
