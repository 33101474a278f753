/*
 * A singleton that sets the hardware cursor from a Cursors value. SetDefaultCursor remembers and
 * applies a cursor, SetLocalCursor applies one temporarily, and RestoreDefaultCursor reapplies the
 * remembered one, as Bubble's mouse enter and exit handlers do.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour
{
	public enum Cursors
	{
		None, Arrow, Busy, Look, Enter, Blocked, Arrest
	}
	
	// Static members
	private static CustomCursor _instance;
	
	// Public members
	public Texture2D arrowTexture;
	public Texture2D clockTexture;
	public Texture2D examineTexture;
	public Texture2D negativeTexture;
	public Texture2D arrestTexture;
	public Texture2D shootTexture;
	public Texture2D getinTexture;
	
	public Cursors defaultCursor;

	public static CustomCursor Instance
	{
		get
		{
			return _instance;
		}
		
		private set
		{
			if (_instance != null)
			{
				// A second instance only logs an error and still replaces the first.
				Debug.LogError("[CustomCursor] Singleton already set");
			}
			
			_instance = value;
		}
	}
	
	public void SetDefaultCursor (Cursors cursor)
	{
		defaultCursor = cursor;
		_change(cursor);
	}
	
	public void RestoreDefaultCursor()
	{
		_change(defaultCursor);
	}
	
	public void SetLocalCursor(Cursors cursor)
	{
		_change(cursor);
	}
	
	private void _change (Cursors cursor)
	{
		switch (cursor)
		{
			case Cursors.Arrow:
				Cursor.SetCursor(arrowTexture, Vector2.zero, CursorMode.Auto);
				break;
			case Cursors.Busy:
				// The second argument is the hotspot, the pixel within the texture that marks the
				// click point; the arrow uses its top-left corner.
				Cursor.SetCursor(clockTexture, new Vector2(11,11), CursorMode.Auto);
				break;
			case Cursors.Look:
				Cursor.SetCursor(examineTexture, new Vector2(8, 8), CursorMode.Auto);
				break;
			case Cursors.Blocked:
				Cursor.SetCursor(negativeTexture, new Vector2(15, 15), CursorMode.Auto);
				break;
			case Cursors.Enter:
				Cursor.SetCursor(getinTexture, new Vector2(15,15), CursorMode.Auto);
				break;
			// None, and any value without a case, leave the current cursor unchanged.
			case Cursors.Arrest:
				Cursor.SetCursor(arrestTexture, new Vector2(15,15), CursorMode.Auto);
				break;
		}
	}
	
	// Use this for initialization
	void Awake ()
	{
		// Arrow becomes the default as soon as the singleton exists, so RestoreDefaultCursor has a
		// value to return to.
		Instance = this;
		
		// Set arrow as default cursor
		SetDefaultCursor(Cursors.Arrow);
	}
}
