/*
 * Lets the player drag a board piece within a range of grid cells during a timed move, with all
 * state shared through PieceManager. OnBeginDrag claims the move, records the start cell and
 * computes the allowed range. OnDrag clamps the pointer into that range and trades cells with any
 * piece it enters. OnEndDrag clears the move flags and sets afterMoved, and all three do nothing
 * unless isEnableMove is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UguiDragEventReceiver : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	// 掴める範囲
	private Vector2 lowerLeft;
	/// <summary>
	/// These are the anchor-space corners of the allowed range. OnBeginDrag sets them and OnDrag
	/// clamps to them.
	/// </summary>
	private Vector2 upperRight;

	public void OnBeginDrag(PointerEventData ped)
	{
		if (!PieceManager.Instance.isEnableMove) return;

		// No other piece can start a drag while a move is in progress.
		if (PieceManager.Instance.isPlayerMoving) return;

		PieceManager pieceManager = PieceManager.Instance;

		Piece myPiece = gameObject.GetComponent <Piece> ();

		myPiece.PlayCardVoice("turn");
		pieceManager.currentGridPos = myPiece.pos;

		pieceManager.lastMovedPiece = myPiece;
		pieceManager.MoveOriginalGridPos = myPiece.pos;

		pieceManager.isCountingTime = true;
		pieceManager.isPlayerMoving = true;
		pieceManager.isEnemyMoving = false;

		myPiece.isPieceMoving = true;

		/* 移動範囲を計算 */
		Vector2 moveArea = myPiece.getMoveArea ();
		// The range is the start cell plus or minus the rounded move area, cut to the board and
		// then to this side of floor(frontLine) - 1. Start (2,1) with area (1.4, 2.6) gives (1,-2)
		// to (3,4). A 6x8 board makes that (1,0) to (3,4), and a player piece with frontLine 3.5
		// is capped at y 2.
		pieceManager.MoveMinGridPos = new Piece.GlobalGrid (
			pieceManager.MoveOriginalGridPos.x, pieceManager.MoveOriginalGridPos.y
		);
		pieceManager.MoveMaxGridPos = new Piece.GlobalGrid (
			pieceManager.MoveOriginalGridPos.x, pieceManager.MoveOriginalGridPos.y
		);
		pieceManager.MoveMinGridPos.x -= Mathf.RoundToInt (moveArea.x);
		pieceManager.MoveMinGridPos.y -= Mathf.RoundToInt (moveArea.y);

		pieceManager.MoveMaxGridPos.x += Mathf.RoundToInt (moveArea.x);
		pieceManager.MoveMaxGridPos.y += Mathf.RoundToInt (moveArea.y);


		/* 画面端制限 */
		pieceManager.MoveMinGridPos.x   = Mathf.Max (   0,                                pieceManager.MoveMinGridPos.x);
		pieceManager.MoveMinGridPos.y   = Mathf.Max (   0,                                pieceManager.MoveMinGridPos.y);
		pieceManager.MoveMaxGridPos.x   = Mathf.Min (   pieceManager.battleMaxX - 1,      pieceManager.MoveMaxGridPos.x);
		pieceManager.MoveMaxGridPos.y   = Mathf.Min (   pieceManager.battleMaxY - 1,      pieceManager.MoveMaxGridPos.y);

		/* 自分の陣地の制限をかける */
		if(myPiece.isEnemy)
		{
			pieceManager.MoveMinGridPos.y   = Mathf.Max (   Mathf.FloorToInt(pieceManager.frontLine) - 1,    pieceManager.MoveMinGridPos.y);
		}
		else
		{
			pieceManager.MoveMaxGridPos.y   = Mathf.Min (   Mathf.FloorToInt(pieceManager.frontLine) - 1,    pieceManager.MoveMaxGridPos.y);
		}

		lowerLeft = Piece.convertGridPosition2AnchorPosition(PieceManager.Instance.MoveMinGridPos);
		upperRight = Piece.convertGridPosition2AnchorPosition(PieceManager.Instance.MoveMaxGridPos);
	}

	public void OnDrag(PointerEventData ped)
	{
		OnDrag ();
	}
	public void OnDrag()
	{
		if (!PieceManager.Instance.isEnableMove) return;
		if (!PieceManager.Instance.isPlayerMoving) return;

		Piece myPiece = GetComponent<Piece>();
		if (!myPiece.isPieceMoving) return;

		//　カウントダウンが終了している場合は動かせない
		if (!PieceManager.Instance.isCountingTime)
		{
			// If the countdown runs out mid-drag, the drag is finished here as if the pointer had
			// been released.
			OnEndDrag();
			return;
		}

		// 範囲内にのみ移動可能
		Vector2 wk_v = PieceManager.FieldMousePos;
		// Each axis is clamped separately to the rectangle from OnBeginDrag.
		wk_v.x = Mathf.Min(upperRight.x , Mathf.Max(lowerLeft.x, wk_v.x ));
		wk_v.y = Mathf.Min(upperRight.y , Mathf.Max(lowerLeft.y, wk_v.y ));

		GetComponent<RectTransform>().anchoredPosition = wk_v;

		// 位置が変わっていたら位置を入れ替えて表示を変更する
		Piece.GlobalGrid wk_pos = Piece.getGridPosition(wk_v);
		// Entering an occupied cell moves that piece into this piece's old cell, so the two pieces
		// trade places.
		if (myPiece.pos.x != wk_pos.x || myPiece.pos.y != wk_pos.y)
		{
			Piece exchangePiece = PieceManager.Instance.findPiece(wk_pos.x, wk_pos.y);
			if (exchangePiece != null)
			{
				Piece.GlobalGrid my_pos = myPiece.pos;
				exchangePiece.pos.set(my_pos.x, my_pos.y);
			}

			myPiece.pos = wk_pos;
		}
	}

	// ドラッグをやめた時
	public void OnEndDrag(PointerEventData ped)
	{
		OnEndDrag ();

	}
	public void OnEndDrag()
	{

		if (!PieceManager.Instance.isEnableMove) return;
		if (!PieceManager.Instance.isPlayerMoving) return;

		PieceManager pieceManager = PieceManager.Instance;

		// 移動可能場所を一マスだけにする
		Piece myPiece = GetComponent<Piece>();

		myPiece.pos.set (myPiece.pos.x, myPiece.pos.y);

		myPiece.isPieceMoving = false;

		// The move is completed
		pieceManager.isEnableMove     = false;
		pieceManager.isPlayerMoving   = false;
		pieceManager.isCountingTime   = false;
		pieceManager.afterMoved       = true;
	}
}
