/*
 * Empty component; its Start and Update bodies contain no code.
 */
using UnityEngine;


public class SecondaryImageButton : MonoBehaviour
{
	void Start ()
	{

	}
	
	void Update ()
	{
	
	}
}
