using System.Collections.Generic;
using UnityEngine;

public static class Utils {
	/// <summary>
	/// Copies the array into a new list, so the list may be changed without touching the array.
	/// </summary>
	public static List<T> ArrayToList<T>(T[] array){
		return new List<T> (array);
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates), with Unity's Random.
	/// </summary>
	public static void ShuffleEx<T>(List<T> list){
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range (0, i + 1);
			T t = list [i];
			list [i] = list [j];
			list [j] = t;
		}
	}
}
