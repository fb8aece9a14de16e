/*
 * Destroys its GameObject once accumulated scaled time reaches deathtimer, which is ten seconds by
 * default.
 */
using UnityEngine;

public class destroyMe : MonoBehaviour
{
    private float timer;
    public float deathtimer = 10;

    void Start()
    {
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= deathtimer)
        {
            Destroy(gameObject);
        }
    }
}
