/*
 * On start, loads a prefab from a Resources path chosen in the inspector, instantiates it under
 * this object and activates it. It then positions the copy according to whether it is a UI
 * element.
 */
using UnityEngine;

public class ResourceLoader : MonoBehaviour
{
    [SerializeField]
    [ResourceLink]
    private string _resource;

    private Transform _loadedResource;
    private RectTransform _loadedResourceRect;

    private void Start()
    {
        // Resources.Load takes paths without a file extension, so "UI/Panel.prefab" becomes
        // "UI/Panel".
        var fullPath = System.IO.Path.ChangeExtension(_resource, null);
        var prefab = Resources.Load<GameObject>(fullPath);
        _loadedResource = Instantiate(prefab, transform).transform;
        _loadedResource.gameObject.SetActive(true);
        _loadedResource.SetParent(transform);

        _loadedResourceRect = _loadedResource.GetComponent<RectTransform>();
        // UI objects take the prefab's own anchored position and size with a unit scale. Other
        // objects are placed at this object's local origin.
        if (_loadedResourceRect)
        {
            var rect = prefab.GetComponent<RectTransform>();
            _loadedResource.localScale = Vector3.one;
            _loadedResourceRect.anchoredPosition = rect.anchoredPosition;
            _loadedResourceRect.sizeDelta = rect.sizeDelta;
        }
        else
            _loadedResource.localPosition = Vector3.zero;
    }
}
