/*
 * Destroys the castle once lives drop to zero or below, unless the game is already won or lost.
 */
using UnityEngine;

public class Castle : MonoBehaviour {

	public float lives;
	public float size;
	
	void Update ()
	{
		if (lives <= 0 && !Manager.victory && !Manager.gameOver)
		{
			lives = 0;
			Destroy(this.gameObject);
		}
	}
}
