/*
 * Places this highlight over the player's bottom row or, when isEnemyField is set, the top row
 * (maxRow - 1), centred horizontally on the board.
 */
using UnityEngine;

public class ShowBlueArea : MonoBehaviour {

	public bool isEnemyField;

	public void UpdateAreas () {
		Vector2 lowLeftPosition = PieceManager.Instance.getPosition_LowerLeft ();
		// This is the centre column index: a battleMaxX of 6 gives 2.5, halfway between columns 2
		// and 3.
		float x = PieceManager.Instance.battleMaxX / 2f - 0.5f;
		float y = 0f;
		float grid_size = PieceManager.Instance.grid_size;
		if(isEnemyField == true){
			y = DataManager.Instance.user_Quest.maxRow - 1f ;
		}else{
			y = 0f;
		}
		GetComponent<RectTransform>().anchoredPosition = new Vector2(x * grid_size + lowLeftPosition.x, y * grid_size + lowLeftPosition.y);
	}
}
