/*
 * Re-applies this Canvas's sorting order at Start by assigning sortingOrder its own current value
 * through the property setter.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Canvasのネストをするだけでソートレイヤーから外れていまうので、切ない場合に補正してあげるスクリプト
/// parentのキャンバスと内部のキャンバスのORDER as layerの値を一致させることで同じ層になる
/// ※ただし、このスクリプトはUGUIのデフォルトの動作を追認するだけで根本的な解決ではないのでご使用時にはご注意を
/// </summary>
[RequireComponent(typeof(Canvas))]
public class BugFixCanvasInCanvas : MonoBehaviour {

	void Start() 
	{
		Canvas canvas = GetComponent<Canvas>();

		canvas.sortingOrder = canvas.sortingOrder;
	}
}
