/*
 * Fills each configured Text with the SaveManager value of its chosen data set, on Start and again
 * whenever SaveManager raises OnDataChange.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DataDisplayer : MonoBehaviour
{
    [SerializeField]
    private Element[] _elements;

    void Start()
    {
        SaveManager.Instance.OnDataChange += Refresh;
        Refresh();
    }

    void Refresh()
    {
        for (int i = 0; i < _elements.Length; i++)
        {
            Element e = _elements[i];
            if (e != null)
            {
                if (e.Text)
                {
                    // Positive values get digit grouping, for example 12345 as 12,345 in a
                    // comma-grouping culture. Zero or negative values show 0, since the #,###
                    // format prints nothing for zero.
                    string value = "0";
                    if (SaveManager.Instance.GetData(e.Data) > 0)
                        value = SaveManager.Instance.GetData(e.Data).ToString("#,###");

                    // Each element shows its own data set.
                    e.Text.text = value;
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
