/*
 * Shows life as images: with life 2 and 3 images, indexes 0 and 1 get onSprite and index 2 gets
 * offSprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLife : MonoBehaviour
{
	public Image[] images;

	public Sprite onSprite;

	public Sprite offSprite;

	public PlayerLife() : base()
	{
	}

	public void SetLife(int life)
	{
		for (int i = 0; i < this.images.Length; i++)
		{
			this.images[i].sprite = ((i >= life) ? this.offSprite : this.onSprite);
		}
	}
}
