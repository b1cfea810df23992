using UnityEngine; 



/// <summary>
/// Spawns the prefab ob at the mouse position, on the z = 0 plane, when CreateFx is called.
/// </summary>
public class CreateObjectOnMouse : MonoBehaviour { 

	public GameObject ob;  

	void Start () { 

	} 

	void Update () { 

	} 

	public void CreateFx() { 
		Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition); 
		pos.z = 0f;
		Instantiate(ob,pos,Quaternion.identity); 
	} 

} 
