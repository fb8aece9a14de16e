using UnityEngine;
using UnityEngine.UI;
using System;

public class DataDisplayer : MonoBehaviour
{
    [SerializeField]
    private Element[] _elements;

    void Start()
    {
        // Refresh runs once at start and again on every save data change.
        SaveManager.Instance.OnDataChange += Refresh;
        Refresh();
    }

    void Refresh()
    {
        string gold = "0";
        // The "#,###" format gives no digits for zero, so values of 0 or below show "0". Example:
        // 12345 shows "12,345", using the culture's separator.
        if (SaveManager.Instance.GetData(SaveManager.DataSet.Gold) > 0)
            gold = SaveManager.Instance.GetData(SaveManager.DataSet.Gold).ToString("#,###");

        for (int i = 0; i < _elements.Length; i++)
        {
            Element e = _elements[i];
            if (e != null)
            {
                if (e.Text)
                {
                    // Every element gets the same gold text.
                    e.Text.text = gold;
                }
            }
        }
    }

    [Serializable]
    private class Element
    {
        [SerializeField]
        private SaveManager.DataSet _data;

        public SaveManager.DataSet Data { get { return _data; } }

        [SerializeField]
        private Text _text;
        public Text Text { get { return _text; } }
    }
}
