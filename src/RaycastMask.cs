/*
 * Acts as a canvas raycast filter that lets a UI Image receive pointer events only where its
 * sprite pixel has alpha above zero. IsRaycastLocationValid turns the screen point into rect-local
 * coordinates from the bottom-left corner. It then maps that point to a texel of the sprite's
 * texture rect and tests the alpha there. Sliced images keep border texels unscaled; every other
 * image type is stretched linearly.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
{
	Image _image;
	Sprite _sprite;

	void Start()
	{
		_image = GetComponent<Image>();
	}

	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		_sprite = _image.sprite;

		/**
		 * Converts a screenPoint into a point to use in the sprite's texture.
		 */
		RectTransform r = (RectTransform) transform;
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) transform, sp, eventCamera, out localPos);
		// Adding pivot times size moves the origin to the bottom-left corner; with pivot 0.5 and
		// width 200, local x -100 becomes 0.
		Vector2 p = new Vector2((localPos.x + r.pivot.x * r.rect.width), (localPos.y + r.pivot.y * r.rect.height));

		Rect rect = _sprite.textureRect;
		Rect rt = r.rect;
		int x = 0;
		int y = 0;

		switch(_image.type)
		{
			case Image.Type.Sliced:
				Vector4 outer;
				outer = _sprite.border;

				if(p.x < outer.x)
				{
					x = Mathf.FloorToInt(rect.x + p.x);
				}
				else if(p.x > rt.width - outer.z)
				{
					x = Mathf.FloorToInt(rect.x + rect.width - (rt.width - p.x));
				}
				else
				{
					// The middle maps proportionally. With rect width 300, borders 10 and 10 and
					// texture width 60, p.x 150 gives rect.x + 10 + 140/280*40 = rect.x + 30.
					x = Mathf.FloorToInt(rect.x + outer.x + ((p.x - outer.x) / (rt.width - outer.x - outer.z) * (rect.width - outer.x - outer.z)));
				}

				if(p.y < outer.y)
				{
					y = Mathf.FloorToInt(rect.y + p.y);
				}
				else if(p.y > rt.height - outer.w)
				{
					y = Mathf.FloorToInt(rect.y + rect.height - (rt.height - p.y));
				}
				else
				{
					y = Mathf.FloorToInt(rect.y + outer.y + ((p.y - outer.y) / (rt.height - outer.y - outer.w) * (rect.height - outer.y - outer.w)));
				}
				break;

			case Image.Type.Tiled: // Not supported
			case Image.Type.Simple:
			case Image.Type.Filled:
			default:
				// Regular image, so just do stretching
				x = Mathf.FloorToInt(rect.x + rect.width * p.x / rt.width);
				y = Mathf.FloorToInt(rect.y + rect.height * p.y / rt.height);
				break;
		}

		try
		{
			// GetPixel throws for a texture that is not readable; the component then removes
			// itself and reports the point as invalid.
			Color color = _sprite.texture.GetPixel(x, y);
			return color.a > 0;
		}
		catch (UnityException)
		{
			Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
			Destroy(this); // No point continuing, stop the script and force the component to be removed.
			return false;
		}
	}
}
