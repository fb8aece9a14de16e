/*
 * Puts an owner's flag image on a mesh and moves the flag with that owner every frame.
 */
using UnityEngine;

public class Flag : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer _flag;

    private Character _owner;

    private Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    public void Setup(Sprite image, Character owner)
    {
        _owner = owner;

        if (image)
        {
            // Copies only the sprite's region of its texture into a new texture; GetPixels needs
            // the source texture to be readable.
            Texture2D texture = new Texture2D((int)image.rect.width, (int)image.rect.height);

            Color[] colors = image.texture.GetPixels(
                (int)image.textureRect.x,
                (int)image.textureRect.y,
                (int)image.textureRect.width,
                (int)image.textureRect.height
            );
            texture.SetPixels(colors);
            texture.Apply();
            _flag.material.mainTexture = texture;
        }
    }

    void Update()
    {
        // Follows the owner's FlagHolder when there is one, otherwise hovers 5 units above the
        // owner. With no owner the flag stays where it is.
        if (_owner)
        {
            if (_owner.FlagHolder)
            {
                _transform.position = _owner.FlagHolder.position;
                _transform.rotation = _owner.FlagHolder.rotation;
            }
            else
            {
                _transform.position = _owner.Position + Vector3.up * 5;
            }
        }
    }
}
