/*
 * Destroys the GameObject it sits on as soon as Start runs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DestroyIfNotIOS : MonoBehaviour
{
	void Start()
	{
        Destroy(this.gameObject);
	}
}
