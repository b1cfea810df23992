/*
 * Schedules its GameObject's destruction DestoryTime seconds later, calling Destroy from Update.
 */
using UnityEngine; 

public class DestoryItelf : MonoBehaviour {  

	public float DestoryTime;  

	void Start () { 

	} 

	void Update () { 

		Destroy(gameObject,DestoryTime); 
	} 
} 
