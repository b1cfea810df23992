/*
 * Hides the skill UI at start in witness mode and shows it otherwise.
 */
using UnityEngine;

public class InGameSkillUI : MonoBehaviour
{
	void Start ()
	{
		gameObject.SetActive(!GameRuntimeMP.WitnessMode);
	}
}
