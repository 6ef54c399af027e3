/*
 * When clicked, it stores the input field's text as a static debug id and then reloads the scene
 * at build index 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IdDebugger : MonoBehaviour
{
	[SerializeField]
	private InputField _input;

	private static string _debugId;

	public static string DebugId => _debugId;

	public void Clicked()
	{
		_debugId = _input.text;
		SceneManager.LoadScene(0);
	}
}
