/*
 * Static report hooks for level and nation passes; their bodies do nothing.
 */
using UnityEngine;
public class AnalyticsEventTracker : MonoBehaviour
{
	public static void ReportLevelPass(int passLevel)
	{
	}

	public static void ReportNationPass(int nationNum)
	{
	}
}
