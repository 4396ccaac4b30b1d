/*
 * Runs one quest battle on a grid as a coroutine state machine. PhaseManager keeps running the
 * handler for the current BattleInfo.ProcessPhase, and each handler picks what comes next by
 * writing nextPhase, which is applied only after that handler finishes. A turn goes from player
 * setup, move and attack to enemy setup, move and attack and then turn end, and BattleJudge can
 * redirect the flow to a wave win or a loss. Pieces are GameObjects with a Piece component held in
 * teamPieceList and enemyPieceList, and most loops treat missing or inactive entries as absent.
 * Grid size, the front line splitting the field and move state are shared through
 * PieceManager.Instance, and continue, give-up and speed buttons feed back into the same nextPhase
 * field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// バトルマネージャ
/// </summary>
public class BattleManager : MonoBehaviour
{
    public BattleResultManager battleResultManager;
    public BattleMenuManager battleManuManager;
    public BattleStatusManager battleStatusManager;

    public Image bgImage;

    /// <summary>
    /// Turn banners, each shown for one second at the start of the player and enemy setup phases.
    /// </summary>
    public GameObject playerTurnStartImage;
    public GameObject enemyTurnStartImage;

    /// <summary>
    /// Its Image sprite is swapped by ChangeBattleSpeed to the icon for the current speed.
    /// </summary>
    public GameObject battleSpeedButton;

    /// <summary>
    /// Root of the battle field: the children named "Pieces", "MoveArea" and "Fields" are looked up
    /// by name to parent piece icons, the move-range marker and the grid markers, and attack-range
    /// markers are parented directly to it.
    /// </summary>
    public GameObject fieldObject;
    // ステータス
    public GameObject TeamStatusArea;

    public GameObject battleUi;
    /// <summary>
    /// Game-over panel; Phase_Lose waits for as long as this object stays active, so hiding it is
    /// what ends the loss phase.
    /// </summary>
    public GameObject battleGameOver;
    public Text battleGameOverText;
    /// <summary>
    /// Guards the continue button against a second tap while a continue request is running; it is
    /// cleared again on failure and at the start of each Phase_Lose.
    /// </summary>
    private bool battleGameOverTapOnce = false;

    // 作成したオブジェクトのリスト
    public List<GameObject> createdObject = new List<GameObject>();

    public GameObject object3D;

    // プレハブ
    public GameObject iconPrefab;
    public GameObject iconPrefab_teamStatus;
    public GameObject iconPrefab_enemy;
    public GameObject iconPrefab_target;
    /// <summary>
    /// Grid cell prefabs chosen by ResetFieldMarker: team cells lie below the front line, enemy
    /// cells at or above it.
    /// </summary>
    public GameObject iconPrefab_field_team;
    public GameObject iconPrefab_field_enemy;
    /// <summary>
    /// Shared by the player's move-range marker and by the short-lived attack-range markers in
    /// Attack.
    /// </summary>
    public GameObject areaPrefab;

    public Camera mainCamera;

    public Image teamLeaderImage;

    private float icon_size = 100.0f;
    /// <summary>
    /// Only the first maxTeamN entries of teamPieceList take the field at start and on continue;
    /// later entries stay hidden as bench members that FindSubMember can bring in.
    /// </summary>
    private int maxTeamN = 4;
    private int maxEnemyN = 4;

    public bool isCalled = false;

    // マイステータスのリスト
    public List<GameObject> teamStatusList = new List<GameObject>();
    /// <summary>
    /// 味方駒オブジェクトのリスト
    /// </summary>
    public List<GameObject> teamPieceList = new List<GameObject>();
    /// <summary>
    /// Filled by Phase_WaveSetup for each wave and cleared by Phase_WaveWin after its objects are
    /// destroyed.
    /// </summary>
    public List<GameObject> enemyPieceList = new List<GameObject>();

    public GameObject noInputImage;

    public Text currentPhaseText;
    public Text currentSpotText;

    public Text dropItemNText;

    public BattleHelpManager battleHelpManager;
    /// <summary>
    /// Phase_Init textures exactly four entries, so all four must be assigned in the scene.
    /// </summary>
    public GameObject[] wall3d = new GameObject[4];
    public GameObject ground3d;

    // フィールドマーカーオブジェクトのリスト
    public List<GameObject> fieldMarkerList = new List<GameObject>();

    private string[] team_imageName;
    private string[] enemy_imageName;
    /// <summary>
    /// Holds the most recent weapon effect made by PlayBattleEffect so that Attack can destroy it
    /// after a normal attack.
    /// </summary>
    private GameObject weaponEffect;
    /// <summary>
    /// Created in Phase_Init; until then Update returns at once.
    /// </summary>
    private GameObject pieceMoveArea;

    /// <summary>
    /// Phase requested by the running handler or a UI callback; PhaseManager moves to it after the
    /// handler ends, and a null value repeats the current phase.
    /// </summary>
    private BattleInfo.ProcessPhase? nextPhase = null;

    /// <summary>
    /// Phase whose handler PhaseManager runs next; it starts at Init in Start.
    /// </summary>
    private BattleInfo.ProcessPhase battlePhase;
    public BattleInfo battleInfo;

    /// <summary>
    /// Both phase fields are reset here so every activation starts the battle flow from Init.
    /// </summary>
    private void Start()
    {
        nextPhase = null;
        battlePhase = BattleInfo.ProcessPhase.Init;
        StartCoroutine(PhaseManager());
    }

    /// <summary>
    /// Keeps the yellow move-range marker in step with PieceManager: shown while isCountingTime is
    /// set, hidden otherwise.
    /// </summary>
    private void Update()
    {
        if (pieceMoveArea == null)
        {
            return;
        }

        // 移動できる範囲のマーカー表示
        if (PieceManager.Instance.isCountingTime)
        {
            if (!pieceMoveArea.activeSelf)
            {
                pieceMoveArea.SetActive(true);
                // The marker is scaled in whole grid cells: a range from x 1 to x 3 is 3 - 1 + 1 =
                // 3 cells wide; the size is set only when the marker turns visible, so it stays
                // fixed while shown.
                float scaleX = PieceManager.Instance.MoveMaxGridPos.x - PieceManager.Instance.MoveMinGridPos.x + 1;
                float scaleY = PieceManager.Instance.MoveMaxGridPos.y - PieceManager.Instance.MoveMinGridPos.y + 1;
                pieceMoveArea.transform.localScale = new Vector2(scaleX, scaleY);
                Vector2 minPosition = Piece.convertGridPosition2AnchorPosition(PieceManager.Instance.MoveMinGridPos);
                Vector2 maxPosition = Piece.convertGridPosition2AnchorPosition(PieceManager.Instance.MoveMaxGridPos);
                // Centering on the midpoint of the two corner cells' anchor positions lets the
                // cell-scaled marker cover the whole range.
                pieceMoveArea.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(minPosition, maxPosition, 0.5f);
            }
        }
        else
        {
            // Hiding every frame when not counting is harmless and makes sure the next showing
            // recomputes the bounds.
            pieceMoveArea.SetActive(false);
        }
    }

    /// <summary>
    /// Each handler is yielded to completion before nextPhase is read, so a phase change requested
    /// mid-handler (for example by BattleJudge or a UI callback) takes effect only at the handler's
    /// end.
    /// </summary>
    public IEnumerator PhaseManager()
    {
        while (true)
        {
            switch (battlePhase)
            {
                // ゲーム開始
                case BattleInfo.ProcessPhase.Init:
                    // Every phase except MyMove, Lose and GameOver turns on the chosen battle
                    // speed; MyMove keeps whatever timeScale the previous phase left.
                    _setGameSpeed(true);
                    yield return Phase_Init();
                    break;
                case BattleInfo.ProcessPhase.WaveSetup:
                    _setGameSpeed(true);
                    yield return Phase_WaveSetup();
                    break;
                case BattleInfo.ProcessPhase.MySetup:
                    _setGameSpeed(true);
                    yield return Phase_MySetup();
                    break;
                case BattleInfo.ProcessPhase.MyMove:
                    yield return Phase_MyMove();
                    break;
                case BattleInfo.ProcessPhase.MyAttack:
                    _setGameSpeed(true);
                    yield return Phase_MyAttack();
                    break;
                case BattleInfo.ProcessPhase.EnemySetup:
                    _setGameSpeed(true);
                    yield return Phase_EnemySetup();
                    break;
                case BattleInfo.ProcessPhase.EnemyMove:
                    _setGameSpeed(true);
                    yield return Phase_EnemyMove();
                    break;
                case BattleInfo.ProcessPhase.EnemyAttack:
                    _setGameSpeed(true);
                    yield return Phase_EnemyAttack();
                    break;
                case BattleInfo.ProcessPhase.TurnEnd:
                    _setGameSpeed(true);
                    yield return Phase_TurnEnd();
                    break;
                // Loss and game over run at normal speed so the game-over panel and scene change
                // are not sped up.
                case BattleInfo.ProcessPhase.Lose:
                    _setGameSpeed(false);
                    yield return Phase_Lose();
                    break;
                case BattleInfo.ProcessPhase.GameOver:
                    _setGameSpeed(false);
                    yield return Phase_GameOver();
                    break;
                case BattleInfo.ProcessPhase.Continue:
                    _setGameSpeed(true);
                    yield return Phase_Continue();
                    break;
                case BattleInfo.ProcessPhase.WaveWin:
                    _setGameSpeed(true);
                    yield return Phase_WaveWin();
                    break;
                case BattleInfo.ProcessPhase.NextWave:
                    _setGameSpeed(true);
                    yield return Phase_NextWave();
                    break;
                case BattleInfo.ProcessPhase.Win:
                    _setGameSpeed(true);
                    yield return Phase_Win();
                    break;
                // Exit and any phase without a handler just wait one frame, so the loop cannot
                // spin without yielding.
                default:
                    yield return null;
                    break;
            }

            if (nextPhase != null)
            {
                // nextPhase is known to be non-null here; the null-coalescing form only unwraps
                // the nullable value.
                battlePhase = nextPhase ?? battlePhase;
                nextPhase = null;
            }

            // Exit is the only way out of the loop; once it is reached no more handlers run.
            if (battlePhase == BattleInfo.ProcessPhase.Exit)
            {
                break;
            }
        }
    }

    /// <summary>
    ///  イニシャルフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_Init()
    {
        // Destroys every object made by an earlier run before building a new battle.
        foreach (var obj in createdObject)
        {
            Destroy(obj);
        }
        // Restarts member id numbering so the ids used for hate lookups begin fresh for this
        // battle.
        Piece.resetNewMemberId();

        // バトルに必要な情報をセットアップ
        battleInfo = new BattleInfo();
        // battleInfo is created just above, before ChangeBattleSpeed, because that call writes
        // battleInfo.gameSpeed and _setGameSpeed does nothing while battleInfo is null.
        battleInfo.questInfo = DataManager.Instance.user_Quest;
        var qdata = DataManager.Instance.getQuest(battleInfo.questInfo.questId);

        // バトル速度
        ChangeBattleSpeed(ConfigModule.getNum("battleSpeed", 2)); //change&save


        // マスタクエストデータの取得
        Master_Quest masterQuest = DataManager.Instance.getMaster_Quest(battleInfo.questInfo.questId);

        // The grid size comes from the quest, and the front line starts at half the row count:
        // with 8 rows it sits at 4.
        PieceManager.Instance.battleMaxX = battleInfo.questInfo.maxColumn;
        PieceManager.Instance.battleMaxY = battleInfo.questInfo.maxRow;
        PieceManager.Instance.UpdateFrontLine(PieceManager.Instance.battleMaxY / 2f);

        // スポット名表示のセットアップ
        string regionName = "？？？";
        var region = DataManager.Instance.getMaster_Region(battleInfo.questInfo.regionId);
        if (region != null)
        {
            regionName = region.name;
        }
        // Falls back to the placeholder region name when no master region matches the quest's
        // region id.
        currentSpotText.text = string.Format("{0}\n {1}", regionName, battleInfo.questInfo.spotName);

        // 背景のセットアップ
        StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_" + masterQuest.battleBg, bgImage));
        string imageName_3dType = masterQuest.battleBg;

        // Walls and ground share the same battleBg key as the 2D background, loaded from Resources
        // under the tex_wall_ and tex_ground_ prefixes.
        var textureWall = (Texture2D)Resources.Load("Tex/tex_wall_" + imageName_3dType);
        for (int i = 0; i < 4; i++)
        {
            wall3d[i].GetComponent<Renderer>().material.mainTexture = textureWall;
        }
        var textureGround = (Texture2D)Resources.Load("Tex/tex_ground_" + imageName_3dType);
        ground3d.GetComponent<Renderer>().material.mainTexture = textureGround;

        // フィールドマーカーのセットアップ
        battleUi.SetActive(true);
        // The grid markers are rebuilt only after battleUi is activated and the front line is set,
        // since the marker colours depend on it.
        ResetFieldMarker();

        // チームメンバーのセットアップ
        for (int i = 0; i < battleInfo.questInfo.partyMemberList.Count; i++)
        {
            var member = battleInfo.questInfo.partyMemberList[i];
            // Party slots with card id 0 are empty and get no piece or status panel.
            if (member.cardId == 0)
            {
                continue;
            }

            var memberObj = GameObject.Instantiate(iconPrefab);
            memberObj.transform.SetParent(fieldObject.transform.FindChild("Pieces"), false);
            var piece = memberObj.GetComponent<Piece>();
            piece.Initialize(member);
            // A support member whose card belongs to the player character is named after the
            // support player instead of keeping the default name.
            if (member.isSupport)
            {
                var card = DataManager.Instance.getMaster_Card(member.cardId);
                if (card.charaId == CSDEF.PLAYER_CHARA_ID)
                {
                    piece.name = battleInfo.questInfo.supportPlayer.playerName;
                }
            }
            // The piece goes into battleInfo.TeamPieceList as well as teamPieceList; the moves in
            // Phase_MyMove back up and roll back positions through the battleInfo list.
            battleInfo.TeamPieceList.Add(piece);

            // teamPieceList and teamStatusList are appended together in this loop, so the same
            // index refers to a piece and its status panel in later loops.
            teamPieceList.Add(memberObj);
            createdObject.Add(memberObj);

            // ステータスの生成
            var statusClone = GameObject.Instantiate(iconPrefab_teamStatus);
            statusClone.transform.SetParent(TeamStatusArea.transform, false);
            teamStatusList.Add(statusClone);
            createdObject.Add(statusClone);
            var pieceStatus = statusClone.GetComponent<PieceStatusManager>();
            pieceStatus.setPiece(piece);
            pieceStatus.updateStatus();
            // Old listeners are removed first so each panel opens the status of only its own
            // piece.
            statusClone.GetComponent<Button>().onClick.RemoveAllListeners();
            // The lambda takes the piece as a parameter so each listener holds the piece of its
            // own iteration.
            Action<Piece> setStatusListener = (p) =>
            {
                statusClone.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnClickOpenBattleStatus(p);
                });
            };
            setStatusListener(piece);
        }

        // バトルに参加するコマのオブジェクトの初期化
        for (int i = 0; i < teamPieceList.Count; i++)
        {
            // Relies on the two lists having matching indices, as built by the loop above.
            var teamPieceObj = teamPieceList[i];
            var teamStatus = teamStatusList[i];
            var teamPiece = teamPieceObj.GetComponent<Piece>();

            // バトルに参加するメンバー
            if (i < maxTeamN)
            {
                teamPieceObj.SetActive(true);
                teamStatus.SetActive(true);

                // Formation slot i is turned into a global grid cell; the slot layout comes from
                // InitMemberPosition.
                teamPiece.pos = PieceManager.Instance.convertFormationGrid2GlobalGrid(InitMemberPosition(i));
                // isChanged marks the position as newly set.
                teamPiece.pos.isChanged = true;
            }
            // バトルに参加しないメンバー
            else
            {
                // Members past maxTeamN start hidden together with their status panels and serve
                // as substitutes in BattleJudge.
                teamPieceObj.SetActive(false);
                teamStatus.SetActive(false);
            }
        }

        // プレイヤーコマの移動できる範囲を確認するマーカー
        GameObject pieceMoveArea = Instantiate(
            areaPrefab,
            transform.position,    // 無回転で初期位置
            Quaternion.identity
            );
        // One move-range marker is made per battle and then driven by Update; it starts hidden and
        // unit-scaled.
        var pieceMoveAreaImage = pieceMoveArea.GetComponent<Image>();
        pieceMoveAreaImage.sprite = Resources.Load("Tex/icon_yellowArea", typeof(Sprite)) as Sprite;
        pieceMoveArea.transform.SetParent(fieldObject.transform.FindChild("MoveArea"), false);
        pieceMoveArea.GetComponent<RectTransform>().anchoredPosition = new Vector3(100.0f, 100.0f, 0.0f);
        pieceMoveArea.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        pieceMoveArea.SetActive(false);
        // The local variable shadows the field, so the field has to be assigned explicitly here.
        this.pieceMoveArea = pieceMoveArea;
        createdObject.Add(pieceMoveArea);

        // BGMの再生
        BGMManager.Instance.PlayIntroAndLoop( "bgm_battle_intro" , "bgm_battle" );

        // 戦闘開始時の音声があるカードIDリストの作成
        var voiceCardIds = new List<int>();
        // Collects card ids whose master card has rarity 3 or more as candidates for the battle
        // start voice.
        for (int i = 0; i < battleInfo.questInfo.partyMemberList.Count; i++)
        {
            var cardId = battleInfo.questInfo.partyMemberList[i].cardId;
            var card = DataManager.Instance.getMaster_Card(cardId);
            if(card.rarity < 3)
            {
                continue;
            }
            voiceCardIds.Add(cardId);
        }
        // ランダムでプレイするカードボイスを抽選
        var playVoiceCardId = CSDEF.PLAYER_CARD1_ID;
        // With no candidates the player's own first card voice is used.
        if (voiceCardIds.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every candidate index
            // from 0 to Count - 1 can be picked.
            playVoiceCardId = voiceCardIds[UnityEngine.Random.Range(0, voiceCardIds.Count)];
        }
        DataManager.Instance.PlayCardVoice(playVoiceCardId, "battlestart");

        // 次フェイズ
        nextPhase = BattleInfo.ProcessPhase.WaveSetup;
        // Waits one fixed update before PhaseManager moves on to WaveSetup.
        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    ///  ウエーブセットアップフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_WaveSetup()
    {
        // Turn counting restarts each wave, which makes the turn-0 logic in the setup phases run
        // again for each wave.
        battleInfo.elapsedTurn = 0;

        currentPhaseText.text = string.Format("{0}/{1}", battleInfo.nowWave, battleInfo.questInfo.phaseN);

        // The phase banner is shown for two real-time seconds, unaffected by the battle speed in
        // Time.timeScale.
        DataManager.Instance.ShowNowDownloadingObjects(true, string.Format("PHASE {0}", battleInfo.nowWave));
        yield return new WaitForSecondsRealtime(2);

        // Enemies come from the quest phase numbered by nowWave, placed in list order through
        // InitEnemyPosition.
        var wave = battleInfo.questInfo.getPhase(battleInfo.nowWave);
        for (int i = 0; i < wave.enemies.Count; i++)
        {
            var enemy = wave.enemies[i];
            // An enemy slot with card id 0 is empty; it is skipped but its index still counts in
            // InitEnemyPosition.
            if(enemy.cardId == 0)
            {
                continue;
            }

            var _enemyClone = GameObject.Instantiate(iconPrefab_enemy);
            _enemyClone.transform.SetParent(fieldObject.transform.FindChild("Pieces"), false);
            createdObject.Add(_enemyClone);
            enemyPieceList.Add(_enemyClone);

            var piece = _enemyClone.GetComponent<Piece>();
            piece.Initialize(enemy);
            // Enemies are placed through the same formation-to-global conversion as team pieces.
            piece.pos = PieceManager.Instance.convertFormationGrid2GlobalGrid(InitEnemyPosition(i, wave));

            battleInfo.EnemyPieceList.Add(piece);
            // Large enemies cover several cells: the icon size is the piece's size in cells times
            // grid_size.
            _enemyClone.GetComponent<RectTransform>().sizeDelta = piece.getSize() * PieceManager.Instance.grid_size;
        }

        DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
        // The download indicator used as a phase banner is hidden above before moving on to the
        // player's setup.
        nextPhase = BattleInfo.ProcessPhase.MySetup;
        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    ///  マイセットアップフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_MySetup()
    {
        // The help panel opens only on the first turn of each wave, since elapsedTurn is reset in
        // WaveSetup.
        if (battleInfo.elapsedTurn == 0)
        {
            battleHelpManager.Open();
        }

        // The banner stays for one scaled second, so higher battle speeds shorten it.
        playerTurnStartImage.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        playerTurnStartImage.SetActive(false);

        // チャージ経過
        if (battleInfo.questInfo.questId == 10002 && battleInfo.nowWave == 3)
        {
            // For quest 10002 in wave 3, the first entry of teamPieceList gets setCp(100) before
            // the charge check below.
            var leader = teamPieceList.First();
            var piece = leader.GetComponent<Piece>();
            piece.setCp(100);
        }

        // 前線計算
        var newFrontLine = this.CalcFrontLine(false);
        // The front line is recomputed from the nearest enemy row, and the grid markers are
        // rebuilt only when it actually changed.
        if (PieceManager.Instance.frontLine != newFrontLine)
        {
            PieceManager.Instance.UpdateFrontLine(newFrontLine);
            this.ResetFieldMarker();
        }

        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            // Phase-start skills fire only on the first turn of a wave, one piece at a time, with
            // every status panel refreshed after each.
            if (battleInfo.elapsedTurn == 0)
            {
                yield return StartCoroutine(piece.OpenSkill(CSDEF.TIMING_PHASESTART, obj));
                FullUpdateAllTeamStatus();
            }
        }
        // Full-charge flags are set after the skills so that charge gained from them counts for
        // this turn's attacks.
        yield return StartCoroutine(ChargeCheck());
        // 次フェイズ
        nextPhase = BattleInfo.ProcessPhase.MyMove;

        yield return null;
    }

    /// <summary>
    ///  マイムーブフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_MyMove()
    {
        // バックアップ
        // とりあえず全キャラの場所をバックアップする仕様にしておく
        foreach (var piece in battleInfo.TeamPieceList)
        {
            // Every team position is saved so a rejected move in this phase can be rolled back.
            piece.BackupPosition();
        }

        // チュートリアル1
        Piece.GlobalGrid moveTarget = null;
        GameObject targetClone = null;
        // For quest 10001, waves 1 to 3 each have one required destination cell, shown with a
        // target icon.
        if (battleInfo.questInfo.questId == 10001)
        {
            if (battleInfo.nowWave == 1)
            {
                moveTarget = new Piece.GlobalGrid(2, 1);
            }
            else if (battleInfo.nowWave == 2)
            {
                moveTarget = new Piece.GlobalGrid(1, 1);
            }
            else if (battleInfo.nowWave == 3)
            {
                moveTarget = new Piece.GlobalGrid(0, 1);
            }

            if (moveTarget != null)
            {
                Transform fieldsParent = fieldObject.transform.FindChild("Fields");
                Vector2 field_lowerLeft = PieceManager.Instance.getPosition_LowerLeft();
                // The target icon is placed the same way as the grid markers: lower-left corner
                // plus the cell index times grid_size.
                Vector2 fieldPos = new Vector3(
                    moveTarget.x * PieceManager.Instance.grid_size + field_lowerLeft.x,
                    moveTarget.y * PieceManager.Instance.grid_size + field_lowerLeft.y);
                targetClone = GameObject.Instantiate(iconPrefab_target, fieldPos, Quaternion.identity);
                targetClone.name = string.Format("move_target_{0}_{1}", moveTarget.x, moveTarget.y);
                targetClone.transform.SetParent(fieldsParent, false);

                string imageName_target = "icon_target";
                // The phase waits for the target sprite to load before allowing input, so the icon
                // is in place when the player can move.
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_target, targetClone.GetComponent<Image>()));
            }
        }

        // プレイヤーフィールドの動かせるマーカーを表示
        PieceManager.Instance.isEnableMove = true;

        // Polls once per frame until PieceManager reports a finished move; the player's input
        // drives this phase.
        while (!PieceManager.Instance.afterMoved)
        {
            yield return null;
        }
        // The flag is cleared so the next MyMove waits for a new move instead of passing at once.
        PieceManager.Instance.afterMoved = false;
        bool moveOK = true;

        // チュートリアル
        if (battleInfo.questInfo.questId == 10001 && moveTarget != null)
        {
            // Only the first team piece is checked against the required cell; other pieces may end
            // anywhere.
            var player = battleInfo.TeamPieceList.First();
            Piece.GlobalGrid pos = player.pos;
            if (moveTarget.x != pos.x || moveTarget.y != pos.y)
            {
                moveOK = false;
            }
        }

        // The target icon is removed whether or not the move was accepted; a repeated MyMove
        // creates it again.
        if (targetClone != null)
        {
            Destroy(targetClone);
            targetClone = null;
        }

        if (moveOK)
        {
            nextPhase = BattleInfo.ProcessPhase.MyAttack;
        }
        else
        {
            // 戻す
            foreach (var piece in battleInfo.TeamPieceList)
            {
                // A rejected move restores every saved position and replays MyMove with a beep.
                piece.RollbackPosition();
            }
            BGMManager.Instance.PlaySE("se_beep");
            nextPhase = BattleInfo.ProcessPhase.MyMove;
        }

        yield return null;
    }

    /// <summary>
    ///  マイアタックフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_MyAttack()
    {
        // Only the piece moved last gets its after-move skills here; every attack-ready team piece
        // then attacks below.
        var activePiece = PieceManager.Instance.lastMovedPiece;
        yield return StartCoroutine(activePiece.checkIsOpenableSkill());

        // The after-move skill check runs before any attack so that its effects count for this
        // turn's attacks.
        yield return StartCoroutine(activePiece.OpenSkill(CSDEF.TIMING_AFTERMOVE, activePiece.gameObject, 0));
        yield return new WaitForSeconds(0.1f);

        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            // Attacks happen in list order, with a short pause between attackers.
            if (!piece.getIsAttackable())
            {
                continue;
            }
            yield return StartCoroutine(Attack(obj));

            yield return new WaitForSeconds(0.1f);
        }

        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            // After all attacks, status auto-recovery and the attack voice flags are handled once
            // for each active team piece.
            piece.StatusAutoRecoveryCheck();
            piece.ResetAttackVoiceFlag();
        }

        // バトル勝敗判定
        yield return StartCoroutine(BattleJudge());

        // 次フェイズ
        if (nextPhase == null)
        {
            // Only when BattleJudge has not asked for a wave win or loss does the turn pass to the
            // enemy.
            nextPhase = BattleInfo.ProcessPhase.EnemySetup;
        }

        yield return null;
    }

    /// <summary>
    ///  エネミーセットアップフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_EnemySetup()
    {
        // Mirrors Phase_MySetup for the enemy side: banner, front line, then phase-start skills on
        // turn 0.
        enemyTurnStartImage.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        enemyTurnStartImage.SetActive(false);

        // 前線計算
        var newFrontLine = this.CalcFrontLine(true);
        // On the enemy turn the front line follows the team piece furthest forward, as computed by
        // CalcFrontLine(true).
        if (PieceManager.Instance.frontLine != newFrontLine)
        {
            PieceManager.Instance.UpdateFrontLine(newFrontLine);
            this.ResetFieldMarker();
        }
        // エネミーの各オブジェクトに対して特定の強化状態をつける

        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            if (battleInfo.elapsedTurn == 0)
            {
                yield return StartCoroutine(piece.OpenSkill(CSDEF.TIMING_PHASESTART, obj));
            }
        }
        // ChargeCheck updates only team pieces, so enemy full-charge state is not set here.
        yield return StartCoroutine(ChargeCheck());

        // 次フェイズ
        nextPhase = BattleInfo.ProcessPhase.EnemyMove;

        yield return null;
    }

    /// <summary>
    ///  エネミームーブフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_EnemyMove()
    {
        // AIだから基本全コマ行動オッケー
        // 優先順位とかあれば若干規則性を入れてやってもいいかも

        // 行動するオブジェクトだけリストにまとめる
        var moveObjList = new List<GameObject>();
        // With a limit of 1, only the first eligible enemy in list order moves each turn.
        int moveEnemyNum = 1;
        int movedNum = 0;

        foreach (var obj in enemyPieceList)
        {
            // The limit is checked before each entry, so selection stops once moveEnemyNum enemies
            // are chosen.
            if (moveEnemyNum <= movedNum)
            {
                break;
            }
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            // Dead enemies and those whose getIsAttackable is false are not moved.
            if (piece.getHp() <= 0)
            {
                continue;
            }
            if (!piece.getIsAttackable())
            {
                continue;
            }

            moveObjList.Add(obj);
            movedNum++;
        }

        // Selected enemies are checked again because an earlier enemy's move or skills can change
        // their state.
        foreach (var obj in moveObjList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() <= 0)
            {
                continue;
            }
            if (!piece.getIsAttackable())
            {
                continue;
            }

            // 移動パス検索
            Piece targetPiece = null;
            // Every active team piece is scored by this enemy's hate toward it and by
            // straight-line grid distance.
            var targetHateList = new List<TargetHate>();
            foreach (var tObj in teamPieceList)
            {
                if (tObj == null)
                {
                    continue;
                }
                if (tObj.activeSelf == false)
                {
                    continue;
                }

                var tPiece = tObj.GetComponent<Piece>();
                if (tPiece == null)
                {
                    continue;
                }
                var hate = new TargetHate();
                hate.targetPiece = tPiece;
                hate.hateValue = piece.getHate(tPiece.getMemberId());
                hate.positionValue = Vector2.Distance(
                    new Vector2(piece.pos.x, piece.pos.y),
                    new Vector2(tPiece.pos.x, tPiece.pos.y)
                );
                targetHateList.Add(hate);
            }

            // ヘイト決定
            var maxHate = targetHateList.Max(x => x.hateValue);
            // Keeps only the candidates sharing the highest hate value.
            targetHateList = targetHateList.Where(x => x.hateValue >= maxHate).ToList();

            // Among those, keeps the nearest; if several are equally near one is picked at random.
            // Example: hates 5, 5, 2 at distances 3, 1, 1 leave only the second.
            var minPositionValue = targetHateList.Min(x => x.positionValue);
            targetHateList = targetHateList.Where(x => x.positionValue <= minPositionValue).ToList();
            // The list cannot be empty while at least one team piece is active, since the max
            // filter always keeps the maximum itself.
            targetPiece = targetHateList[UnityEngine.Random.Range(0, targetHateList.Count)].targetPiece;

            // 移動目標を計算
            if (targetPiece == null)
            {
                continue;
            }

            var weapon = DataManager.Instance.getMaster_Weapon(piece.getWeaponId());
            // The goal is the target's column, weapon distance rows above it; enemy attacks reach
            // downward by that distance, so from there the attack lands on the target's row.
            var toPos = new Piece.GlobalGrid(targetPiece.pos.x, targetPiece.pos.y + weapon.distance);

            // The goal row is kept at or above the rounded front line and below the top row, so
            // enemies stay on their own side of the field.
            if (toPos.y < PieceManager.Instance.frontLine)
            {
                toPos.y = Mathf.RoundToInt(PieceManager.Instance.frontLine);
            }
            if (toPos.y >= PieceManager.Instance.battleMaxY)
            {
                toPos.y = PieceManager.Instance.battleMaxY - 1;
            }

            // getMoveArea gives the furthest the piece may move along each axis in one turn.
            var moveArea = piece.getMoveArea();

            // A goal too far away along an axis is pulled in to the move limit: at x 1 with limit
            // 2, a goal at x 6 becomes x 3.
            if (Mathf.Abs(piece.pos.x - toPos.x) > moveArea.x)
            {
                if (toPos.x < piece.pos.x)
                {
                    toPos.x = piece.pos.x - Mathf.RoundToInt(moveArea.x);
                }
                else if (toPos.x > piece.pos.x)
                {
                    toPos.x = piece.pos.x + Mathf.RoundToInt(moveArea.x);
                }
            }

            if (Mathf.Abs(piece.pos.y - toPos.y) > moveArea.y)
            {
                if (toPos.y < piece.pos.y)
                {
                    toPos.y = piece.pos.y - Mathf.RoundToInt(moveArea.y);
                }
                else if (toPos.y > piece.pos.y)
                {
                    toPos.y = piece.pos.y + Mathf.RoundToInt(moveArea.y);
                }
            }

            // Movement goes one cell at a time, each step picking whichever of stay, up, right,
            // down or left is closest to the goal.
            Vector2 toVec = new Vector2(toPos.x, toPos.y);
            while (toPos.x != piece.pos.x || toPos.y != piece.pos.y)
            {
                // 各マス間の距離を計算
                float[] distance = new float[5];
                // Example from (2,5) toward (3,3): stay 2.24, up 3.16, right 2.00, down 1.41, left
                // 2.83, so the step is down.
                distance[0] = Vector2.Distance(toVec
                                , new Vector2(piece.pos.x
                                        , piece.pos.y));

                distance[1] = Vector2.Distance(toVec
                                , new Vector2(piece.pos.x
                                        , piece.pos.y + 1));

                distance[2] = Vector2.Distance(toVec
                                , new Vector2(piece.pos.x + 1
                                        , piece.pos.y));

                distance[3] = Vector2.Distance(toVec
                                , new Vector2(piece.pos.x
                                        , piece.pos.y - 1));

                distance[4] = Vector2.Distance(toVec
                                , new Vector2(piece.pos.x - 1
                                        , piece.pos.y));

                // 近いマスを取得
                int select = 0;
                // The strict greater-than means ties go to the earlier option, in the order stay,
                // up, right, down, left.
                float selectVal = distance[0];
                for (int i = 1; i < 5; i++)
                {
                    if (selectVal > distance[i])
                    {
                        select = i;
                        selectVal = distance[i];
                    }
                }
                // Stopping when staying is nearest guarantees the loop ends even if the goal
                // cannot be reached exactly.
                if (select == 0)
                {
                    break;
                }

                int moveX = 0;
                int moveY = 0;
                switch (select)
                {
                    case 1:
                        moveY = 1;
                        break;
                    case 2:
                        moveX = 1;
                        break;
                    case 3:
                        moveY = -1;
                        break;
                    case 4:
                        moveX = -1;
                        break;
                }

                // スワップ
                Piece swapPiece = PieceManager.Instance.findPiece(piece.pos.x + moveX, piece.pos.y + moveY);
                // A piece occupying the next cell is moved into the mover's current cell, so the
                // two swap places.
                if (swapPiece != null)
                {
                    // oldPos points at the mover's own position object, whose values are read
                    // before the mover's position is changed below.
                    var oldPos = piece.pos;
                    swapPiece.pos.set(oldPos.x, oldPos.y);
                }

                // 移動
                piece.pos.set(piece.pos.x + moveX, piece.pos.y + moveY);
                // Each step waits 0.2 scaled seconds so the movement is visible.
                yield return new WaitForSeconds(0.2f);
            }

            // After-move skills run once the enemy has reached its final cell.
            yield return StartCoroutine(piece.OpenSkill(CSDEF.TIMING_AFTERMOVE, piece.gameObject));
        }

        // 次フェイズ
        nextPhase = BattleInfo.ProcessPhase.EnemyAttack;

        yield return null;
    }

    /// <summary>
    ///  エネミーアタックフェイズ
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_EnemyAttack()
    {
        // Mirrors Phase_MyAttack for the enemy side, with every attack-ready enemy attacking in
        // list order.
        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (!piece.getIsAttackable())
            {
                continue;
            }
            yield return StartCoroutine(Attack(obj));

            yield return new WaitForSeconds(0.1f);
        }

        // After all enemy attacks, status auto-recovery and attack voice flags are handled once
        // per enemy.
        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            piece.StatusAutoRecoveryCheck();
            piece.ResetAttackVoiceFlag();
        }

        // バトル勝敗判定
        yield return StartCoroutine(BattleJudge());

        // 次フェイズ
        if (nextPhase == null)
        {
            // Without a win or loss from BattleJudge the turn moves to TurnEnd.
            nextPhase = BattleInfo.ProcessPhase.TurnEnd;
        }

        yield return null;
    }

    /// <summary>
    /// Runs the turn-end buff and debuff effects for team pieces first, then enemies, one at a
    /// time, and only then counts down every status duration once.
    /// </summary>
    public IEnumerator StatusChangeAtTurnEnd()
    {
        // ターン終了時発動のバフデバフの効果の処理を記述
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            // Each piece's effects finish before the next piece starts, so effect timings never
            // overlap.
            yield return StartCoroutine(piece.doBuffEffectable());
        }

        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            yield return StartCoroutine(piece.doBuffEffectable());
        }

        // Durations fall after all effects have run, so a status with one turn left still applies
        // its effect this turn.
        AllStatusTurnMinusOne();
    }

    /// <summary>
    /// ターンの終了時のルーチンをここに記述
    /// </summary>
    /// <returns></returns>
    public IEnumerator Phase_TurnEnd()
    {
        // Turn-end effects can lower HP, which is why BattleJudge runs after them.
        yield return StartCoroutine(StatusChangeAtTurnEnd());

        // 経過ターンを加算
        battleInfo.elapsedTurn++;

        // elapsedTurn is raised before judging, so turn-0 logic no longer runs on the next
        // MySetup.
        yield return StartCoroutine(BattleJudge());

        // 次フェイズ
        if (nextPhase == null)
        {
            // Without a wave win or loss the next turn begins at MySetup.
            nextPhase = BattleInfo.ProcessPhase.MySetup;
        }

        yield return null;
    }

    /// <summary>
    /// Clears the wave's enemies, plays the wave's drops, then chooses the next wave or the final
    /// win.
    /// </summary>
    public IEnumerator Phase_WaveWin()
    {
        foreach (var obj in enemyPieceList)
        {
            Destroy(obj);
        }
        // The list is cleared so the next WaveSetup starts with only the new wave's enemies.
        enemyPieceList.Clear();

        var phase = battleInfo.questInfo.getPhase();
        foreach (var drop in phase.drops)
        {
            var dropId = drop.itemId;
            string dropType = "none";

            // Drop types other than card and item are passed to the cutin as "none".
            switch (drop.type)
            {
                case User_Quest.Phase.Drop.Type.CARD:
                    dropType = "card";
                    break;
                case User_Quest.Phase.Drop.Type.ITEM:
                    dropType = "item";
                    break;
            }

            // Each drop's cutin is awaited in order before the drop is recorded in the user's
            // quest data.
            yield return StartCoroutine(PieceManager.Instance.PlayDropCutin(dropId, dropType, new Vector3(0, 0, 0)));
            DataManager.Instance.user_Quest.dropedList.Add(drop);
        }

        // 次フェイズ
        if (battleInfo.questInfo.phaseN > battleInfo.nowWave)
        {
            // More waves remain while phaseN is greater than nowWave; for example with 3 waves,
            // finishing wave 2 leads to NextWave and finishing wave 3 to Win.
            nextPhase = BattleInfo.ProcessPhase.NextWave;

            // ボスBGM
            if (battleInfo.questInfo.getPhase(battleInfo.nowWave).phaseNo + 1 == DataManager.Instance.user_Quest.phaseN
                && DataManager.Instance.user_Quest.label.Contains("main")
                && DataManager.Instance.user_Quest.charaId == DataManager.Instance.getMaster_Card(CSDEF.PLAYER_CARD1_ID).charaId
                && DataManager.Instance.tutorialProgress >= CSDEF.TUTORIAL_FINISHED)
            {
                // The boss theme is chosen only when all four conditions in the if above hold, and
                // replaces the normal battle music for the following wave.
                BGMManager.Instance.PlayIntroAndLoop("bgm_boss", "bgm_boss");
            }
        }
        else
        {
            // Finishing the last wave leads to Win, where the clear is posted.
            nextPhase = BattleInfo.ProcessPhase.Win;
        }
        yield return null;
    }

    /// <summary>
    /// Moves the battle to the next wave: applies turn-end effects, advances nowWave, resets the
    /// front line and pulls team pieces back to their side before the next WaveSetup.
    /// </summary>
    public IEnumerator Phase_NextWave()
    {
        // ターン終了時発動のバフデバフの効果の処理を記述
        yield return StartCoroutine(StatusChangeAtTurnEnd());

        yield return new WaitForSeconds(0.5f);

        // nowWave is raised before WaveSetup, which reads it to label the phase and choose the
        // enemies.
        battleInfo.nowWave++;

        // The front line goes back to half the row count, as at battle start, and the markers are
        // rebuilt to match.
        PieceManager.Instance.UpdateFrontLine(PieceManager.Instance.battleMaxY / 2f);
        ResetFieldMarker();

        
        // 全キャラをフィールドの下部へ移動させる
        // 移動先にキャラがいる場合は1列上と入れ替え
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            // Each team piece steps down one row at a time until it is below the front line: with
            // the line at 4, a piece at row 5 goes to 4 and then 3.
            while (piece.pos.y >= PieceManager.Instance.frontLine)
            {
                // 1つ手前のやつと入れ替える
                Piece colPiece = PieceManager.Instance.findPiece(piece.pos.x,
                piece.pos.y - 1);
                // A piece in the cell below is shifted to a free neighbour, tried in the order
                // left, right, down, down-left, down-right; if none is free it is not moved.
                if (colPiece != null)
                {
                    if (colPiece.pos.x - 1 >= 0
                        && PieceManager.Instance.findPiece(colPiece.pos.x - 1, colPiece.pos.y) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x - 1, colPiece.pos.y);
                    }
                    else if (colPiece.pos.x + 1 < PieceManager.Instance.battleMaxX
                        && PieceManager.Instance.findPiece(colPiece.pos.x + 1, colPiece.pos.y) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x + 1, colPiece.pos.y);
                    }
                    else if (colPiece.pos.y - 1 >= 0
                        && PieceManager.Instance.findPiece(colPiece.pos.x, colPiece.pos.y - 1) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x, colPiece.pos.y - 1);
                    }
                    else if (colPiece.pos.x - 1 >= 0 && colPiece.pos.y - 1 >= 0
                        && PieceManager.Instance.findPiece(colPiece.pos.x - 1, colPiece.pos.y - 1) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x - 1, colPiece.pos.y - 1);
                    }
                    else if (colPiece.pos.x + 1 < PieceManager.Instance.battleMaxX && colPiece.pos.y - 1 >= 0
                        && PieceManager.Instance.findPiece(colPiece.pos.x + 1, colPiece.pos.y - 1) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x + 1, colPiece.pos.y - 1);
                    }
                }

                // A new position object is assigned rather than changing the old one in place.
                piece.pos = new Piece.GlobalGrid(piece.pos.x, piece.pos.y - 1);
            }
        }
        // The new wave's enemies are spawned by WaveSetup, which then starts the player's turn.
        nextPhase = BattleInfo.ProcessPhase.WaveSetup;
        yield return null;
    }

    #region battle Lose phase
    /// <summary>
    /// Shows the game-over panel and waits until it is hidden; the buttons on the panel decide what
    /// follows.
    /// </summary>
    public IEnumerator Phase_Lose()
    {
        battleGameOverTapOnce = false;
        battleGameOver.SetActive(true);
        // The continue button is enabled again on each loss.
        battleGameOver.transform.FindChild("ContinueButton").GetComponent<Button>().enabled = true;

        // While tutorialProgress is 5 or less, the panel offers only a retry and hides the
        // continue button.
        if (DataManager.Instance.tutorialProgress <= 5)
        {
            battleGameOverText.text = "チュートリアルバトルを\n最初からやり直しします。\n距離を取る敵に\n対しては、上の方へ\n自軍のコマを移動させ\n攻撃を当てていきましょう！\n\n\n";
            battleGameOver.transform.FindChild("ContinueButton").gameObject.SetActive(false);
            battleGameOver.transform.FindChild("GameOverCloseButton/Text").GetComponent<Text>().text = "再度挑戦";
        }
        else
        {
            battleGameOverText.text = "仲間ユニットが全員倒れました。\n転光石を使って復活しますか？";
            battleGameOver.transform.FindChild("ContinueButton").gameObject.SetActive(true);
            battleGameOver.transform.FindChild("GameOverCloseButton/Text").GetComponent<Text>().text = "撤退する（APは失われます）";
        }

        // Polls once per frame; Connect_Continue, OnClickGameOver and Connect_BattleFailed all
        // hide the panel.
        while (battleGameOver.activeSelf)
        {
            yield return null;
        }
        
        // A phase already chosen by a button (Continue or Exit) is kept; otherwise closing the
        // panel leads to GameOver.
        if (nextPhase == null)
        {
            nextPhase = BattleInfo.ProcessPhase.GameOver;
        }
        yield return null;
    }
    #endregion

    #region battle GameOver phase
    /// <summary>
    /// Leaves the battle by loading the Home scene at normal speed and ends the phase loop.
    /// </summary>
    public IEnumerator Phase_GameOver()
    {
        battleGameOver.SetActive(false);
        _setGameSpeed(false);
        SceneManager.LoadScene("Home");
        nextPhase = BattleInfo.ProcessPhase.Exit;
        yield return null;
    }
    #endregion

    #region battle Continue phase
    /// <summary>
    /// Revives the team and resets the field after a paid continue or a tutorial retry, then starts
    /// a new player turn without changing the wave or turn count.
    /// </summary>
    public IEnumerator Phase_Continue()
    {
        // FullRecoverAllTeam does not skip hidden pieces, so pieces hidden after dying are
        // recovered as well.
        this.FullRecoverAllTeam();
        // Uses the same layout as Phase_Init: the first maxTeamN members return to their start
        // cells and the rest go back to the bench.
        for (int i = 0; i < teamPieceList.Count; i++)
        {
            var teamPieceObj = teamPieceList[i];
            var teamStatus = teamStatusList[i];
            var teamPiece = teamPieceObj.GetComponent<Piece>();

            // バトルに参加するメンバー
            if (i < maxTeamN)
            {
                teamPieceObj.SetActive(true);
                teamStatus.SetActive(true);

                teamPiece.pos = PieceManager.Instance.convertFormationGrid2GlobalGrid(InitMemberPosition(i));
                teamPiece.pos.isChanged = true;
            }
            // バトルに参加しないメンバー
            else
            {
                teamPieceObj.SetActive(false);
                teamStatus.SetActive(false);
            }
        }

        // The front line is written directly here rather than through UpdateFrontLine.
        PieceManager.Instance.frontLine = PieceManager.Instance.battleMaxY / 2f;
        ResetFieldMarker();

        // 全エネミーを前線より上へ移動させる
        // 移動先にキャラがいる場合は空いているマスへ逃がす
        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            // Each enemy steps up until it reaches the front line, freeing the lower half for the
            // team.
            while (piece.pos.y < PieceManager.Instance.frontLine)
            {
                // 1つ手前のやつと入れ替える
                Piece colPiece = PieceManager.Instance.findPiece(piece.pos.x,
                piece.pos.y + 1);
                if (colPiece != null)
                {
                    if (colPiece.pos.x - 1 >= 0
                    && PieceManager.Instance.findPiece(colPiece.pos.x - 1, colPiece.pos.y) == null)
                    {
                        colPiece.pos.set(colPiece.pos.x - 1, colPiece.pos.y);
                    }
                    else if (colPiece.pos.x + 1 < PieceManager.Instance.battleMaxX
                    && PieceManager.Instance.findPiece(colPiece.pos.x + 1, colPiece.pos.y) == null)
                    {
                        colPiece.pos.set(colPiece.pos.x + 1, colPiece.pos.y);
                    }
                    else if (colPiece.pos.y + 1 < PieceManager.Instance.battleMaxY
                        && PieceManager.Instance.findPiece(colPiece.pos.x, colPiece.pos.y + 1) == null)
                    {
                        colPiece.pos = new Piece.GlobalGrid(colPiece.pos.x, colPiece.pos.y + 1);
                    }
                    else if (colPiece.pos.x - 1 >= 0 && colPiece.pos.y + 1 < PieceManager.Instance.battleMaxY
                        && PieceManager.Instance.findPiece(colPiece.pos.x - 1, colPiece.pos.y + 1) == null)
                    {
                        colPiece.pos.set(colPiece.pos.x - 1, colPiece.pos.y + 1);
                    }
                    else if (colPiece.pos.x + 1 < PieceManager.Instance.battleMaxX
                        && colPiece.pos.y + 1 < PieceManager.Instance.battleMaxY
                        && PieceManager.Instance.findPiece(colPiece.pos.x + 1, colPiece.pos.y + 1) == null)
                    {
                        colPiece.pos.set(colPiece.pos.x + 1, colPiece.pos.y + 1);
                    }
                    else
                    {
                        // When no neighbour is free, the blocking piece goes to the first empty
                        // cell found scanning columns left to right and, in each column, rows from
                        // the top down to the front line.
                        for (int newX = 0; newX < PieceManager.Instance.battleMaxX; newX++)
                        {
                            for (int newY = PieceManager.Instance.battleMaxY - 1; newY >= PieceManager.Instance.frontLine; newY--)
                            {
                                if (PieceManager.Instance.findPiece(newX, newY) == null)
                                {
                                    colPiece.pos.set(newX, newY);
                                    // Setting colPiece to null marks that a cell was found so the
                                    // outer loop stops too.
                                    colPiece = null;
                                    break;
                                }
                            }
                            if (colPiece == null)
                            {
                                break;
                            }
                        }
                    }
                }

                // The enemy's position is changed in place, unlike the team push in
                // Phase_NextWave.
                piece.pos.set(piece.pos.x, piece.pos.y + 1);
            }
        }
        // The player acts first after a continue.
        nextPhase = BattleInfo.ProcessPhase.MySetup;
        yield return null;
    }
    #endregion

    #region battle Win phase
    /// <summary>
    /// Posts the clear, restores normal speed, hides the battle and opens the result screen.
    /// </summary>
    public IEnumerator Phase_Win()
    {
        yield return StartCoroutine(battleFinished());

        _setGameSpeed(false);

        // Close deactivates this object and stops the music before the result screen opens.
        Close();
        battleResultManager.Open();

        nextPhase = BattleInfo.ProcessPhase.Exit;
        yield return null;
    }
    #endregion
    #region class
    /// <summary>
    /// Scoring record for one possible enemy target: hate toward it and straight-line grid distance
    /// to it.
    /// </summary>
    public class TargetHate
    {
        public Piece targetPiece;
        public int hateValue;
        public float positionValue;
    }
    #endregion

    #region function
    /// <summary>
    /// Returns the formation cell for the member in party order orderN: slots 0 and 2 sit near the
    /// left of rows 1 and 2, slots 1 and 3 near the right edge at maxColumn.
    /// </summary>
    public User_Quest.PartyMember.Position InitMemberPosition(int orderN)
    {
        var x = 0;
        var y = 0;
        var q = battleInfo.questInfo;

        var label = q.label;

        // Random.Range(0, 2) with ints returns 0 or 1, so each varied slot shifts by at most one
        // column.
        switch (orderN)
        {
            case 0:
                x = 1;
                y = 1;
                if (q.questId == 10001)
                {
                    x = 2;
                }
                else if (q.questId == 10002)
                {
                    x = 1;
                }
                // On fields with 5 or more columns, slot 0 may shift one column to the right.
                if (q.maxColumn >= 5)
                {
                    x += UnityEngine.Random.Range(0, 2);
                }
                break;
            case 1:
                // With maxColumn 5, slot 1 gets column 5 or 4.
                x = q.maxColumn - UnityEngine.Random.Range(0, 2);
                y = 1;
                if (q.questId == 10002)
                {
                    x = 2;
                }
                break;
            case 2:
                x = 1;
                y = 2;
                if (q.maxColumn >= 5)
                {
                    x = 1 + UnityEngine.Random.Range(0, 2);
                }
                break;
            case 3:
                x = q.maxColumn - UnityEngine.Random.Range(0, 2);
                y = 2;
                break;

            // Any slot past 3 gets column 1, row 1.
            default:
                x = 1;
                y = 1;
                break;
        }
        return new User_Quest.PartyMember.Position(x, y);
    }

    /// <summary>
    /// Returns the formation cell for enemy orderN of the given wave, with fixed layouts for quests
    /// 10001 and 10002 and the "c_debug" label, and the wave's stored positions otherwise.
    /// </summary>
    public User_Quest.Phase.Enemy.Position InitEnemyPosition(int orderN, User_Quest.Phase phase)
    {
        var enemyN = phase.enemies.Count;
        var maxY = battleInfo.questInfo.maxRow;
        var maxX = battleInfo.questInfo.maxColumn;

        var label = battleInfo.questInfo.label;

        var x = 0;
        var y = 0;

        // チュートリアル1用
        if (battleInfo.questInfo.questId == 10001)
        {
            // Quest 10001 uses fixed cells per wave, placed relative to half the column count;
            // with maxColumn 6, wave 1's enemy goes to column 6 / 2 + 2 = 5, row 1.
            switch (battleInfo.nowWave) {
                case 1:
                    x = maxX / 2 + 2;
                    y = 1;
                    break;
                case 2:
                    if (orderN == 0)
                    {
                        x = maxX / 2;
                        y = 1;
                    }
                    else if (orderN == 1)
                    {
                        x = maxX / 2 + 1;
                        y = 1;
                    }
                    break;
                case 3:
                    if (orderN == 0)
                    {
                        x = maxX / 2;
                        y = 1;
                    }
                    else if (orderN == 1)
                    {
                        x = maxX / 2 + 1;
                        y = 1;
                    }
                    break;
                case 4:
                    if (orderN == 0)
                    {
                        x = maxX / 2;
                        y = 1;
                    }
                    else if (orderN == 1)
                    {
                        x = maxX / 2 + 2;
                        y = 2;
                    }
                    else if (orderN == 2)
                    {
                        x = maxX / 2 + 1;
                        y = maxY / 2;
                    }
                    break;
            }
            // An orderN not listed for the wave keeps the starting values and gets cell (0, 0).
            return new User_Quest.Phase.Enemy.Position(x , y);
        }

        // チュートリアル2用
        if (battleInfo.questInfo.questId == 10002)
        {
            // Quest 10002 uses a fixed table per wave, giving up to five enemies per wave.
            switch (battleInfo.nowWave)
            {
                case 1:
                    if (orderN == 0) { x = 1; y = 1; }
                    else if (orderN == 1) { x = 2; y = 1; }
                    else if (orderN == 2) { x = 3; y = 1; }
                    else if (orderN == 3) { x = 1; y = 2; }
                    break;
                case 2:
                    if (orderN == 0) { x = 1; y = 1; }
                    else if (orderN == 1) { x = 2; y = 1; }
                    else if (orderN == 2) { x = 3; y = 1; }
                    else if (orderN == 3) { x = 3; y = 2; }
                    else if (orderN == 4) { x = 3; y = 3; }
                    break;
                case 3:
                    if (orderN == 0) { x = 1; y = 1; }
                    else if (orderN == 1) { x = 2; y = 1; }
                    else if (orderN == 2) { x = 3; y = 1; }
                    else if (orderN == 3) { x = 1; y = 2; }
                    else if (orderN == 4) { x = 2; y = 2; }
                    break;
                case 4:
                    if (orderN == 0) { x = 1; y = 1; }
                    else if (orderN == 1) { x = 2; y = 1; }
                    else if (orderN == 2) { x = 3; y = 1; }
                    else if (orderN == 3) { x = 1; y = 2; }
                    else if (orderN == 4) { x = 2; y = 2; }
                    break;
            }
            return new User_Quest.Phase.Enemy.Position(x, y);
        }

        // The "c_debug" label uses its own fixed table for up to five enemies.
        if (label == "c_debug")
        {
            if (orderN == 0)
            {
                x = 3;
                y = 1;
            }
            if (orderN == 1)
            {
                x = 3;
                y = 2;
            }
            if (orderN == 2)
            {
                x = 4;
                y = 1;
            }
            if (orderN == 3)
            {
                x = 2;
                y = 2;
            }
            if (orderN == 4)
            {
                x = 2;
                y = 3;
            }
            return new User_Quest.Phase.Enemy.Position(x, y);
        }

        // 通常敵配置
        int areaN = maxX * (maxY- (int)PieceManager.Instance.frontLine) / enemyN;
        int seed = UnityEngine.Random.Range(areaN * orderN + 1, (areaN * orderN) + areaN);
        if (phase != null)
        {
            // When the wave holds an entry for this index, its stored position is used instead of
            // the seed.
            if (phase.enemies.Count > orderN)
            {
                x = phase.enemies[orderN].pos.x;
                y = phase.enemies[orderN].pos.y;
            }
            else
            {
                // A seed becomes a cell row by row: seed 13 with 5 columns gives column 13 % 5 + 1
                // = 4, row 13 / 5 + 1 = 3.
                x =  seed % maxX + 1;
                y = seed / maxX + 1;
            }
        }
        else
        {
            x = seed % maxX + 1;
            y = seed / maxX + 1;
        }

        // Whichever rule gave the position, the first enemy always gets row 1.
        if (orderN == 0)
        {
            y = 1;
        }

        return new User_Quest.Phase.Enemy.Position(x,y);
    }

    /// <summary>
    /// チャージスキルが使えるかを確認し、フルチャージ状態を設定します
    /// </summary>
    /// <returns></returns>
    private IEnumerator ChargeCheck()
    {
        // Sets each active team piece's full-charge flag from whether its charge skill can be
        // opened; Attack reads that flag to choose the charge weapon.
        foreach (var pieceObj in teamPieceList)
        {
            if (pieceObj == null)
            {
                continue;
            }
            if (pieceObj.activeSelf == false)
            {
                continue;
            }

            var piece = pieceObj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            piece.setIsFullCharge(piece.getIsOpenableChargeSkill());
        }

        yield return null;
    }

    /// <summary>
    /// 全てのキャラクター・エネミーのステートの持続ターン数を-1します
    /// </summary>
    private void AllStatusTurnMinusOne()
    {
        // Lowers status durations by one for every active piece on both sides; called once per
        // turn end from StatusChangeAtTurnEnd.
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            piece.decreaseStatusTurn();
        }

        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            piece.decreaseStatusTurn();
        }
    }

    /// <summary>
    /// Carries out one piece's attack: finds the cells hit by its weapon, flashes markers on them,
    /// then applies damage to each opposing piece in those cells.
    /// </summary>
    private IEnumerator Attack(GameObject clone)
    {
        // 攻撃範囲の取得
        // 選択した攻撃範囲をマーカーで表示
        // 演出
        Piece piece = clone.GetComponent<Piece>();
        var weaponId = piece.getWeaponId();
        var weaponDistance = DataManager.Instance.getMaster_Weapon(piece.getWeaponId()).distance;
        // A fully charged piece attacks with its charge skill weapon and that weapon's distance
        // instead of its normal one.
        if (piece.getIsFullCharge())
        {
            weaponId = piece.getWeaponId_CS();
            weaponDistance = DataManager.Instance.getMaster_Weapon(piece.getWeaponId_CS()).distance;
        }
        var isEnemy = piece.getIsEnemy();
        // Team pieces attack upward and enemies downward, so the same distance reaches toward the
        // other side.
        var weaponDir = 1;
        if (isEnemy)
        {
            weaponDir = -1;
        }

        // The attack centres weapon-distance rows away: a team piece at (2,1) with distance 3
        // centres on (2,4), an enemy at (2,6) with distance 2 on (2,4).
        Piece.GlobalGrid attackPosition = new Piece.GlobalGrid(piece.pos.x, piece.pos.y + (weaponDir * weaponDistance));
        List<Piece.GlobalGrid> attackAreaList = PieceManager.Instance.GetAttackGridList(weaponId, attackPosition);

        // Cells are sorted by row, then column, so hits resolve bottom row first and left to
        // right.
        attackAreaList.Sort(delegate (Piece.GlobalGrid a, Piece.GlobalGrid b)
        {
            if (a.y != b.y)
            {
                return a.y - b.y;
            }
            return a.x - b.x;
        });

        var attackAreaObj = new List<GameObject>();
        foreach (var grid in attackAreaList)
        {
            // Range markers stay for 0.2 scaled seconds and are destroyed before damage is
            // applied.
            GameObject attackArea = GameObject.Instantiate(areaPrefab);
            attackArea.GetComponent<Image>().sprite = Resources.Load("Tex/icon_yellowArea", typeof(Sprite)) as Sprite;
            attackArea.transform.SetParent(fieldObject.transform, false);
            attackArea.GetComponent<RectTransform>().anchoredPosition = Piece.convertGridPosition2AnchorPosition(grid);
            attackArea.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            attackAreaObj.Add(attackArea);
        }

        yield return new WaitForSeconds(0.2f);

        foreach (var obj in attackAreaObj)
        {
            Destroy(obj);
        }
        attackAreaObj.Clear();

        bool normalEffectPlayed = false;
        bool chargeSkillEffectPlayed = false;

        List<GameObject> targetCloneList = null;

        // Targets come from the opposing side's list.
        if (isEnemy)
        {
            targetCloneList = teamPieceList;
        }
        else
        {
            targetCloneList = enemyPieceList;
        }

        // A target is hit once for each listed cell that matches its position.
        foreach (var chkPos in attackAreaList)
        {
            foreach (var target in targetCloneList)
            {
                if (target == null)
                {
                    continue;
                }
                if (target.activeSelf == false)
                {
                    continue;
                }

                var targetPiece = target.GetComponent<Piece>();
                if (targetPiece == null)
                {
                    continue;
                }

                // ダメージ処理
                if (targetPiece.pos.x == chkPos.x && targetPiece.pos.y == chkPos.y)
                {
                    // 通常攻撃エフェクト
                    if (!piece.getIsFullCharge() && piece.getHp() > 0 && !normalEffectPlayed)
                    {
                        // The normal effect plays once per attack, on the first hit, and only
                        // while the attacker is alive.
                        normalEffectPlayed = true;
                        if (isEnemy)
                        {
                            PlayBattleEffect(DataManager.Instance.getMaster_Weapon(weaponId).effectEnemy, attackPosition);
                        }
                        else
                        {
                            PlayBattleEffect(DataManager.Instance.getMaster_Weapon(weaponId).effectTeam, attackPosition);
                        }
                    }

                    // チャージスキルエフェクト
                    if (piece.getIsFullCharge() && !chargeSkillEffectPlayed)
                    {
                        // The charge skill sequence runs only on the first hit: setCp(-100),
                        // voice, aura effect, one-second pause, cutin, then the weapon effect.
                        var weaponIdCS = piece.getWeaponId_CS();
                        chargeSkillEffectPlayed = true;

                        // CP消費
                        piece.setCp(-100);
                        //カットイン再生前にボイス再生
                        piece.PlayCardVoice("chargeskill");

                        // このメソッドの処理が入る前に出来てるというチャージスキルオーラエフェクト
                        PlayBattleEffect("eff_status_chargeskill", piece.pos);

                        // チャージスキルのオーラエフェクトがピッっとなるのを見てから硬直
                        yield return new WaitForSeconds(1.0f);

                        // チャージスキルカットイン
                        yield return StartCoroutine(PieceManager.Instance.PlayCutin(piece, 0, true, clone.transform.position));

                        // チャージスキル本体エフェクト
                        if (isEnemy)
                        {
                            PlayBattleEffect(DataManager.Instance.getMaster_Weapon(weaponId).effectEnemy, attackPosition);
                        }
                        else
                        {
                            PlayBattleEffect(DataManager.Instance.getMaster_Weapon(weaponId).effectTeam, attackPosition);
                        }
                    }

                    // Damage for each hit is left to the attacker's Piece.Attack, which is awaited
                    // before the next target.
                    yield return StartCoroutine(piece.Attack(clone, target, weaponId));
                }
            }
        }

        // 攻撃を受けた時の硬直
        yield return new WaitForSeconds(0.2f);

        // Status panels are refreshed once after all hits, following a short pause.
        FullUpdateAllTeamStatus();

        // Only a normal attack removes the stored weapon effect right away.
        if (!piece.getIsFullCharge())
        {
            Destroy(weaponEffect);
        }
    }
    #endregion

    #region battle effect
    /// <summary>
    /// Loads an effect prefab from Resources and spawns it at the world position of a grid cell;
    /// the folder is picked by substring, checking "killed", then "weapon", then "status".
    /// </summary>
    public void PlayBattleEffect(string effectFilename, Piece.GlobalGrid pos)
    {
        var prefab = Resources.Load("Effect/Weapon/eff_weapon_knock") as GameObject;
        // The default prefab is replaced whenever a substring matches; with no match nothing is
        // spawned below.
        if (effectFilename.Contains("killed"))
        {
            prefab = Resources.Load("Effect/Killed/" + effectFilename) as GameObject;
        }
        else if (effectFilename.Contains("weapon"))
        {
            prefab = Resources.Load("Effect/Weapon/" + effectFilename) as GameObject;
        }
        else if (effectFilename.Contains("status"))
        {
            prefab = Resources.Load("Effect/Status/" + effectFilename) as GameObject;
        }

        // Fixed offsets map grid cells to world coordinates: each cell is 1.6 units apart,
        // measured from the middle column and row.
        float centerAdjustX = 4.2f;
        float unitX = 1.6f;
        float centerAdjustY = 0.6f;
        float unitY = 1.6f;

        // Example with battleMaxX 6: column 4 gives 1.6 * (4 - 3) + 4.2 = 5.8 along x.
        Vector2 iconPosition = new Vector2(
            (unitX * (pos.x - PieceManager.Instance.battleMaxX / 2))
                + centerAdjustX,
            (unitY * (pos.y - PieceManager.Instance.battleMaxY / 2))
                + centerAdjustY);

        if (effectFilename.Contains("killed"))
        {
            GameObject killedEffect = Instantiate(
                prefab,
                iconPosition,    // 無回転で初期位置
                Quaternion.identity
                ) as GameObject;
        }
        else if (effectFilename.Contains("weapon"))
        {
            // Only weapon effects are kept in the weaponEffect field; killed and status effects
            // are spawned without being stored.
            weaponEffect = Instantiate(
                prefab,
                iconPosition,    // 無回転で初期位置
                Quaternion.identity
                ) as GameObject;
        }
        else if (effectFilename.Contains("status"))
        {
            GameObject statusEffect = Instantiate(
                prefab,
                iconPosition,    // 無回転で初期位置
                Quaternion.identity
                ) as GameObject;
        }
    }

    /// <summary>
    /// Returns the first hidden team piece that still has HP, in list order, or null; hidden pieces
    /// at 0 HP are skipped.
    /// </summary>
    private GameObject FindSubMember()
    {
        GameObject ret = null;
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == true)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() <= 0)
            {
                continue;
            }
            ret = obj;
            break;
        }
        return ret;
    }

    /// <summary>
    /// True when no active enemy has HP above zero, which includes an empty list.
    /// </summary>
    private bool checkWin()
    {
        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when no active team piece has HP above zero; dead team pieces are hidden in BattleJudge
    /// and so are skipped here.
    /// </summary>
    private bool checkLose()
    {
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// はんていマン
    /// 毎回回して全滅を判定する必要は無い
    /// 戦闘が激しくなる場合は 味方死亡処理でゲームオーバー　敵死亡処理 で0体 の判定を入れるとかがいいか
    /// </summary>
    /// <returns></returns>
    private IEnumerator BattleJudge()
    {
        // Resolves deaths on both sides and then decides whether the wave is won or lost, leaving
        // nextPhase untouched when neither holds.
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            // A fallen team piece is hidden with its status panel after its effect and voice, and
            // a living bench member takes over the same cell.
            if (piece.getHp() <= 0)
            {
                string killedEffectName = "eff_killed_appear_team";
                PlayBattleEffect(killedEffectName, piece.pos);
                piece.PlayCardVoice("killed");
                yield return new WaitForSeconds(1.0f);
                obj.SetActive(false);
                piece.pieceStatus.gameObject.SetActive(false);

                GameObject swapObj = FindSubMember();
                if (swapObj != null)
                {
                    Piece swapPiece = swapObj.GetComponent<Piece>();
                    // The substitute gets a new position object at the fallen piece's cell.
                    swapPiece.pos = new Piece.GlobalGrid(piece.pos.x, piece.pos.y);
                    swapObj.gameObject.SetActive(true);
                    swapPiece.pieceStatus.gameObject.SetActive(true);

                    StartCoroutine(swapPiece.setIcon());
                }
                // dead() runs after the swap so the substitute is placed before the fallen piece's
                // state changes.
                piece.dead();

                yield return new WaitForSeconds(1.0f);
            }
        }

        foreach (var obj in enemyPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }

            // Dead enemies get their effect and dead() but are not hidden here.
            if (piece.getHp() <= 0)
            {
                string killedEffectName = "eff_killed_appear_enemy";
                PlayBattleEffect(killedEffectName, piece.pos);
                piece.dead();
                yield return new WaitForSeconds(1.0f);
            }
        }

        // A wave win is checked first, so when both sides are wiped out at once the wave counts as
        // won.
        if (checkWin())
        {
            nextPhase = BattleInfo.ProcessPhase.WaveWin;
        }
        else if (checkLose())
        {
            nextPhase = BattleInfo.ProcessPhase.Lose;
        }

        yield return null;
    }

    /// <summary>
    /// Returns the front line row as a float in the range 1 to battleMaxY; on the enemy turn it
    /// follows the team, otherwise the enemies.
    /// </summary>
    public float CalcFrontLine(bool isEnemyTurn)
    {
        float ret = 0f;

        // 味方のターンならいちばん手前にいる敵に位置を合わせる
        if (isEnemyTurn)
        {
            // Enemy turn: the line sits one row above the furthest-forward living team piece.
            // Example: a team piece at row 3 gives 3 + 1 = 4.
            int maxY = 0;
            foreach (var obj in teamPieceList)
            {
                if (obj == null)
                {
                    continue;
                }
                if (obj.activeSelf == false)
                {
                    continue;
                }

                var piece = obj.GetComponent<Piece>();
                if (piece == null)
                {
                    continue;
                }
                if (piece.getHp() <= 0)
                {
                    continue;
                }

                if (piece.pos.y > maxY)
                {
                    maxY = piece.pos.y;
                }
            }
            ret = maxY;
        }
        else
        {
            // Player turn: the line sits at the nearest living enemy's row. Example with 8 rows
            // and the nearest enemy at row 5: 5 - 1 + 1 = 5; with no living enemy, 7 - 1 + 1 = 7.
            int minY = PieceManager.Instance.battleMaxY-1;
            foreach (var obj in enemyPieceList)
            {
                if (obj == null)
                {
                    continue;
                }
                if (obj.activeSelf == false)
                {
                    continue;
                }

                var piece = obj.GetComponent<Piece>();
                if (piece == null)
                {
                    continue;
                }
                if (piece.getHp() <= 0)
                {
                    continue;
                }

                if (piece.pos.y < minY)
                {
                    minY = piece.pos.y;
                }
            }

            ret = minY - 1;
        }

        ret++;

        // The result is clamped so at least one row stays on the team side and the line never
        // passes battleMaxY.
        ret = Mathf.Min(PieceManager.Instance.battleMaxY, Mathf.Max(1, ret));

        return ret;
    }

    /// <summary>
    /// Rebuilds every grid marker from scratch for the current front line, one per cell, replacing
    /// the previous set.
    /// </summary>
    public void ResetFieldMarker()
    {
        foreach (var obj in fieldMarkerList)
        {
            Destroy(obj);
        }
        fieldMarkerList.Clear();

        Vector2 field_lowerLeft = PieceManager.Instance.getPosition_LowerLeft();
        Transform fieldsParent = fieldObject.transform.FindChild("Fields");
        for (int x = 0; x < PieceManager.Instance.battleMaxX; x++)
        {
            for (int y = 0; y < PieceManager.Instance.battleMaxY; y++)
            {
                GameObject prefabObj;
                // Rows at or above the front line get the enemy marker: with the line at 4 and 8
                // rows, rows 4 to 7 are enemy cells and 0 to 3 team cells.
                if (PieceManager.Instance.frontLine <= y)
                {
                    prefabObj = iconPrefab_field_enemy;
                }
                else
                {
                    prefabObj = iconPrefab_field_team;
                }

                // Cells are laid out from the field's lower-left corner, grid_size apart.
                Vector2 fieldPos = new Vector3(x * PieceManager.Instance.grid_size + field_lowerLeft.x, y * PieceManager.Instance.grid_size + field_lowerLeft.y);
                GameObject _placed = GameObject.Instantiate(prefabObj, (Vector3)fieldPos, Quaternion.identity);
                _placed.name = string.Format("field_{0}_{1}", x, y);
                _placed.transform.SetParent(fieldsParent, false);
                fieldMarkerList.Add(_placed);
            }
        }
    }

    /// <summary>
    /// Returns the highest row among living active team pieces, or -1 when there are none.
    /// </summary>
    private float GetYMax_Team()
    {
        float maxY = -1f;
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() <= 0)
            {
                continue;
            }
            if (maxY < piece.pos.y)
            {
                maxY = piece.pos.y;
            }
        }
        return maxY;
    }

    private Piece GetYMax_TeamOrderN()
    {
        float maxY = -1f;
        Piece ret = null;
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.activeSelf == false)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            if (piece.getHp() <= 0)
            {
                continue;
            }
            if (maxY < piece.pos.y)
            {
                maxY = piece.pos.y;
            }
        }
        return ret;
    }
    #endregion

    #region for UI display
    public void OnClickOpenBattleStatus(Piece piece)
    {
        battleStatusManager.Open(piece);
    }

    /// <summary>
    /// Handles the continue button: with either kind of stone in stock it asks the server to
    /// continue, otherwise it opens the stone shop.
    /// </summary>
    public void OnClickContinue()
    {
        if (battleGameOverTapOnce)
        {
            return;
        }
        battleGameOverTapOnce = true;

        // Stone counts are read from local data; the server still decides in Connect_Continue
        // whether the continue is allowed.
        if (DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN > 0
            || DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN > 0)
        {
            StartCoroutine(Connect_Continue());
        }
        else
        {
            // The tap guard is cleared at once so the player can try again after buying.
            DataManager.Instance.ShowBuyStoneObjects();
            battleGameOverTapOnce = false;
        }
    }

    #region API Connection
    /// <summary>
    /// Sends the revive request and, on success, lowers the local stone count and switches to the
    /// Continue phase; failures show a popup and keep the game-over panel open.
    /// </summary>
    public IEnumerator Connect_Continue()
    {
        int questId = DataManager.Instance.user_Quest.questId;

        bool result = false;
        bool isContinuable = false;

        bool isNeedBuyStone = false;

        List<string> errorMessages = new List<string>();

        // The callbacks only record results in local flags; they are read after APICall finishes
        // below.
        DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostBattleResurrect(questId)
            .setFuncError((www, errorCode, errorMsg) =>
            {
                errorMessages.Add("通信エラーが発生しました");
                return true;
            })
        .setFuncSuccess((json) =>
        {
            // A reply without "result" is treated as a communication error.
            if (json["result"] == null)
            {
                errorMessages.Add("通信エラーが発生しました");
                return true;
            }
            if (!json["result"].AsBool)
            {
                // An error message containing the word for "shortage" triggers the stone shop
                // after the failure popup.
                if (json["errorMessage"].Value.Contains("不足"))
                {
                    isNeedBuyStone = true;
                }
                errorMessages.Add(json["errorMessage"].Value);
                return true;
            }
            result = true;

            // isContinuable stays false when the reply omits it, so a successful reply without the
            // field leads to the cannot-continue popup.
            if (json["isContinuable"] != null)
            {
                isContinuable = json["isContinuable"].AsBool;
                return true;
            }

            return true;
        }));
        yield return StartCoroutine(DataManager.Instance.APICall());

        // On failure the tap guard is cleared so the player can press continue again.
        if (!result)
        {
            var popup = PopupWindowManager.CreateWindow();
            popup.AddMessage("コンティニューに失敗しました");

            foreach (var errMsg in errorMessages)
            {
                popup.AddMessage(errMsg);
            }
            popup.AddButton("CLOSE", null);
            popup.Show();
            battleGameOverTapOnce = false;

            if (isNeedBuyStone)
            {
                // ストーンをすぐ買わせる
                DataManager.Instance.ShowBuyStoneObjects();
            }
        }
        else
        {
            if (isContinuable)
            {
                // 現在どちらのストーンを持っているかによって、次回使用するストーンの種類が変わる
                if (DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN > 0)
                {
                    // Paid stones are counted down before free ones, matching one stone per
                    // continue.
                    DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN--;
                }
                else if (DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN > 0)
                {
                    DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN--;
                }

                // Setting Continue and hiding the panel releases Phase_Lose's wait loop, and
                // Phase_Lose keeps this nextPhase.
                nextPhase = BattleInfo.ProcessPhase.Continue;
                battleGameOver.gameObject.SetActive(false);
            }
            else
            {
                // When the server says no more continues are allowed, closing the popup gives up
                // the battle through OnClickGameOver.
                var popup = PopupWindowManager.CreateWindow();
                popup.AddMessage("これ以上コンティニューすることはできません。");
                popup.AddButton("CLOSE", (String val) =>
                {
                    OnClickGameOver();
                });
                popup.Show();
            }
        }
    }

    //バトルを諦める場合
    public void OnClickGameOver()
    {
        // While tutorialProgress is 5 or less, giving up retries the battle through Continue
        // without calling the server.
        if (DataManager.Instance.tutorialProgress <= 5)
        {
            nextPhase = BattleInfo.ProcessPhase.Continue;
            battleGameOver.SetActive(false);
            return;
        }

        // Otherwise the give-up request is sent and the scene changes when it finishes.
        StartCoroutine(Connect_BattleFailed());
    }

    /** バトルを諦める クエストを強制終了させる。 */
    public IEnumerator Connect_BattleFailed()
    {
        int questId = DataManager.Instance.user_Quest.questId;

        // Both callbacks return true for every reply, so the player is sent home whatever the
        // server answers.
        DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostBattleGiveup(questId)

        .setFuncError(
                    (www, errorCode, errorMsg) =>
                    {
                        // NOTE：通信エラーでもゲーム画面に戻してしまう
                        return true;
                    }
            )
        .setFuncSuccess((json) =>
        {
            if (json["result"] == null)
            {
                // NOTE：通信エラーでもゲーム画面に戻してしまう
                return true;
            }
            if (!json["result"].AsBool)
            {
                return true;
            }

            return true;
        }));
        yield return StartCoroutine(DataManager.Instance.APICall());

        // Normal speed is restored before loading Home so the timeScale does not carry over into
        // the new scene.
        _setGameSpeed(false);
        battleGameOver.SetActive(false);
        SceneManager.LoadScene("Home");
        nextPhase = BattleInfo.ProcessPhase.Exit;
    }
    #endregion

    /// <summary>
    /// チームメンバー全員をHP・AP・STを最大に回復します
    /// </summary>
    private void FullRecoverAllTeam()
    {
        // Restores every team piece in the list, hidden or not, through FullRecoverMySelf.
        foreach (var obj in teamPieceList)
        {
            if (obj == null)
            {
                continue;
            }

            var piece = obj.GetComponent<Piece>();
            if (piece == null)
            {
                continue;
            }
            piece.FullRecoverMySelf();
        }
    }

    /// <summary>
    /// 全てのチームステータス画面を更新
    /// </summary>
    private void FullUpdateAllTeamStatus()
    {
        // Refreshes every status panel from its piece's current values.
        foreach (var obj in teamStatusList)
        {
            if (obj == null)
            {
                continue;
            }

            var pieceStatus = obj.GetComponent<PieceStatusManager>();
            if (pieceStatus == null)
            {
                continue;
            }
            pieceStatus.updateStatus();
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
        BGMManager.Instance.Stop();
    }

    /// <summary>
    /// Cycles the speed 1, 2, 3, 1: (1 % 3) + 1 = 2 and (3 % 3) + 1 = 1.
    /// </summary>
    public void OnClickBattleSpeedChange()
    {
        int nextBattleSpeed = (battleInfo.gameSpeed % 3) + 1;
        ChangeBattleSpeed(nextBattleSpeed);
    }

    /// <summary>
    /// Applies a battle speed: stores it in battleInfo and DataManager, updates the button icon,
    /// saves it to config, and reapplies timeScale with the last hi-speed setting.
    /// </summary>
    private void ChangeBattleSpeed(int value)
    {
        battleInfo.gameSpeed = value;
        DataManager.Instance.battleSpeed = value;
        // The icon resource name ends with the speed number, icon_battle_ff_1 to icon_battle_ff_3.
        battleSpeedButton.GetComponent<Image>().sprite = Resources.Load("Battle/icon_battle_ff_" + battleInfo.gameSpeed, typeof(Sprite)) as Sprite;
        ConfigModule.set("battleSpeed", string.Format("{0}",value));
        ConfigModule.save();
        _setGameSpeed();
    }
    /// <summary>
    /// Reapplies timeScale without changing whether the current phase allows high speed.
    /// </summary>
    private void _setGameSpeed() {
        _setGameSpeed(_enable_hispeed);
    }
    /// <summary>
    /// Last hi-speed setting asked for by a phase; it is stored even while battleInfo is null.
    /// </summary>
    private bool _enable_hispeed;
    /// <summary>
    /// Sets Time.timeScale to the battle speed when high speed is on, and to 1 otherwise.
    /// </summary>
    private void _setGameSpeed(bool enableHiSpeed) {
        _enable_hispeed = enableHiSpeed;
        if (battleInfo == null) {
            return;
        }
        // A gameSpeed outside 1 to 3 leaves the speed at 1.
        float speed = 1f;
        if (enableHiSpeed) {
            switch( battleInfo.gameSpeed ) { 
                case 1: speed = 1f; break;
                case 2: speed = 2f; break;
                case 3: speed = 3f; break;
            }
        }
        Time.timeScale = speed;
    }
    #endregion

    public void OnClickBattleMenu()
    {
        battleManuManager.Open();
    }

    /// <summary>
    /// Posts the quest clear and, for quests 10001 and 10002, moves tutorial progress from 1 to 2
    /// or from 4 to 5 respectively.
    /// </summary>
    public IEnumerator battleFinished()
    {
        yield return DataManager.Instance.PostBattleClear(battleInfo.questInfo.questId);

        // Tutorial progress advances only when both the quest id and the current progress match,
        // so replaying a quest does not advance it again.
        if (DataManager.Instance.tutorialProgress == 1 && battleInfo.questInfo.questId == 10001)
        {
            yield return StartCoroutine(DataManager.Instance.PostSetTutorialProgress(2));
        }
        else if (DataManager.Instance.tutorialProgress == 4 && battleInfo.questInfo.questId == 10002)
        {
            yield return StartCoroutine(DataManager.Instance.PostSetTutorialProgress(5));
        }
    }
}
