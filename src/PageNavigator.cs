/*
 * Builds a row of page indicator slots and moves a marker into the slot of the current page. Setup
 * runs once: it clones the start template for the first page, the end template for the last page
 * and the middle template for the rest, so 4 pages give start, middle, middle, end. SwitchPage
 * moves the marker under the chosen slot and adds the offset for that kind of slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageNavigator : MonoBehaviour
{
    [SerializeField] private GameObject _start;
    [SerializeField] private GameObject _middle;
    [SerializeField] private GameObject _end;
    [SerializeField] private RectTransform _indicator;

    [SerializeField] [Header("Offsets")] private Vector2 _startOffset;
    [SerializeField] private Vector2 _middleOffset;
    [SerializeField] private Vector2 _endOffset;

    private Transform[] _pages;
    private bool _setup;

    public void Setup(int pages)
    {
        if (_setup) { return; }
        _setup = true;

        _start.SetActive(false);
        _middle.SetActive(false);
        _end.SetActive(false);

        // With fewer than two pages, the marker is hidden and _pages stays null, so SwitchPage
        // does nothing.
        if (pages < 2)
        {
            _indicator.gameObject.SetActive(false);
            return;
        }

        _indicator.gameObject.SetActive(true);
        _pages = new Transform[pages];
        Transform spawnPoint = _start.transform.parent;

        for (int i = 0; i < pages; i++)
        {
            GameObject prefabToSpawn = null;

            if (i == 0)
            {
                prefabToSpawn = _start;
            }
            else if (i == pages - 1)
            {
                prefabToSpawn = _end;
            }
            else
            {
                prefabToSpawn = _middle;
            }

            GameObject madePage = Instantiate(prefabToSpawn, spawnPoint);
            madePage.SetActive(true);
            _pages[i] = madePage.transform;
        }
    }

    public void SwitchPage(int page)
    {
        if (_pages == null) { return; }

        Vector2 offset = _middleOffset;
        Transform parent = _pages[page];

        if (page == 0)
        {
            offset = _startOffset;
        }
        else if (page == _pages.Length - 1)
        {
            offset = _endOffset;
        }

        _indicator.SetParent(parent);
        // Resets the marker to the slot's origin before adding the offset, so offsets do not build
        // up across switches.
        _indicator.localPosition = Vector2.zero;
        _indicator.anchoredPosition += offset;
    }
}
