using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PieceManager : MonoBehaviour {
	// 変更すると position cache が無効になる
	public int battleMaxX{
		get{
			return _battleMaxX;
		}
		set{
			// The inequality check means reassigning the same width keeps the cached corner. A
			// real change clears it, so getPosition_LowerLeft recomputes on its next call.
			if(_battleMaxX!=value){
				_battleMaxX = value;
				_cache_positionLeft = null;
				_cache_positionRight = null;
			}
		}
	}
	private	int _battleMaxX = 5;	// バトルフィールドの横幅（マスの総数で設定する：最低３～最大５）（※フィールド画面では23行以降を１マスとして計算する）
	// 変更すると position cache が無効になる
	public int battleMaxY{
		get{
			return _battleMaxY;
		}
		set{
			// Same rule as the width setter: only a real change to the height clears the cached
			// corner positions.
			if(_battleMaxY!=value){
				_battleMaxY = value;
				_cache_positionLeft = null;
				_cache_positionRight = null;
			}
		}
	}
	private	int _battleMaxY = 6;   // バトルフィールドの縦幅（マスの総数で設定する：最低２～最大７）（単純なマスの数）
	/// <summary>
	/// Filled in on first access to Instance and reused after that.
	/// </summary>
	private static PieceManager instance = null;
	public float grid_size = 100f;         // 1マスの大きさ

	/// <summary>
	/// Null means not yet computed. getPosition_LowerLeft fills it, and the battleMaxX and
	/// battleMaxY setters reset it.
	/// </summary>
	private Vector2? _cache_positionLeft;
	private Vector2? _cache_positionRight;

	public
	static
	Vector2 FieldMousePos{
		get{
			// Update clears the stored value every frame, so the first read in a frame measures
			// the mouse and later reads in that frame reuse the result.
			if(_FieldMousePos==null){
				// The offset is taken from the field object's screen point, so a mouse over that
				// point gives (0,0).
				Vector2 mousePosTemp = (Vector2)(Input.mousePosition - Camera.main.WorldToScreenPoint(Instance.battleManager.fieldObject.transform.position));
				// Example: on a 568-pixel-wide screen the rate is 2, so a 100-pixel offset becomes
				// 200 field units.
				float rate = 1136f / Screen.width;	// 画面幅を 1136 基準に換算する
				mousePosTemp.x = mousePosTemp.x*rate;
				mousePosTemp.y = mousePosTemp.y*rate;
				_FieldMousePos = mousePosTemp;
			}
			return(_FieldMousePos??default(Vector2));
		}
	}
	private static Vector2? _FieldMousePos;
																		
	public BattleManager battleManager;
	public GameObject blueArea;
	public GameObject redArea;
	public Piece.GlobalGrid currentGridPos = new Piece.GlobalGrid(0,0);
	public Piece.GlobalGrid lastGridPos = new Piece.GlobalGrid(0,0);
	public Piece.GlobalGrid MoveOriginalGridPos;
	public Piece.GlobalGrid MoveMinGridPos;
	public Piece.GlobalGrid MoveMaxGridPos;
	public float frontLine = 3f;
	public bool isEnableMove;	// 動かして良いか
	public Piece lastMovedPiece;	// 最後にタッチして動かしたピース
	public bool isPlayerMoving;			// プレイヤーが駒を動かしているか
	public bool isCountingTime;			// 制限時間のカウント中か
	public bool isEnemyMoving;			// 敵が駒を動かしているか
	public bool afterMoved;				// プレイヤーが駒を動かした後か

	// ----------------------------------------------------------------------------------------

	void Start () {
		_cache_positionLeft = null;
	}
	
	void Update () {
		_FieldMousePos = null;
	}

	public Piece findPiece(int x, int y){
		// Team pieces are searched before enemies, so a team piece wins if both sit on one square.
		// Inactive objects are ignored, and null is returned when nothing matches.
		foreach (GameObject clonePiece in battleManager.teamPieceList) {
			if(!clonePiece.activeSelf){continue;}
			Piece pc = clonePiece.GetComponent<Piece>();
			if(x==pc.pos.x && y==pc.pos.y){
				return(pc);
			}
		}
		foreach (GameObject cloneEnemy in battleManager.enemyPieceList) {
			if(!cloneEnemy.activeSelf){continue;}
			Piece pc = cloneEnemy.GetComponent<Piece>();
			if(x==pc.pos.x && y==pc.pos.y){
				return(pc);
			}
		}
		return(null);
	}
	public static PieceManager Instance{
		get{
			if( instance==null ){
				// The object is searched for once; the found reference is kept in instance for
				// later calls.
				instance = (PieceManager)FindObjectOfType(typeof(PieceManager));
			}
			return instance;
		}
	}

	public void UpdateFrontLine(float newFrontLine){
		// The new value is stored before the redraw so the area displays use it.
		frontLine = newFrontLine;
		UpdateAreas();
	}
	public void UpdateAreas(){
		// Both area objects are driven through a ShowBlueArea component.
		blueArea.GetComponent<ShowBlueArea>().UpdateAreas();
		redArea.GetComponent<ShowBlueArea>().UpdateAreas();
	}

	public IEnumerator PlayCutin(Piece piece, int skillId, bool isChargeSkill, Vector2 localPosition){
		// The cutin object must be assigned and is activated before its manager's coroutine runs.
		// This method then waits until that coroutine finishes.
		cutin.SetActive (true);
		yield return StartCoroutine(cutin.GetComponent<BattleCutinManager> ().PlayCutin (piece, skillId, isChargeSkill, localPosition));
	}
	public IEnumerator PlayDropCutin(int inputDropId, string inputDropType, Vector3 playCutinPosition){
		// The flag is set before playback starts; nothing in this method clears it.
		DataManager.Instance.isPlayingDropCutin = true;
		cutin.SetActive (true);
		yield return StartCoroutine(cutin.GetComponent<BattleCutinManager> ().PlayDropCutin (inputDropId, inputDropType, playCutinPosition));
	}
	
	// ユニット、エネミーが配置されている場所の座標取得
	public Vector3 convertFormation2Position(Vector3 originalFormation){
		// Formation coords are 1-based and the lower-left square's centre is the origin here, so one
		// square is subtracted. Example with 5x6 and grid 100: lower-left is (-200,-250), so formation
		// (1,1) gives (-200,-250).
		float x = Instance.getPosition_LowerLeft ().x + originalFormation.x * Instance.grid_size - Instance.grid_size;
		float y = Instance.getPosition_LowerLeft ().y + originalFormation.y * Instance.grid_size - Instance.grid_size;
		Vector3 actualPosition = new Vector3 (x,y,0);
		return(actualPosition);
	}

	// 変換（味方担当者 PartyMember Position ⇒ GlobalGrid ）
	public Piece.GlobalGrid convertFormationGrid2GlobalGrid(User_Quest.PartyMember.Position pos){
		// Formation x is 1-based. y counts away from the middle toward row 0. With battleMaxY 6:
		// pos.y 1 gives row 2, and pos.y 3 gives row 0.
		Piece.GlobalGrid gridPos = new Piece.GlobalGrid(pos.x-1, battleMaxY/2-pos.y);
		return(gridPos);
	}
	
	// 変換（敵 PartyEnemy Position ⇒ GlobalGrid ）
	public Piece.GlobalGrid convertFormationGrid2GlobalGrid(User_Quest.Phase.Enemy.Position pos){
		// Enemy rows count upward from the middle. With battleMaxY 6: pos.y 1 gives row 3, and
		// pos.y 3 gives row 5.
		Piece.GlobalGrid gridPos = new Piece.GlobalGrid(pos.x-1, battleMaxY/2+pos.y-1);		
		return(gridPos);
	}
	
	public Vector2 getPosition_LowerLeft(){	// battlefield左下のマスの左下を原点とした座標（-sizeX*0.5, -sizeY*0.5）を取得
		if(_cache_positionLeft==null){
			// Example: a 5x6 field with grid_size 100 gives (-200,-250), the centre of the
			// lower-left square when the field centre is the origin.
			_cache_positionLeft  = new Vector2(-(battleMaxX-1)*0.5f * grid_size, -(battleMaxY-1)*0.5f * grid_size);
		}
		return(_cache_positionLeft??default(Vector2));
	}

	public void PlayBattleEffect(string effectFilename, Piece.GlobalGrid pos){
		battleManager.PlayBattleEffect (effectFilename, pos);
	}
	
	// ----------------------------------------------------------------------------------------
	
	public List<Piece.GlobalGrid> GetAttackGridList(int weaponId, Piece.GlobalGrid attackGridPoint){
		List<Piece.GlobalGrid> result = new List<Piece.GlobalGrid>();
		Master_Weapon weaponData = DataManager.Instance.getMaster_Weapon(weaponId);
		
		// The aimed square is always included, even for a weapon with all ranges zero.
		result.Add(new Piece.GlobalGrid(attackGridPoint.x, attackGridPoint.y));
		// The loop runs to the largest of the three ranges, and each direction checks its own
		// limit. Example: at (0,0) on 5x6 with rangeH 1, rangeV 0 and rangeD 1, the result is
		// (0,0), (1,0) and (1,1).
		int range = Mathf.Max (new int[]{weaponData.rangeD, weaponData.rangeH, weaponData.rangeV});
		for(int i=1; i <= range; i++){
			if(i <= weaponData.rangeH){
				// Squares outside 0..battleMaxX-1 or 0..battleMaxY-1 are dropped rather than
				// clamped.
				if (attackGridPoint.x - i >= 0){
					result.Add(new Piece.GlobalGrid(attackGridPoint.x - i, attackGridPoint.y));
				}
				if (attackGridPoint.x + i < battleMaxX){
					result.Add(new Piece.GlobalGrid(attackGridPoint.x + i, attackGridPoint.y));
				}
			}
			if(i <= weaponData.rangeV){
				if (attackGridPoint.y - i >= 0){
					result.Add(new Piece.GlobalGrid(attackGridPoint.x, attackGridPoint.y - i));
				}
				if (attackGridPoint.y + i < battleMaxY){
					result.Add(new Piece.GlobalGrid(attackGridPoint.x, attackGridPoint.y + i));
				}
			}
			if(i <= weaponData.rangeD){
				if (attackGridPoint.x - i >= 0){
					if (attackGridPoint.y - i >= 0){
						result.Add(new Piece.GlobalGrid(attackGridPoint.x - i, attackGridPoint.y - i));
					}
					if (attackGridPoint.y + i < battleMaxY){
						result.Add(new Piece.GlobalGrid(attackGridPoint.x - i, attackGridPoint.y + i));
					}
				}
				if (attackGridPoint.x + i < battleMaxX){
					if (attackGridPoint.y - i >= 0){
						result.Add(new Piece.GlobalGrid(attackGridPoint.x + i, attackGridPoint.y - i));
					}
					if (attackGridPoint.y + i < battleMaxY){
						result.Add(new Piece.GlobalGrid(attackGridPoint.x + i, attackGridPoint.y + i));
					}
				}
			}
		}
		return result;
	}
	
	public bool CheckInRange(int rangeH, int rangeV, int rangeD, Piece.GlobalGrid weaponGridFormation, Piece.GlobalGrid targetFormation){
		// Unlike GetAttackGridList, the field size is not consulted here; only the distances
		// between the two squares matter.
		float horizontalDifference = Mathf.Abs(weaponGridFormation.x - targetFormation.x);
		float verticalDifference = Mathf.Abs(weaponGridFormation.y - targetFormation.y);
		// A target on the same square passes this first test, whatever the other ranges are.
		if ((horizontalDifference <= rangeH) && verticalDifference == 0){
			return true;
		}
		else if (horizontalDifference == 0 && (verticalDifference <= rangeV)){
			return true;
		}
		else if((Mathf.Abs(horizontalDifference) == Mathf.Abs(verticalDifference))
		        && (Mathf.Abs(horizontalDifference) <= rangeD)
		        && rangeD != 0){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Shared by PlayCutin and PlayDropCutin, which activate it before handing control to its
	/// BattleCutinManager.
	/// </summary>
	public GameObject cutin;
}
