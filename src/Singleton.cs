/*
 * Resolves one T lazily: the first access searches the scene for a T. If none exists, it creates a
 * hidden, unsaved GameObject named after the type and adds T to it; GetInstance exposes this
 * publicly.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static T _instance;
    protected static T Instance {
               get
               {
                      if (_instance == null)
                      {
                              _instance = FindObjectOfType<T> ();
                      }
            if (_instance == null)
            {
                _instance = new GameObject ("_" + typeof(T)).AddComponent<T> ();
                _instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
            }
                      return _instance;
               }
       }

    public static T GetInstance()
    {
        return Instance;
    }
}
