/*
 * Loads per-nation level content from the level_config text resource in Start, indexes it by
 * level_no and then sets Loaded, which CanvasScript polls before it uses the data.
 * GetRandomContent returns the content as a list shuffled by Utils, or null for an unknown number.
 * A duplicate level_no makes Dictionary.Add throw, which leaves Loaded false.
 */
using System.Collections.Generic;
using UnityEngine;
public class ConfigManager : MonoBehaviour {
	public static ConfigManager Instance;

	[System.Serializable]
	public class LevelData {
		public int level_no;
		public int[] content;
	}

	[SerializeField]
	public class LevelConfig{
		public LevelData[] levels;
	}

	LevelConfig _config;

    private Dictionary<int, LevelData> _leveldataMap = new Dictionary<int, LevelData>();

	private bool _loaded;

	public bool Loaded {
		get {
			return this._loaded;
		}
	}

	private void Awake(){
		Instance = this;
	}
	// Use this for initialization
	void Start () {
		this._load ();
		this._loaded = true;
	}

	private void _load(){
		TextAsset asset = Resources.Load("level_config") as TextAsset;

		string text = asset.text;

		this._config = JsonUtility.FromJson<LevelConfig>(text);

		foreach (var i in this._config.levels) {
			this._leveldataMap.Add (i.level_no, i);
		}
	}

	public LevelData GetLevelDataByLevelNo(int levelNo){
		LevelData d = null;
		// TryGetValue leaves d null for an unknown number, so callers must check for null.
		this._leveldataMap.TryGetValue (levelNo, out d);
		return d;
	}

	public List<int> GetRandomContent(int levelNo){
		LevelData d = this.GetLevelDataByLevelNo (levelNo);
		if (d != null) {
			List<int> l = Utils.ArrayToList<int> (d.content);
			Utils.ShuffleEx<int> (l);
			return l;
		}
		return null;
	}
}
