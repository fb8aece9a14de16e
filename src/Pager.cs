/*
 * Shows one page at a time from _pages, with previous and next buttons. On the last page, a close
 * button replaces next. Each enable starts again from the first page.
 */
using UnityEngine;

public class Pager : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _pages;
    private int _currentPage;
    [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private GameObject _previousButton;
    [SerializeField]
    private GameObject _nextButton;

    void OnEnable()
    {
        _currentPage = 0;
        SetPage();
    }

    private void SetPage()
    {
        _closeButton.SetActive(false);
        _nextButton.SetActive(true);
        _previousButton.SetActive(true);

        // Button visibility is decided before the index is clamped.
        if (_currentPage >= _pages.Length - 1)
        {
            _nextButton.SetActive(false);
            _closeButton.SetActive(true); 
        }
        else if (_currentPage <= 0)
        {
            _previousButton.SetActive(false);
        }

        // An out-of-range index is clamped back and the pages stay as they were. With 3 pages,
        // Next on index 2 gives 3, which is reset to 2.
        if (_currentPage >= _pages.Length)
        {
            _currentPage = _pages.Length - 1;
            return;
        }
        else if (_currentPage < 0)
        {
            _currentPage = 0;
            return;
        }

        for (int i = 0; i < _pages.Length; i++)
        {
            if (i == _currentPage)
                _pages[i].SetActive(true);
            else
                _pages[i].SetActive(false);
        }
    }

    public void Next()
    {
        _currentPage++;
        SetPage();
    }

    public void Previous()
    {
        _currentPage--;
        SetPage();
    }
}
