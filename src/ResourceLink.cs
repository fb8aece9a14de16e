/*
 * Inspector attribute that names an asset type, GameObject when none is given, and holds an object
 * reference.
 */
using UnityEngine;
using System;


public class ResourceLink : PropertyAttribute
{

    private GameObject _object;

    public Type _type = typeof(GameObject);

    public ResourceLink(System.Type type = null)
    {
        _type = type ?? typeof(GameObject);
    }

    public GameObject Object
    {
        get { return _object; }
        set { _object = value; }
    }
}
