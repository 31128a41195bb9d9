/*
 * Supports resolution-independent immediate-mode GUI: UpdateScale stores screen centre and scale
 * factors relative to a 1600x900 layout in statics shared by every subclass, then lets the
 * subclass rebuild its sizes from them.
 */
using UnityEngine;

public abstract class GUIBase : MonoBehaviour {
	protected const float _originalScreenWidth = 1600.0f;

	protected const float _originalScreenHeight = 900.0f;

	protected static float _screenCenterX;
	protected static float _screenCenterY;

	/// <summary>
	/// Static, so the latest UpdateScale call from any subclass sets the scale for all of them;
	/// e.g. a 1920x1080 screen gives 1.2 on both axes.
	/// </summary>
	protected static float _scaleX;
	protected static float _scaleY;

	//update scale depending on screen size
	protected void UpdateScale() {
		_screenCenterX = Screen.width / 2.0f;
		_screenCenterY = Screen.height / 2.0f;

		_scaleX = Screen.width / _originalScreenWidth;
		_scaleY = Screen.height / _originalScreenHeight;
		
		UpdateSizes();
	}
	
	protected abstract void UpdateSizes();
	
	/// <summary>
	/// Draws the text four times, shifted one pixel left, right, up and down in the outline style,
	/// then once on top in the main style, which forms a one-pixel outline.
	/// </summary>
	protected void DrawOutlinedText(Rect rect, string text, World.Styles style) {
		GUI.Label( new Rect(rect.x-1.0f,rect.y, rect.width, rect.height), text, World._styles[style].outlineStyle );
		GUI.Label( new Rect(rect.x+1.0f,rect.y, rect.width, rect.height), text, World._styles[style].outlineStyle );
		GUI.Label( new Rect(rect.x,rect.y-1.0f, rect.width, rect.height), text, World._styles[style].outlineStyle );
		GUI.Label( new Rect(rect.x,rect.y+1.0f, rect.width, rect.height), text, World._styles[style].outlineStyle );
		
		GUI.Label( rect, text, World._styles[style].style );
	}
	
	/// <summary>
	/// The rect is in GUI coordinates with y measured down from the top, while the point has y
	/// measured up from the bottom, so the rect's vertical span is flipped with Screen.height
	/// before comparing; edges count as inside.
	/// </summary>
	public static bool ScreenRectContainsPoint( Rect rect, Vector3 point ) {
		if ( rect.x <= point.x && point.x <= rect.x + rect.width &&
		    Screen.height-rect.y-rect.height <= point.y && point.y <= Screen.height-rect.y ) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Here rect.y is the top edge in a y-up space, and the rect extends downward by its height.
	/// </summary>
	public static bool WorldRectContainsPoint( Rect rect, Vector3 point ) {
		if ( rect.x <= point.x && point.x <= rect.x+rect.width &&
		    rect.y-rect.height <= point.y && point.y <= rect.y ) {
			return true;
		}
		
		return false;
	}
}
