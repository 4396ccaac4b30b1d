using UnityEngine;
using System.Collections.Generic;

public class BattleInfo
{
	public User_Quest questInfo;	//クエストで参加したったドロップアイテムの情報などが入ってる

	/// <summary>
	/// Values count up from 0 in declaration order, so inserting or reordering entries changes
	/// their numbers.
	/// </summary>
	public enum ProcessPhase	{
		Init = 0,
		WaveSetup,
		MySetup,				//自分側キャラをセットアップ
		MyMove,					//自分側の移動
		MyAttack,				//レンジ内にいるキャラから順次攻撃、攻撃対象を決定
		EnemySetup,
		EnemyMove,
		EnemyAttack,
		TurnEnd,				//経過ターン数を１足したり
		Lose,					//全滅時の処理
		GameOver, //確認ダイアログ
		Continue, //「あきらめる」か「つづける」の選択
		WaveWin,	// ウエーブ内の勝利
		NextWave,	// 次のウェーブ情報表示
		Win,		// ゲーム全体の勝利
		Exit,	// エラー等のときにバトル終了⇒PlayerHomeへ
	};
		public int elapsedTurn;			//経過ターン数
	public List<Piece>	TeamPieceList	= new List<Piece>();		//自ターン動かす味方の駒リスト
	public List<Piece>	EnemyPieceList	= new List<Piece>();	//自ターン動かす敵の駒リスト

	/// <summary>
	/// 現在のwave
	/// </summary>
	public int nowWave = 1;

	public int gameSpeed = 2;	//ゲームスピード

	/// <summary>
	/// ドロップしたアイテムのリスト
	/// </summary>
	public List<User_Quest.Phase.Drop> dropedList = new List<User_Quest.Phase.Drop>();
}
