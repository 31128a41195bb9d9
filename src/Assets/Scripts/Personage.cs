/*
 * Lets a character be replaced on screen by a separate action object: a door-opening or
 * light-repair prefab from House._originals is created at the character's position and parented
 * under the house in the HOUSE state. The object copies the character's scale and layer and gets
 * its own Visibility. The character is then made fully transparent on the AI layer, so only the
 * action object shows.
 */
using System;
using UnityEngine;

public class Personage : Visibility {
	protected const float _actionSwitchTime = 0.25f;

	//which level I'm and in which room
	public int _currentRoom = -1;
	public int _currentLevel = -1;

	public GameObject _actionObject;
	protected Visibility _actionVisibility;

	protected void CreateActionObject( string prefabName, string objectName, GameObject initPersonageObject, float visibility = 1.0f ) {
		GameObject action;
		// Any prefab name other than "hero_open_door" yields the repair prefab; the door version
		// is placed 0.05 against the facing direction.
		if ( prefabName == "hero_open_door" ) {
			_actionObject = UnityEngine.Object.Instantiate( House._originals["hero_open_door"], new Vector3(_posX-0.05f*_horDir,_posY,_posZ), Quaternion.AngleAxis(180, new Vector3(0.0f, 1.0f, 0.0f)) ) as GameObject;
			action = _actionObject.transform.Find("hero_open_door").gameObject;
		} else {
			_actionObject = UnityEngine.Object.Instantiate( House._originals["hero_repair_light"], new Vector3(_posX,_posY,_posZ), Quaternion.AngleAxis(180, new Vector3(0.0f, 1.0f, 0.0f)) ) as GameObject;
			action = _actionObject.transform.Find("hero_repair").gameObject;
		}
		
		Transform transform = _actionObject.transform;
		if ( World._state == World.States.HOUSE ) {
			transform.parent = House._houseTransform;
		}
		transform.localScale = _transform.localScale;
		_actionObject.name = objectName;
		action.layer = initPersonageObject.layer;
		_actionVisibility = _actionObject.AddComponent<Visibility>();
		_actionVisibility._renderer = action.renderer;
		_actionVisibility.SetAlphaImmediate( Layers.LAYER_AI, visibility );
		SetAlphaImmediate( Layers.LAYER_AI, 0.0f );
	}
}
