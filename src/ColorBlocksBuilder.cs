/*
 * On start, fills the template's parent with clones of a colour swatch. Each serialized group adds
 * its own run of swatches, coloured by sampling that group's gradient at evenly spaced points.
 */
using UnityEngine;

public class ColorBlocksBuilder : MonoBehaviour {

    [SerializeField]
    private ColorBlock _template;

    [SerializeField]
    private ColorGroup[] _colors;

    [System.Serializable]
    public class ColorGroup
    {
        [SerializeField]
        private Gradient _colorsRange;
        public Gradient ColorsRange
        {
            get
            {
                return _colorsRange;
            }
        }

        [SerializeField]
        private int _blocks;
        public int Blocks
        {
            get
            {
                return _blocks;
            }
        }
    }

    private void Start()
    {
        Build();
    }

    private void Build()
    {
        var parent = _template.transform.parent;
        // The template is switched on only while cloning, so every copy starts active. It is
        // hidden again at the end.
        _template.gameObject.SetActive(true);

        for (int i = 0; i < _colors.Length; i++)
        {
            ColorGroup group = _colors[i];

            for (int j = 0; j < group.Blocks; j++)
            {
                var block = Instantiate(_template,parent);
                // Samples run from 0 up to, but not including, 1. Four blocks give 0, 0.25, 0.5
                // and 0.75, so the gradient's end colour is not reached. A group with zero blocks
                // skips this loop, so there is no division.
                float t =(float)j/(float) group.Blocks;
                block.Color = group.ColorsRange.Evaluate(t);
            }
        }

        _template.gameObject.SetActive(false);
    }
}
