/*
 * Tints a sprite, trail and particle system toward a given color, blending each from the color it
 * had when first tinted; any unassigned component is skipped.
 */
using UnityEngine;

[System.Serializable]
public class Colorable
{
    [SerializeField] 
    private SpriteRenderer _target;
    [SerializeField]
    private TrailRenderer _targetTrail;
    [SerializeField]
    private ParticleSystem _particles;

    /// <summary>
    /// Setup caches these once, so repeated Colorize calls always blend from them and never
    /// compound.
    /// </summary>
    private Color _originalColor;
    private Color _originalStartTrail;
    private Color _originalEndTrail;
    
    private Color _originalParticleColor;
    
    
    /// <summary>
    /// 0 keeps the cached colors and 1 uses the given color; at 0.25, a white original tinted black
    /// gives grey 0.75.
    /// </summary>
    [Range(0f,1f), SerializeField]
    private float _blendAmount;


    private bool _setup;

    private void Setup()
    {
        // Later edits to the components' colors are not picked up as new originals.
        if (_setup) return;
        _setup = true;
        
        if(_target)
            _originalColor = _target.color;

        if (_targetTrail)
        {
            _originalStartTrail = _targetTrail.startColor;
            _originalEndTrail = _targetTrail.endColor;
        }

        if (_particles)
        {
            _originalParticleColor = _particles.main.startColor.color;
        }
    }
    
    

    public void Colorize(Color color)
    {
        Setup();

        if (_target)
        {
            var blended = Color.Lerp(_originalColor, color, _blendAmount);
            _target.color = blended;
        }

        if (_targetTrail)
        {
            var blendedStart = Color.Lerp(_originalStartTrail, color, _blendAmount);
            var blendedEnd = Color.Lerp(_originalEndTrail, color, _blendAmount);
            
            _targetTrail.startColor = blendedStart;
            _targetTrail.endColor = blendedEnd;
        }

        if (_particles)
        {
            var blendedColor = Color.Lerp(_originalParticleColor, color, _blendAmount);
            _particles.startColor = blendedColor;
        }

    }

}
