/*
 * A battle unit shown on a grid holds one card's stats (HP, CP, attack, movement, element and
 * weapon), its active statuses and how much hate it has toward each other unit. It also animates
 * its icon between grid squares. Calling pos.set marks the square changed, and Update then slides
 * the anchored position there over MOVE_ANIMATION_SEC. Assigning pos a new object places the icon
 * at once. Attack builds a damage multiplier from the charge skill, the element table, statuses on
 * both sides and counter skills. It then runs coroutines in sequence: OpenSkill at each timing,
 * the target's Damaged step, and the floating numbers from PopupNumberEffect. OpenSkill picks
 * skills from learnSkillList, which Initialize fills through updateSkillList. OpenSkill_co applies
 * a skill through statuses, HP, CP and hate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 戦闘時に画面に表示されている各キャラクターを表すクラス
/// </summary>
public class Piece : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the slide that Update plays after pos.set; once the elapsed time passes
    /// it, the icon snaps to the target.
    /// </summary>
    public const float MOVE_ANIMATION_SEC = 0.2f;

    // グリッド配置
    public GlobalGrid pos
    {
        get
        {
            // Returns the shared GlobalGrid object itself, so callers that use pos.set change this
            // piece's square in place and start the slide in Update.
            return this._pos; 
        }

        set
        {
            // Replacing the object cancels any running slide by clearing oldPosition. The new
            // object keeps its own isChanged value, and one built by the constructor has false, so
            // no slide follows.
            this._pos = value;
            this.oldPosition = null;
            // While the piece is being dragged the RectTransform is left alone; otherwise the icon
            // jumps straight to the square's anchored position.
            if (!this.isPieceMoving)
                this.GetComponent<RectTransform>().anchoredPosition = Piece.convertGridPosition2AnchorPosition(this.pos);
        }
    }
    
    /// <summary>
    /// The initializer does not move the RectTransform; only the setter and Update do.
    /// </summary>
    private Piece.GlobalGrid _pos = new Piece.GlobalGrid(0, 0);

    /// <summary>
    /// Anchored position the current slide ends at; Update sets it when it sees pos.isChanged.
    /// </summary>
    public Vector2 newPosition = new Vector2();

    /// <summary>
    /// Seconds since the current slide began; reset to 0 each time a slide starts.
    /// </summary>
    public float moveElapsedTime;

    /// <summary>
    /// Anchored position the current slide started from; null means no slide is running, and Update
    /// tests it before tweening.
    /// </summary>
    public Vector2? oldPosition = null;

    /// <summary>
    /// Copied from the party member in Initialize; always false for enemies.
    /// </summary>
    public bool isLeader;

    /// <summary>
    /// A support piece gets the support player's icon and voice, and setCp holds its CP at 0 unless
    /// isFriend is also set.
    /// </summary>
    public bool isSupport;

    /// <summary>
    /// In this class its only effect is to let a support piece gain CP in setCp.
    /// </summary>
    public bool isFriend;

    // このキャラがenemyTeamに属しているかどうかを表すbool型
    public bool isEnemy;

    // 移動中かどうか
    public bool isPieceMoving;

    // CP最大かどうか
    public bool isFullCharge;

    // 出現後かどうか
    public bool isAppear;

    // 初期位置バックアップ
    private Piece.GlobalGrid backupPos;

    // 識別用Id。
    protected int memberId;

    // 所持しているCardのId。
    private int cardId;

    // 所持しているCardのLevel。
    private int cardLv;

    // 所持しているCardのSkillのLevel。
    private int cardSkillLv;

    // 所持しているCardのWeaponのLevel。
    private int cardWeaponLv;

    /// <summary>
    /// For party members it comes from the member data; for enemies calcLimitBreakLvByCardLv
    /// derives it from the level. isSkillEnabled lets a party member use skill slots up to this
    /// value plus one.
    /// </summary>
    private int cardLimitBreakLv;

    // Characterの名前。
    protected string charaName;

    // Characterの体力(現在)。判定用。
    private int hp;

    // Characterの体力(最大)。判定用。
    private int maxHp;

    /// <summary>
    /// Charge points, kept within 0..100 by setCp; getIsOpenableChargeSkill requires 100, and
    /// Update shows cp/100 on cpSlider.
    /// </summary>
    private int cp;

    // Characterの移動力。
    private int? sp;

    // Characterの攻撃力。
    protected int? atk;

    // Cardが装備しているWeaponのId
    protected int? weaponId;

    // Cardがチャージアタック状態のときに装備しているWeaponのId
    protected int? weaponId_CS;

    /// <summary>
    /// Filled lazily from the card master by getElementId; Attack uses the defender's value as an
    /// index into the attacker's element multiplier table.
    /// </summary>
    protected int? elementId;

    /// <summary>
    /// Icon size taken from the card master's iconSizeX and iconSizeY in Initialize.
    /// </summary>
    private Vector2 size;

    // ダメージポップアップ
    public Text damageText;

    /// <summary>
    /// Set each frame to hp/maxHp.
    /// </summary>
    public Slider hpSlider;

    /// <summary>
    /// Set each frame to cp/100.
    /// </summary>
    public Slider cpSlider;

    /// <summary>
    /// Limits each attack to one voice line, either skill or attack. OpenSkill sets it and
    /// ResetAttackVoiceFlag clears it, so until that reset no further skill or attack voice plays
    /// for this piece.
    /// </summary>
    private bool isPlayedVoiceInMyAttack = false;

    /// <summary>
    /// Hit effect loaded in Start; PopupNumberEffect creates a copy only for plain damage.
    /// </summary>
    private GameObject damageEffectPrefab;

    private GameObject damageEffect;

    /// <summary>
    /// Refreshed by setStatusFlag on every add or remove; it may be null, in which case the refresh
    /// is skipped.
    /// </summary>
    public PieceStatusManager pieceStatus;

    /// <summary>
    /// Written by checkIsOpenableSkill, which OpenSkill runs just before reading it.
    /// </summary>
    private bool isOpenableSkill;

    private bool isImageLoaded = false;

    /// <summary>
    /// Ids of statuses whose master row has noDrag == 1. The list is built on the first
    /// getIsDraggable call of any piece and shared by all pieces afterwards.
    /// </summary>
    private static List<int> _noDraggable = null;

    /// <summary>
    /// Ids of statuses with noAttack == 1, built on the first getIsAttackable call and shared by
    /// all pieces.
    /// </summary>
    private static List<int> _noAttackable = null;

    /// <summary>
    /// Maps another piece's memberId to the hate accumulated toward it; an id with no entry reads
    /// as 0.
    /// </summary>
    private Dictionary<int, int> hate = new Dictionary<int, int>();

    // Buff
    private Dictionary<int, Piece.Buff> buff = new Dictionary<int, Piece.Buff>();

    /// <summary>
    /// Last member id handed out, shared by all pieces in the process.
    /// </summary>
    private static int _memberIdAI = 0;

    /// <summary>
    /// Ids of the skills this piece may use, in card slot order; updateSkillList rebuilds it, and
    /// OpenSkill, Attack and getMoveArea read it.
    /// </summary>
    public List<int> learnSkillList = new List<int>();

    protected static int getNewMemberId()
    {
        // The counter is incremented before it is returned, so after a reset the first id issued
        // is 1.
        Piece._memberIdAI += 1;
        return Piece._memberIdAI;
    }

    public static void resetNewMemberId()
    {
        Piece._memberIdAI = 0;
    }

    public static int _nowMemberId()
    {
        // Returns the last id issued, or 0 if none has been issued since the reset, without
        // advancing the counter.
        return Piece._memberIdAI;
    }

    public static Vector2 convertGridPosition2AnchorPosition(GlobalGrid pos)
    {
        // Adds whole squares to the lower-left reference with no half-square offset. For example,
        // with lower-left (-300,-400) and grid_size 100, square (2,3) maps to (-100,-100).
        PieceManager pieceManager = PieceManager.Instance;
        Vector2 position_LowerLeft = pieceManager.getPosition_LowerLeft();
        return new Vector2(position_LowerLeft.x + pos.x * pieceManager.grid_size, position_LowerLeft.y + pos.y * pieceManager.grid_size);
    }

    // Use this for initialization
    private void Start()
    {
        // Loaded once per piece when Unity first runs Start.
        this.damageEffectPrefab = (Resources.Load("Effect/Weapon/eff_weapon_knock") as GameObject);
        this.hate.Clear();
        // The id is issued in Start, not in Initialize, so getMemberId returns 0 until Start has
        // run.
        this.memberId = Piece.getNewMemberId();
    }

    private void Update()
    {
        // Set Current HP
        float value_Hp = (float) this.hp / this.maxHp;
        // Uses the raw hp field; setHp keeps it within 0..maxHp.
        this.hpSlider.GetComponent<Slider>().value = value_Hp;

        // Set Current CP 0～1
        float value_Cp = this.cp / 100f;
        this.cpSlider.GetComponent<Slider>().value = value_Cp;

        // While the piece is dragged, any slide is frozen and a pending isChanged stays set, so
        // the move animates once dragging ends.
        if (this.isPieceMoving)
        {
        }
        else
        {
            if (this.oldPosition != null)
            {
                this.moveElapsedTime += Time.deltaTime;
                RectTransform component_RectTransform = this.GetComponent<RectTransform>();
                // Past the duration the icon lands exactly on newPosition and the slide ends by
                // clearing oldPosition.
                if (this.moveElapsedTime > Piece.MOVE_ANIMATION_SEC)
                {
                    component_RectTransform.anchoredPosition = this.newPosition;
                    this.oldPosition = null;
                }
                else
                {
                    // e runs from 0 to 1 and SmoothStep eases in and out; at 0.1 s of 0.2 s, e is
                    // 0.5 and the icon sits halfway.
                    float e = Mathf.Min(1f, this.moveElapsedTime / Piece.MOVE_ANIMATION_SEC);
                    float x = ((Vector2) this.oldPosition).x;
                    float y = ((Vector2) this.oldPosition).y;
                    component_RectTransform.anchoredPosition = new Vector2(Mathf.SmoothStep(x, this.newPosition.x, e), Mathf.SmoothStep(y, this.newPosition.y, e));
                }
            }

            // This runs after the tween step, so a new move starts from wherever the icon is on
            // screen, even mid-slide. Clearing isChanged makes each set start exactly one slide.
            if (this.pos.isChanged)
            {
                this.oldPosition = this.GetComponent<RectTransform>().anchoredPosition;
                this.newPosition = Piece.convertGridPosition2AnchorPosition(this.pos);
                this.moveElapsedTime = 0f;
                this.pos.isChanged = false;
            }
        }
    }

    public void BackupPosition()
    {
        // Stores a copy of the coordinates, because pos.set would otherwise change the backup too.
        this.backupPos = new GlobalGrid(this.pos.x, this.pos.y);
    }

    public void RollbackPosition()
    {
        // Without a backup, or when the backup was already used, nothing happens.
        if (this.backupPos == null)
        {
            return;
        }

        // Restores through set, so Update animates the move back; clearing the backup makes a
        // second call do nothing until BackupPosition runs again.
        this.pos.set(this.backupPos.x, this.backupPos.y);
        this.backupPos = null;
    }

    public IEnumerator setIcon()
    {
        // Falls back to icon_none when the card is missing; otherwise the name is built from the
        // card's filename.
        string imageName = "icon_none";
        Master_Card card = DataManager.Instance.getMaster_Card(cardId);
        if (card != null)
        {
            imageName = "icon_" + card.filename;
            // This chain is read for every piece whose card exists, so the quest's support player
            // must be set before any icon loads.
            int supportBodyType = PieceManager.Instance.battleManager.battleInfo.questInfo.supportPlayer.bodyType;
            if (cardId == CSDEF.PLAYER_CARD1_ID && this.getIsSupport())
            {
                imageName = "icon_player01_bodytype" + supportBodyType;
            }

            // Party cards below rarity 3 use a variant image with the suffix b.
            if (card.rarity < 3 && !this.getIsEnemy())
            {
                imageName = imageName + "b";
            }
        }

        // Waits for the bundle sprite to load before setting the weapon, frame and element images
        // below.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, base.transform.FindChild("BattleIconCardImage").GetComponent<Image>()));
        string weaponImageName = DataManager.Instance.getMaster_Weapon(this.getWeaponId()).filename;
        base.transform.FindChild("BattleIconWeaponImage").GetComponent<Image>().sprite = (Resources.Load("Icons/Weapon/icon_weapon_" + weaponImageName, typeof(Sprite)) as Sprite);
        base.transform.FindChild("BattleIconWeaponText").GetComponent<Text>().text = string.Empty;
        if (this.isEnemy)
        {
            // The frame sprite depends on the side and the weapon filename; setIsFullCharge swaps
            // between these frames and the charged ones.
            base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite =(Resources.Load("Icons/icon_waku_enemy_" + weaponImageName, typeof(Sprite)) as Sprite);
        }
        else
        {
            base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = (Resources.Load("Icons/icon_waku_team_" + weaponImageName, typeof(Sprite)) as Sprite);
        }

        string elementImageName = DataManager.Instance.getMaster_Element(this.getElementId()).filename;
        base.transform.FindChild("BattleIconElementImage").GetComponent<Image>().sprite = (Resources.Load("Icons/Element/icon_element_" + elementImageName, typeof(Sprite)) as Sprite);
    }

    public void Initialize(User_Quest.PartyMember member)
    {
        // Party members start with full HP and 0 CP. atk and sp stay null so that getAtk and getSp
        // fill them from the card level on first use.
        this.isEnemy = false;
        this.isLeader = member.isLeader;
        this.isSupport = member.isSupport;
        this.isFriend = member.isFriend;
        this.cardId = member.cardId;
        this.cardLv = member.lv;
        this.cardSkillLv = member.skillLv;
        this.cardWeaponLv = member.weaponLv;
        this.cardLimitBreakLv = member.limitBreakLv;
        this.maxHp = DataManager.Instance.getCardHp(this.cardId, this.cardLv);
        this.hp = this.maxHp;
        this.cp = 0;
        this.size = new Vector2(DataManager.Instance.getMaster_Card(this.cardId).iconSizeX, DataManager.Instance.getMaster_Card(this.cardId).iconSizeY);
        // The skill list is built before the icon coroutine starts; both read cardId set above.
        this.updateSkillList();
        base.StartCoroutine(this.setIcon());
    }

    public void Initialize(User_Quest.Phase.Enemy enemy)
    {
        // Enemies use the card level as their skill and weapon level as well.
        this.isEnemy = true;
        this.isLeader = false;
        this.isSupport = false;
        this.isFriend = false;
        this.cardId = enemy.cardId;
        this.cardLv = enemy.lv;
        this.cardSkillLv = enemy.lv;
        this.cardWeaponLv = enemy.lv;
        // Must come after cardId and cardLv are set, since it reads both.
        this.cardLimitBreakLv = this.calcLimitBreakLvByCardLv();
        // Quest data can override HP and attack; a value of 0 or less falls back to the card's
        // value at this level (attack through getAtk's lazy lookup).
        if (enemy.hp > 0)
        {
            this.maxHp = enemy.hp;
        }
        else
        {
            this.maxHp = DataManager.Instance.getCardHp(this.cardId, this.cardLv);
        }

        this.hp = this.maxHp;
        this.cp = 0;
        if (enemy.atk > 0)
        {
            this.atk = enemy.atk;
        }

        this.size = new Vector2(DataManager.Instance.getMaster_Card(this.cardId).iconSizeX, DataManager.Instance.getMaster_Card(this.cardId).iconSizeY);
        // Runs after isEnemy and cardLv are set, because isSkillEnabled uses level thresholds for
        // enemies.
        this.updateSkillList();
        base.StartCoroutine(this.setIcon());
    }

    public void updateSkillList()
    {
        // Cleared first, so a missing card leaves the piece with no skills.
        this.learnSkillList.Clear();
        Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
        if (card == null)
        {
            return;
        }

        for (int i = 0; i < card.skillId.Length; i++)
        {
            // Empty slots hold 0 and are skipped; the slot index i is the order number passed to
            // isSkillEnabled.
            if (card.skillId[i] == 0)
                continue;

            if (this.isSkillEnabled(i))
            {
                this.learnSkillList.Add(card.skillId[i]);
            }
        }
    }

    public int getMemberId()
    {
        return this.memberId;
    }

    // ステータス自動回復の条件判定
    public void StatusAutoRecoveryCheck()
    {
    }

    public bool getIsDraggable()
    {
        // A piece with no HP left can never be dragged.
        if (this.getHp() <= 0)
        {
            return false;
        }

        // Built once from the master table and reused by every piece on later calls.
        if ( _noDraggable == null)
        {
            _noDraggable = new List<int>();
            foreach( Master_Status m in DataManager.Instance.master_Status)
            {
                if ( m.noDrag == 1)
                {
                    _noDraggable.Add(m.statusId);
                }
            }
        }

        // Any one noDrag status blocks dragging.
        foreach(int statusId in _noDraggable)
        {
            if (this.getStatusFlag(statusId))
            {
                return false;
            }
        }

        return true;
    }

    public bool getIsAttackable()
    {
        // Unlike getIsDraggable, this does not check HP.
        if ( _noAttackable == null)
        {
            _noAttackable = new List<int>();
            foreach( Master_Status m in DataManager.Instance.master_Status)
            {
                if ( m.noAttack == 1)
                {
                    _noAttackable.Add(m.statusId);
                }
            }
        }

        foreach(int statusId in _noAttackable)
        {
            if (this.getStatusFlag(statusId))
            {
                return false;
            }
        }

        return true;
    }

    public bool isSkillEnabled(int skillOrderN)
    {
        Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
        if (card == null)
        {
            return false;
        }

        if (card.skillId.Length < skillOrderN)
        {
            return false;
        }

        // Enemy slots open by level, with thresholds shifted by rarity: slot 1 at 30+(rarity-3)*5,
        // slot 2 at 40+…, slot 3 at 50+…; slot 0 is always open. For example, a rarity 5 enemy
        // needs 40, 50 and 60, so at level 45 it has slots 0 and 1.
        if (this.isEnemy)
        {
            Master_Card card_enemy = DataManager.Instance.getMaster_Card(this.cardId);
            int skill1EnemyLv = 30 + (card_enemy.rarity - 3) * 5;
            int skill2EnemyLv = 40 + (card_enemy.rarity - 3) * 5;
            int skill3EnemyLv = 50 + (card_enemy.rarity - 3) * 5;
            if (this.cardLv >= skill3EnemyLv && skillOrderN == 3)
            {
                return true;
            }
            else if (this.cardLv >= skill2EnemyLv && skillOrderN == 2)
            {
                return true;
            }
            else if (this.cardLv >= skill1EnemyLv && skillOrderN == 1)
            {
                return true;
            }
            else if (skillOrderN == 0)
            {
                return true;
            }

            return false;
        }
        else
        {
            // Slot n opens for party members when limit break level + 1 >= n, so level 0 allows
            // slots 0 and 1 and each further level one more slot; the test flag in DataManager
            // opens every slot.
            if (!this.isEnemy && this.cardLimitBreakLv + 1 >= skillOrderN || DataManager.Instance.enableOepnSkillTest)
            {
                return true;
            }
        }

        return false;
    }

    public int getCardId()
    {
        return this.cardId;
    }

    public void FullRecoverMySelf()
    {
        // setHp adds a change, and adding maxHp is capped at maxHp, so HP ends full from any
        // value.
        this.setHp(this.getMaxHp());
        // status reset
        foreach (Piece.Buff b in getBuffList())
        {
            setStatusFlag(b.statusId, false);
        }
    }

    public void setName(string name)
    {
        this.charaName = name;
    }

    public string getName()
    {
        // The name from the card's character master is cached on first call; setName replaces it.
        if (this.charaName == null)
        {
            Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
            Master_Chara chara = DataManager.Instance.getMaster_Chara(card.charaId);
            this.charaName = chara.name;
        }

        return this.charaName;
    }

    public int getHp()
    {
        // hp is clamped by setHp, but readers still get 0 for any negative value.
        if (this.hp < 0)
        {
            return 0;
        }

        return this.hp;
    }

    public bool getIsSupport()
    {
        return this.isSupport;
    }

    public bool getIsFriend()
    {
        return this.isFriend;
    }

    public int getCp()
    {
        return this.cp;
    }

    public void setCp(int changeCp)
    {
        // The bonus is a random 0 to 20 percent of the current CP, truncated. For example, with cp
        // 50, change +10 and Random.value 0.6, it is 6, giving 66.
        float fluctuation = this.cp * (UnityEngine.Random.value / 5f);
        // When that product is 0, for example when CP is 0, the bonus is instead 2 with about 10
        // percent chance, 1 with about 40 percent and 0 otherwise.
        if (Mathf.Abs(fluctuation) <= 0f)
        {
            float randomValue = UnityEngine.Random.Range(0f,1f);
            if (randomValue >= 0.9f)
            {
                fluctuation = 2f;
            }
            else if (randomValue >= 0.5f)
            {
                fluctuation = 1f;
            }
            else
            {
                fluctuation = 0f;
            }
        }

        // The bonus is added even when changeCp is negative.
        this.cp = this.cp + changeCp + (int) fluctuation;
        // The result is kept within 0..100.
        if (this.cp < 0)
        {
            this.cp = 0;
        }

        if (this.cp > 100)
        {
            this.cp = 100;
        }

        // Applied after clamping, so a support piece that isn't a friend stays at 0 CP.
        if (this.isSupport && !this.isFriend)
        {
            this.cp = 0;
        }
    }

    public int getHate(int targetMemberId)
    {
        // Returns 0 for a piece that has never been recorded.
        if (this.hate.ContainsKey(targetMemberId))
        {
            return this.hate[targetMemberId];
        }

        return 0;
    }

    public void setHate(int changeValue, int targetMemberId)
    {
        // Adds to the running total; a negative change lowers it, and a first entry starts at the
        // change value.
        if (this.hate.ContainsKey(targetMemberId))
        {
            this.hate[targetMemberId] += changeValue;
        }
        else
        {
            this.hate[targetMemberId] = changeValue;
        }
    }

    public int getSp()
    {
        // Cached on first call from the card's SP at its level.
        if (!this.sp.HasValue)
        {
            this.sp = DataManager.Instance.getCardSp(this.cardId, this.cardLv);
        }

        return this.sp ?? 0;
    }

    public UnityEngine.Vector2 getMoveArea()
    {
        // Not cached: the card's SP is read on each call and every learned skill's addSp_h and
        // addSp_v are added. For example, SP 2 and one skill with (1,0) give (3,2).
        int cardSP = DataManager.Instance.getCardSp(this.cardId, this.cardLv);
        Vector2 area = new Vector2(cardSP, cardSP);
        foreach (int skillId in this.learnSkillList)
        {
            Master_Skill skill = DataManager.Instance.getMaster_Skill(skillId);
            // Skills missing from the master table add nothing.
            if (skill == null)
            {
                continue;
            }

            area += new Vector2(skill.addSp_h, skill.addSp_v);
        }

        return area;
    }

    public int getMaxHp()
    {
        return this.maxHp;
    }

    public int getAtk()
    {
        // Enemy Initialize may already have set this from quest data; otherwise it is read from
        // the card at its level and cached.
        if (!this.atk.HasValue)
        {
            this.atk = DataManager.Instance.getCardAtk(this.cardId, this.cardLv);
        }

        return this.atk ?? 0;
    }

    public Vector2 getSize()
    {
        return this.size;
    }

    public int getCardLv()
    {
        return this.cardLv;
    }

    public int getCardSkillLv()
    {
        return this.cardSkillLv;
    }

    public int getCardWeaponLv()
    {
        return this.cardWeaponLv;
    }

    public int getCardLimitBreakLv()
    {
        return this.cardLimitBreakLv;
    }

    public bool getIsEnemy()
    {
        return this.isEnemy;
    }

    public int getWeaponId()
    {
        // Cached from the card master on first call; the card must exist.
        if (this.weaponId == null)
        {
            Master_Card m = DataManager.Instance.getMaster_Card(this.cardId);
            this.weaponId = m.weaponId;
        }

        return (int) this.weaponId;
    }

    public int getWeaponId_CS()
    {
        // Weapon used during a charge attack, cached like getWeaponId.
        if (this.weaponId_CS == null)
        {
            Master_Card m = DataManager.Instance.getMaster_Card(this.cardId);
            this.weaponId_CS = m.chargeSkillweaponId;
        }

        return (int) this.weaponId_CS;
    }

    // Buff

    public List<Piece.Buff> getBuffList()
    {
        // Returns a new list, so callers may add or remove statuses while iterating it.
        return this.buff.Values.ToList<Piece.Buff>();
    }

    public IEnumerator doBuffEffectable()
    {
        // Turn-end effects of every active status: each matching field pauses one second and then
        // calls Damaged with the status id. A status with several fields runs several steps.
        foreach (Piece.Buff buff in getBuffList())
        {
            Master_Status masterStatus = DataManager.Instance.getMaster_Status(buff.statusId);
            if (masterStatus.hpRecoverAdd > 0)
            {
                yield return new WaitForSeconds(1f);
                // Positive hpRecoverAdd becomes negative damage, that is healing, scaled by
                // (100+lv)/100; for example, 50 at level 20 gives -60 and heals 60.
                float statusDamage = masterStatus.hpRecoverAdd * (100f + buff.lv) / 100f * -1;
                yield return StartCoroutine(Damaged((int) statusDamage, CSDEF.TIMING_TURNEND, buff.statusId));
            }

            if (masterStatus.hpRecoverAdd < 0)
            {
                yield return new WaitForSeconds(1f);
                // Negative hpRecoverAdd becomes positive damage by the same scaling; Damaged caps
                // status damage so HP stays at least 1 when it starts above 0.
                float statusDamage = masterStatus.hpRecoverAdd * (100f + buff.lv) / 100f * -1;
                yield return StartCoroutine(Damaged((int) statusDamage, CSDEF.TIMING_TURNEND, buff.statusId));
            }

            if (masterStatus.hpRecoverMult < 0)
            {
                yield return new WaitForSeconds(1f);
                // Damage is a percentage of max HP; for example, maxHp 1000, hpRecoverMult -10 and
                // level 0 deal 100.
                float statusDamage = this.getMaxHp() * masterStatus.hpRecoverMult / 100f * (100f + buff.lv) / 100f * -1;
                yield return StartCoroutine(Damaged((int) statusDamage, CSDEF.TIMING_TURNEND, buff.statusId));
            }

            if (masterStatus.cpAdd != 0)
            {
                yield return new WaitForSeconds(1f);
                // A damage value of 0 sends Damaged into its CP branch, which applies the status's
                // cpAdd and shows a CP popup.
                float statusDamage = 0;

                yield return StartCoroutine(Damaged((int) statusDamage, CSDEF.TIMING_TURNEND, buff.statusId));
            }
        }
    }

    public bool getStatusFlag(int statusId)
    {
        // A status is active exactly when its id is a key in buff, whatever its turn or level.
        return this.buff.ContainsKey(statusId);
    }

    public int getStatusLv(int statusId)
    {
        if (this.buff.ContainsKey(statusId))
        {
            return this.buff[statusId].lv;
        }

        return 0;
    }

    public int getStatusTurn(int statusId)
    {
        if (this.buff.ContainsKey(statusId))
        {
            return this.buff[statusId].turn;
        }

        return 0;
    }

    public int getElementId()
    {
        if (this.elementId == null)
        {
            Master_Card m = DataManager.Instance.getMaster_Card(this.cardId);
            this.elementId = m.elementId;
        }

        return (int) this.elementId;
    }

    public bool getIsFullCharge()
    {
        // The test flag in DataManager makes every piece count as fully charged.
        if (DataManager.Instance.enableChargeSkillTest == true)
        {
            return true;
        }

        return this.isFullCharge;
    }

    public void setIsFullCharge(bool inputIsFullCharge)
    {
        this.isFullCharge = inputIsFullCharge;
        // Shows the charged overlay and switches the frame to the side's charged frame; clearing
        // restores the weapon-based frame that setIcon sets.
        if (this.isFullCharge)
        {
            base.transform.FindChild("BattleIconChargedImage").gameObject.SetActive(true);
            if (!this.isEnemy)
            {
                base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = (Resources.Load("Icons/icon_waku_team_charged", typeof(Sprite)) as Sprite);
            }
            else
            {
                base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = (Resources.Load("Icons/icon_waku_enemy_charged", typeof(Sprite)) as Sprite);
            }
        }
        else
        {
            base.transform.FindChild("BattleIconChargedImage").gameObject.SetActive(false);

            Master_Weapon master_Weapon = DataManager.Instance.getMaster_Weapon(this.getWeaponId());
            if (!this.isEnemy)
            {
                base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite = (Resources.Load("Icons/icon_waku_team_" + master_Weapon.filename, typeof(Sprite)) as Sprite);
            }
            else
            {
                base.transform.FindChild("BattleIconWakuImage").GetComponent<Image>().sprite =(Resources.Load("Icons/icon_waku_enemy_" + master_Weapon.filename, typeof(Sprite)) as Sprite);
            }
        }
    }

    public void setHp(int changeValue)
    {
        // Takes a change, not a new value; the result is clamped to 0..maxHp. For example, hp 80
        // of 100 plus 50 gives 100, and minus 200 gives 0.
        this.hp = this.hp + changeValue;
        if (this.hp < 0)
        {
            this.hp = 0;
        }

        if (this.getHp() > this.getMaxHp())
        {
            this.hp = this.getMaxHp();
        }
    }

    public IEnumerator Attack(GameObject attackingObject, GameObject attackTarget, int attackingWeaponId)
    {
        // A fallen attacker does nothing.
        if (this.getHp() <= 0)
        {
            yield break;
        }

        // Runs the status check that later OpenSkill calls repeat.
        yield return StartCoroutine(this.checkIsOpenableSkill());

        // Cp獲得
        Piece targetPiece = attackTarget.GetComponent<Piece>();
        // The CP amounts come from the weapon used for this attack, which may differ from
        // getWeaponId during a charge attack.
        int cpByAttack = DataManager.Instance.getMaster_Weapon(attackingWeaponId).cpByAttack;
        int cpByOverkill = DataManager.Instance.getMaster_Weapon(attackingWeaponId).cpByOverkill;

        // ヘイト獲得
        targetPiece.setHate(1, attackingObject.GetComponent<Piece>().memberId);

        // Hate rises even when the target has already fallen. Against a fallen target the attacker
        // only gains the weapon's overkill CP with a BONUS popup, and the attack ends without any
        // skills or damage.
        if (targetPiece.getHp() <= 0)
        {
            this.setCp(cpByOverkill);
            int damageStatusId_null = 0;
            yield return StartCoroutine(targetPiece.PopupNumberEffect(cpByOverkill, damageStatusId_null, true));
            yield break;
        }

        // A fully charged attacker fires its after-charge-skill skill; otherwise its skills fire
        // at attack timing.
        if (this.getIsFullCharge())
        {
            yield return StartCoroutine(this.OpenSkill(CSDEF.TIMING_AFTERCHARGESKILL, attackTarget, 0));
        }
        else
        {
            yield return StartCoroutine(this.OpenSkill(CSDEF.TIMING_ATTACK, attackTarget, 0));
        }

        // 攻撃発動スキル分の攻撃力補正値
        float damageMult = 1f;

        // 攻撃者の必殺ワザ攻撃の場合
        if (this.getIsFullCharge())
        {
            Master_Card masterCard = DataManager.Instance.getMaster_Card(this.cardId);
            // Charge multiplier is chargeSkillMult * (0.5*log10(weaponLv)+1); weapon level 1 gives
            // 1.0x, 10 gives 1.5x and 100 gives 2.0x chargeSkillMult.
            damageMult = masterCard.chargeSkillMult * ( 0.5f * Mathf.Log10(this.cardWeaponLv) + 1f);
        }

        int attackingElementId = this.getElementId();
        int attackTargetElementId = targetPiece.getElementId();
        Master_Element masterElement_attack = DataManager.Instance.getMaster_Element(attackingElementId);
        // The attacker's element table holds percentages indexed by the defender's element id; for
        // example, 150 multiplies by 1.5. Ids beyond the table leave the multiplier unchanged.
        if (attackTargetElementId < masterElement_attack.mult2Element.Length)
        {
            float mult = masterElement_attack.mult2Element[attackTargetElementId] / 100f;
            damageMult = damageMult * mult;
        }
        // 攻撃側のステータス内にダメージ補正を持つものがあれば補正
        foreach (Piece.Buff buff in this.getBuffList())
        {
            Master_Status masterStatus = DataManager.Instance.getMaster_Status(buff.statusId);
            if (masterStatus == null)
                continue;

            // The status level strengthens the effect in either direction. Values below 100 are
            // divided by (100+lv)/100, so 80 at level 25 gives 0.64; values of 100 or more are
            // multiplied, so 120 at level 25 gives 1.5.
            if (this.getStatusFlag(buff.statusId) && masterStatus.damageMult != 0)
            {
                if (masterStatus.damageMult < 100)
                    damageMult = damageMult * (masterStatus.damageMult / 100f) * (100f / (100f + this.getStatusLv(buff.statusId)));
                else
                    damageMult = damageMult * (masterStatus.damageMult / 100f) * ((100f + this.getStatusLv(buff.statusId)) / 100f);
            }
        }

        // 防御側のステータス内にダメージ補正を持つものがあれば補正
        foreach (Piece.Buff buff in targetPiece.getBuffList())
        {
            Master_Status masterStatus = DataManager.Instance.getMaster_Status(buff.statusId);
            if (masterStatus == null)
                continue;

            // Defender statuses use damagedMult with the same level rule, read from the defender's
            // levels.
            if (targetPiece.getStatusFlag(buff.statusId) && masterStatus.damagedMult != 0)
            {
                if (masterStatus.damagedMult < 100)
                    damageMult = damageMult * (masterStatus.damagedMult / 100f) * (100f / (100f + targetPiece.getStatusLv(buff.statusId)));
                else
                    damageMult = damageMult * (masterStatus.damagedMult / 100f) * ((100f + targetPiece.getStatusLv(buff.statusId)) / 100f);
            }
        }

        // 特攻　＆　特防
        Debug.Log("特攻＆特防チェック開始: "+this.getName() + "の攻撃！ Lv="+this.cardLv );
        // A counter skill of the attacker matches when its antiSkillId equals any learned skill of
        // the target. Each match multiplies suisideAttackMult by that skill's mult percent, so two
        // matches of 150 give 2.25.
        bool isSuisideAttackable = false;
        bool isReducedWeaponAvailable = false;
        int reducedWeaponSkillId = 0;
        float suisideAttackMult = 1f;
        float reducedWeaponMult = 1f;

        Debug.Log("this.learnSkillList: "+ this.learnSkillList.Count);
        foreach (int skillId in this.learnSkillList)
        {
            Debug.Log("特攻スキルチェック: 自身のスキル="+DataManager.Instance.getMaster_Skill(skillId).name);
            if (skillId == 0)
                continue;

            Master_Skill attackingSkill = DataManager.Instance.getMaster_Skill(skillId);
            if (attackingSkill == null)
            {
                continue;
            }
            else
            {
                foreach (int targetSkillId in targetPiece.learnSkillList)
                {
                    if (targetSkillId == 0)
                        continue;

                    Master_Skill targetSkill = DataManager.Instance.getMaster_Skill(targetSkillId);
                    Debug.Log("attackingSkill.antiSkillId: " + DataManager.Instance.getMaster_Skill(attackingSkill.antiSkillId) + ", targetSkillId: " + DataManager.Instance.getMaster_Skill(targetSkillId).name);
                    if (attackingSkill.antiSkillId == targetSkillId)
                    {
                        isSuisideAttackable = true;
                        suisideAttackMult *= attackingSkill.mult / 100f;
                        Debug.Log("特攻...suisideAttackMult: " + suisideAttackMult);
                    }
                }
            }
        }

        // Each target skill whose reduceWeaponId equals the attacking weapon multiplies
        // reducedWeaponMult by its mult percent; the cut-in shows the last matching skill.
        foreach (int targetSkillId in targetPiece.learnSkillList)
        {
            Master_Skill targetSkill = DataManager.Instance.getMaster_Skill(targetSkillId);
            Debug.Log("武器タイプ特防チェック...attackingWeaponId: "+attackingWeaponId+", targetSkill.reduceWeaponId: "+targetSkill.reduceWeaponId);
            if (attackingWeaponId == targetSkill.reduceWeaponId)
            {
                isReducedWeaponAvailable = true;
                reducedWeaponSkillId = targetSkill.skillId;
                reducedWeaponMult *= targetSkill.mult / 100f;
            }
        }

        // Counter multipliers are applied after the status multipliers, and their cut-ins play
        // before the damage is dealt.
        if (isSuisideAttackable)
        {
            damageMult = damageMult * suisideAttackMult;
            yield return StartCoroutine(OpenSkill(CSDEF.TIMING_SUISIDEATTACK, attackTarget, 0));
        }

        if (isReducedWeaponAvailable)
        {
            Debug.Log("reducedWeaponMult: " + reducedWeaponMult);
            damageMult = damageMult * reducedWeaponMult;
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(targetPiece, reducedWeaponSkillId, false, targetPiece.gameObject.transform.localPosition));
        }

        float weaponAtkMult = DataManager.Instance.getMaster_Weapon(attackingWeaponId).atkMult;

        // Rounded up, so any fraction adds a point. For example, atk 200, damageMult 0.75 and
        // atkMult 1 give 150, and 150.2 would give 151.
        int damageValue = (int) Mathf.Ceil(this.getAtk() * damageMult * weaponAtkMult);

        // ダメージ確定後のスキル発動タイミングTIMING_DAMAGED
        if (attackTarget.GetComponent<Piece>().getHp() > 0)
        {
            // The damage is delivered through the target's OpenSkill at TIMING_DAMAGED, which
            // calls Damaged at its end. The target's anti-damage skills then aim back at the
            // attacker. Both are skipped if skills earlier in this attack already brought the
            // target to 0 HP.
            yield return
                StartCoroutine(attackTarget.GetComponent<Piece>().OpenSkill(CSDEF.TIMING_DAMAGED, attackTarget, damageValue));
            // ダメージを受けた側のスキルを発動
            yield return StartCoroutine(attackTarget.GetComponent<Piece>().OpenSkill(CSDEF.TIMING_ANTIDAMAGED, attackingObject, 0));
        }

        // Attack CP, with setCp's random bonus, comes after the damage sequence and before the
        // attacker's after-attack skills.
        this.setCp(cpByAttack);
        // オーバーキルでないなら通常のスキル発動タイミングTIMING_AFTERATTACK
        yield return StartCoroutine(OpenSkill(CSDEF.TIMING_AFTERATTACK, attackTarget, 0));
        yield return null;
    }

    public IEnumerator checkIsOpenableSkill()
    {
        // Status ids from 1 up to one less than the master table's length are tested; any active
        // status with noSkill == 1 blocks skills.
        for (int i = 1; i < DataManager.Instance.master_Status.Length; i++)
        {
            if (this.getStatusFlag(i) && DataManager.Instance.getMaster_Status(i).noSkill == 1)
            {
                // スキル発動不可のステータス
                this.isOpenableSkill = false;
                yield break;
            }
        }

        this.isOpenableSkill = true;
        yield return null;
    }

    public bool getIsOpenableChargeSkill()
    {
        // Needs a full 100 CP and no active status with noChargeSkill == 1; this is separate from
        // the isFullCharge flag.
        if (this.getCp() < 100)
        {
            return false;
        }

        foreach (Piece.Buff buff in getBuffList())
        {
            if (DataManager.Instance.getMaster_Status(buff.statusId).noChargeSkill == 1)
            {
                return false;
            }
        }

        return true;
    }

    public IEnumerator OpenSkill(int openTiming, GameObject attackTarget, int damageValue = 0)
    {
        // At most one skill fires per call. The trailing damage step runs even when statuses block
        // skills.
        int newDamageValue = damageValue;
        Piece attackTargetPiece = attackTarget.GetComponent<Piece>();
        yield return StartCoroutine(this.checkIsOpenableSkill());
        if (this.isOpenableSkill)
        {
            Master_Skill openingSkill = null;
            if (this.getIsFullCharge() && openTiming==CSDEF.TIMING_AFTERCHARGESKILL)
            {
                // A charged attack at after-charge timing always uses the card's extra charge
                // skill, with no roll.
                openingSkill = DataManager.Instance.getMaster_Skill(DataManager.Instance.getMaster_Card(this.cardId).chargeSkillAddSkillId);
            }
            else
            {
                foreach (int skillId in this.learnSkillList)
                {
                    Master_Skill masterSkill_check = DataManager.Instance.getMaster_Skill(skillId);
                    // Only skills whose master timing equals openTiming are considered.
                    if (masterSkill_check.timing != openTiming)
                    {
                        continue;
                    }
                    // skillIdをskillOrderNに変換して、GetSkillActivated実行
                    int skillOrderN = 0;
                    Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
                    for (int i = 0; i < card.skillId.Length; i++)
                    {
                        if (skillId == card.skillId[i])
                        {
                            skillOrderN = i;
                            break;
                        }
                    }
                    bool activatedCheck = this.GetSkillActivated(skillOrderN);
                    // In quest 10001, skills of every piece fire at wave 3, and those of enemies
                    // at wave 4, regardless of the roll.
                    if (PieceManager.Instance.battleManager.battleInfo.questInfo.questId == 10001)
                    {
                        int waveNo = PieceManager.Instance.battleManager.battleInfo.nowWave;
                        if (waveNo == 3)
                        {
                            activatedCheck = true;
                        }
                        else if ( waveNo == 4 && this.isEnemy == true)
                        {
                            activatedCheck = true;
                        }
                    }
                    // Every skill that passes overwrites the previous choice, so the last passing
                    // skill in list order is used.
                    if (activatedCheck)
                    {
                        openingSkill = DataManager.Instance.getMaster_Skill(skillId);
                    }
                }
            }

            // スキルの効果範囲を調べる
            if (openingSkill != null)
            {
                if (openingSkill.skillId > 0)
                {
                    // The skill voice plays once per attack and never during a charge attack.
                    if (!this.isPlayedVoiceInMyAttack && !this.getIsFullCharge())
                    {
                        this.PlayCardVoice("skill");
                        this.isPlayedVoiceInMyAttack = true;
                    }

                    // The target flags are independent, so one skill can hit the caster, the enemy
                    // target and allies in turn.
                    if (openingSkill.targetSelf != 0)
                    {
                        yield return StartCoroutine(this.OpenSkill_co(openingSkill, base.gameObject, openTiming));
                    }

                    if (openingSkill.targetEnemy != 0)
                    {
                        yield return StartCoroutine(this.OpenSkill_co(openingSkill, attackTarget, openTiming));
                    }

                    // Allies are the caster's own side list, skipping destroyed or inactive
                    // objects, objects without a Piece, and the caster itself.
                    if (openingSkill.targetMyTeam != 0)
                    {
                        List<GameObject> targetPieces;
                        if (this.isEnemy == true)
                        {
                            targetPieces = PieceManager.Instance.battleManager.enemyPieceList;
                        }
                        else
                        {
                            targetPieces = PieceManager.Instance.battleManager.teamPieceList;
                        }

                        foreach (GameObject target in targetPieces)
                        {
                            if (target == null)
                                continue;

                            if (!target.activeSelf)
                                continue;

                            Piece targetPiece = target.GetComponent<Piece>();
                            if (targetPiece == null)
                                continue;

                            if (targetPiece == this)
                                continue;

                            int distance = openingSkill.distance;

                            // The area's centre is shifted distance squares along +y from the
                            // caster, whichever side it is on, before the range check against each
                            // ally's square.
                            Piece.GlobalGrid weaponGridFormation = new GlobalGrid( this.pos.x, this.pos.y );
                            weaponGridFormation.y += distance;

                            Piece.GlobalGrid singleTargetFormation = new GlobalGrid( targetPiece.pos.x, targetPiece.pos.y);

                            int rangeH = openingSkill.rangeH;
                            int rangeV = openingSkill.rangeV;
                            int rangeD = openingSkill.rangeD;

                            if (PieceManager.Instance.CheckInRange(rangeH, rangeV, rangeD, weaponGridFormation, singleTargetFormation))
                            {
                                yield return StartCoroutine(this.OpenSkill_co(openingSkill, target, openTiming));
                            }
                        }
                    }

                    // Skills with a counter target also play their cut-in at the caster.
                    if (openingSkill.antiSkillId != 0)
                    {
                        yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, openingSkill.skillId, false, this.transform.localPosition));
                    }

                    // Knockback is selected by the skill filename containing knockBack. It pushes
                    // the target one square back, +y for an enemy and -y for a team piece. The
                    // result is clamped to 0..battleMaxY-1, so with battleMaxY 8 an enemy at y 7
                    // stays at 7.
                    if (openingSkill.filename.IndexOf("knockBack") != -1)
                    {
                        yield return
                            StartCoroutine(PieceManager.Instance.PlayCutin(this, openingSkill.skillId, false, attackTarget.transform.localPosition));
                        Piece.GlobalGrid targetGridPos = new GlobalGrid(attackTargetPiece.pos.x, attackTargetPiece.pos.y);
                        if (attackTargetPiece.isEnemy)
                        {
                            targetGridPos.y++;
                        }
                        else
                        {
                            targetGridPos.y--;
                        }

                        if (targetGridPos.y >= PieceManager.Instance.battleMaxY)
                        {
                            targetGridPos.y = PieceManager.Instance.battleMaxY - 1;
                        }

                        if (targetGridPos.y <= 0)
                        {
                            targetGridPos.y = 0;
                        }

                        // Uses set, so the target slides to its new square in its own Update.
                        attackTargetPiece.pos.set(targetGridPos.x, targetGridPos.y);
                    }
                }
            }
        }

        // If no skill voice has played yet in this attack, the attack voice plays at attack
        // timing.
        if (!this.isPlayedVoiceInMyAttack && openTiming == CSDEF.TIMING_ATTACK)
        {
            this.PlayCardVoice("attack");
            this.isPlayedVoiceInMyAttack = true;
        }

        // Attack passes its computed damage here. Damaged then fires this piece's damaged-timing
        // skills with 0 damage, so the nested calls do not apply damage again.
        if (newDamageValue > 0)
        {
            this.PlayCardVoice("damaged");

            // ダメージ発動(演出込)
            yield return StartCoroutine(this.Damaged(newDamageValue, CSDEF.TIMING_DAMAGED, 0));

            // 与/被ダメージ後の処理
            yield return StartCoroutine(this.OpenSkill(CSDEF.TIMING_AFTERDAMAGED, attackTarget, 0));
        }
    }

    public IEnumerator OpenSkill_co(Master_Skill masterSkill, GameObject skillTarget, int openTiming)
    {
        // Effects are applied in a fixed order: add or remove statuses, remove the caster's
        // status, then HP, CP and hate, each with its own cut-in.
        Debug.Log("OpenSkill_co! name: " + masterSkill.name + ", openTiming: " + openTiming + ", name: " + this.getName() + ", targetName: " + skillTarget.GetComponent<Piece>().getName());
        Piece targetPiece = skillTarget.GetComponent<Piece>();

        if (masterSkill.addStatusId != 0)
        {
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, masterSkill.skillId, false, skillTarget.transform.localPosition));

            // These special status ids remove statuses instead of adding one: one or all good or
            // bad statuses on the target, with 999 used as the count for all.
            if (masterSkill.addStatusId == CSDEF.STATUS_REMOVEONEGOOD)
            {
                yield return StartCoroutine(targetPiece.unsetGoodOrBadStatus(true, 1));
            }
            else if (masterSkill.addStatusId == CSDEF.STATUS_REMOVEONEBAD)
            {
                yield return StartCoroutine(targetPiece.unsetGoodOrBadStatus(false, 1));
            }
            else if (masterSkill.addStatusId == CSDEF.STATUS_REMOVEALLGOOD)
            {
                yield return StartCoroutine(targetPiece.unsetGoodOrBadStatus(true, 999));
            }
            else if (masterSkill.addStatusId == CSDEF.STATUS_REMOVEALLBAD)
            {
                yield return StartCoroutine(targetPiece.unsetGoodOrBadStatus(false, 999));
            }
            else
            {
                int inputStatusLv = 0;
                
                // A charge skill's status takes its level from the weapon level; otherwise it uses
                // the skill level.
                if (this.getIsFullCharge() && openTiming == CSDEF.TIMING_AFTERCHARGESKILL)
                {
                    inputStatusLv = this.getCardWeaponLv();
                }
                else
                {
                    inputStatusLv = this.cardSkillLv;
                }

                yield return StartCoroutine(targetPiece.setStatus(masterSkill.addStatusId, inputStatusLv));
            }

            // The named effect plays at the target's square unless the name is empty or contains
            // none; this lookup also runs for the removal ids, so they need a master row.
            string statusEffectName = DataManager.Instance.getMaster_Status(masterSkill.addStatusId).effectFilename;
            if (statusEffectName.Length > 0 && statusEffectName.Contains("none") == false)
            {
                PieceManager.Instance.PlayBattleEffect(statusEffectName, targetPiece.pos);
            }
        }

        // The check and the removal act on the caster's own statuses, while the cut-in plays at
        // the target's position.
        if (masterSkill.removeStatusId != 0 && this.getStatusFlag(masterSkill.removeStatusId) == true)
        {
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, masterSkill.skillId, false, skillTarget.GetComponent<RectTransform>().anchoredPosition));
            yield return StartCoroutine(unsetStatus(masterSkill.removeStatusId));
        }

        if (masterSkill.addHp != 0)
        {
            Debug.Log("name: " + skillTarget.GetComponent<Piece>().getName() + ", skillTarget.transform.position: " + skillTarget.transform.position);
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, masterSkill.skillId, false, skillTarget.GetComponent<RectTransform>().anchoredPosition));

            // Positive addHp heals, because it is negated into damage for Damaged. For example,
            // addHp 100 at skill level 20 gives -120, and the target gains 120 HP.
            int damageValue = -(int) (masterSkill.addHp * (1 + this.cardSkillLv / 100f));
            yield return StartCoroutine(targetPiece.Damaged(damageValue, openTiming, 0));
        }

        if (masterSkill.addCp != 0)
        {
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, masterSkill.skillId, false, skillTarget.GetComponent<RectTransform>().anchoredPosition));

            // Cp獲得
            int changeValue = (int) (masterSkill.addCp * (1 + this.cardSkillLv / 100f));
            Debug.Log("name: " + targetPiece.getName());
            targetPiece.CpChanged(changeValue);
        }

        if (masterSkill.addHate != 0)
        {
            yield return StartCoroutine(PieceManager.Instance.PlayCutin(this, masterSkill.skillId, false, skillTarget.GetComponent<RectTransform>().anchoredPosition));

            // Raises the target's hate toward the caster by addHate, unscaled.
            targetPiece.setHate(masterSkill.addHate, this.memberId);
        }
    }

    public void ResetAttackVoiceFlag()
    {
        this.isPlayedVoiceInMyAttack = false;
    }

    public void PlayCardVoice(string voiceType)
    {
        // Support pieces use the support player's chosen voice.
        if (this.isSupport)
        {
            int voiceId = PieceManager.Instance.battleManager.battleInfo.questInfo.supportPlayer.voiceId;
            DataManager.Instance.PlayCardVoice(this.cardId, voiceType, voiceId);
        }
        else
        {
            DataManager.Instance.PlayCardVoice(this.cardId, voiceType);
        }
    }

    // 与ダメージ・被ダメージ時の最終回復量・ダメージ量を算出し、HPを増減させる。
    public IEnumerator Damaged(int damageValue, int timing, int damageStatusId)
    {
        // Normal damage or healing: a positive value is subtracted from HP. Only actual damage
        // gains the owner weapon's cpByDamaged.
        if (damageStatusId == 0)
        {
            this.setHp(-damageValue);

            if (damageValue > 0)
            {
                Master_Weapon masterWeapon = DataManager.Instance.getMaster_Weapon(this.getWeaponId());
                int cpByDamaged = masterWeapon.cpByDamaged;
                this.setCp(cpByDamaged);
            }
        }
        else if (damageStatusId != 0)
        {
            // Status effects: a nonzero value changes HP, while zero applies the status's cpAdd
            // and waits for the CP popup.
            if (damageValue != 0)
            {
                int statusDamageValue = damageValue;
                // Status damage is capped to leave 1 HP; for example, hp 30 and 50 damage becomes
                // 29.
                if (this.getHp() <= statusDamageValue)
                {
                    statusDamageValue = this.getHp() - 1;
                }

                this.setHp(-statusDamageValue);
            }
            else
            {
                int cpChanged = DataManager.Instance.getMaster_Status(damageStatusId).cpAdd;
                this.setCp(cpChanged);
                yield return StartCoroutine(this.PopupNumberEffect(cpChanged, damageStatusId, true));
            }
        }

        // ダメージテキストポップアップ
        if (damageValue != 0)
        {
            // The popup is started, not awaited, so the steps below continue at once.
            StartCoroutine(CallPopup(damageValue, damageStatusId));
        }

        // Only normal damage triggers this piece's skills at the given timing; it passes 0 damage
        // so the nested OpenSkill does not deal damage again.
        if (damageValue > 0 && damageStatusId == 0)
        {
            // ダメージを受けた後のスキルを発動
            yield return StartCoroutine(this.OpenSkill(timing, base.gameObject, 0));
        }
    }

    public IEnumerator CallPopup(int damageValue, int damageStatusId)
    {
        // At battle speed 3 the caller waits only one frame; otherwise it waits for the whole
        // popup, about 1.4 seconds.
        if (DataManager.Instance.battleSpeed == 3)
        {
            StartCoroutine(PopupNumberEffect(damageValue, damageStatusId, false));
            yield return null;
        }
        else
        {
            yield return StartCoroutine(PopupNumberEffect(damageValue, damageStatusId, false));
        }
    }

    public void CpChanged(int changeValue)
    {
        // Goes through setCp, so the random bonus, the 0..100 clamp and the support rule all
        // apply.
        this.setCp(changeValue);
    }

    public void decreaseStatusTurn()
    {
        if (this.buff == null)
        {
            return;
        }

        // Every status loses one turn; setStatusTurn removes one that reaches 0, so a status with
        // 1 turn left is removed here. The copied list allows that removal during the loop.
        foreach (Piece.Buff b in getBuffList())
        {
            if (b == null)
                continue;

            setStatusTurn(b.statusId, b.turn-1);
        }
    }

    public IEnumerator setStatus(int setStatusId, int setStatusLv)
    {
        // An active status is not refreshed: applying it again keeps its old level and turns and
        // fires no skills.
        if (!this.getStatusFlag(setStatusId))
        {
            setStatusFlag(setStatusId, true);
            this.setStatusLv(setStatusId, setStatusLv);
            this.setStatusTurn(setStatusId, DataManager.Instance.getMaster_Status(setStatusId).turn);

            // A newly added status lets this piece respond with skills at TIMING_STATUSDOWN.
            yield return StartCoroutine(OpenSkill(CSDEF.TIMING_STATUSDOWN, base.gameObject, 0));
        }
    }

    public void setStatusFlag(int setStatusId, bool setBool)
    {
        // Adding creates an entry with level 0 and 0 turns, and an existing entry is kept
        // unchanged; the status UI is refreshed either way.
        if (setBool)
        {
            if (!this.buff.ContainsKey(setStatusId))
            {
                this.buff[setStatusId] = new Buff();
                this.buff[setStatusId].statusId = setStatusId;
            }
        }
        else if (!setBool)
        {
            this.buff.Remove(setStatusId);
        }
        if(this.pieceStatus != null)
        {
            this.pieceStatus.updateStatus();
        }
    }

    public void setStatusLv(int setStatusId, int setValue)
    {
        // A missing entry is created unless the level is 0, so setting level 0 never activates a
        // status.
        if (!this.buff.ContainsKey(setStatusId))
        {
            if (setValue == 0)
            {
                return;
            }

            this.buff[setStatusId] = new Buff();
            this.buff[setStatusId].statusId = setStatusId;
        }

        this.buff[setStatusId].lv = setValue;
    }

    public void setStatusTurn(int setStatusId, int setValue)
    {
        // Zero or fewer turns removes the status entirely, with the UI refresh that setStatusFlag
        // does.
        if (setValue <= 0)
        {
            setStatusFlag(setStatusId, false);
            return;
        }

        // A positive turn count on an absent id creates the entry, and so activates the status.
        if (!this.buff.ContainsKey(setStatusId))
        {
            this.buff[setStatusId] = new Buff();
            this.buff[setStatusId].statusId = setStatusId;
        }

        this.buff[setStatusId].turn = setValue;
    }

    public IEnumerator unsetStatus(int unsetStatusId)
    {
        setStatusFlag(unsetStatusId, false);

        yield return null;
    }

    public IEnumerator unsetGoodOrBadStatus(bool isRemovingGoodStatus, int removingStatusN)
    {
        // Removes up to removingStatusN statuses whose good flag matches, in the order getBuffList
        // returns them; 999 covers every matching status.
        int unsetStatusId = 0;
        int removedStatusN = 0;
        foreach (Piece.Buff buff in getBuffList())
        {
            if (removedStatusN >= removingStatusN)
                break;

            if (DataManager.Instance.getIsGoodStatus(buff.statusId) == isRemovingGoodStatus)
            {
                unsetStatusId = buff.statusId;
                yield return StartCoroutine(unsetStatus(unsetStatusId));
                removedStatusN++;
            }
        }
    }

    public void dead()
    {
        // Sets HP to 0 and hides the object; hidden pieces are skipped when OpenSkill gathers
        // allies.
        this.hp = 0;
        base.gameObject.SetActive(false);
    }

    // ダメージポップアップ
    private IEnumerator PopupNumberEffect(int damageValue, int damageStatusId, bool isOnlyCPChange)
    {
        // The text and sound follow the case: a CP bonus, a status CP change, healing, or plain
        // damage with a hit effect.
        GameObject damageEffect = null;
        this.damageText.text = string.Empty;
        // The CP-only case with no status is the overkill bonus shown by Attack.
        if (isOnlyCPChange && damageStatusId == 0)
        {
            BGMManager.Instance.PlaySE("se_damaged");
            this.damageText.color = Color.cyan;
            damageText.text += "BONUS\n" + "CP+" + damageValue;
        }
        else if (damageStatusId != 0)
        {
            // Good statuses show CP+ and bad ones CP-, both with the absolute value.
            if (DataManager.Instance.getIsGoodStatus(damageStatusId))
            {
                BGMManager.Instance.PlaySE("se_recover");
                this.damageText.color = Color.cyan;
                this.damageText.text += DataManager.Instance.getMaster_Status(damageStatusId).name + "\n" + "CP+" + Mathf.Abs(damageValue);
            }
            else
            {
                BGMManager.Instance.PlaySE("se_damaged");
                this.damageText.color = Color.yellow;
                this.damageText.text += DataManager.Instance.getMaster_Status(damageStatusId).name + "\n" + "CP-" + Mathf.Abs(damageValue);
            }
        }
        else if (damageStatusId == 0 && damageValue < 0)
        {
            // 与回復
            BGMManager.Instance.PlaySE("se_recover");
            this.damageText.color = Color.cyan;
            damageText.text += "HP+" + (-damageValue).ToString();
        }
        else
        {
            // Only plain damage creates a hit effect, parented to this piece at its centre.
            damageEffect = Instantiate(this.damageEffectPrefab, base.transform.position, Quaternion.identity);
            damageEffect.transform.SetParent(base.transform, true);
            damageEffect.transform.localPosition = new Vector3(0f, 0f, 0f);
            BGMManager.Instance.PlaySE("se_damaged");
            this.damageText.color = Color.white;
            this.damageText.text += damageValue;
        }

        int moveY = 0;
        // The text rises from 5 to 45 in nine steps of 0.02 s, then falls back to 5; the hit
        // effect is destroyed after a further 0.03 s.
        for (int y = 1; y < 10; y++)
        {
            moveY = y * 5;
            this.damageText.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, moveY, 0f);
            yield return new WaitForSeconds(0.02f);
        }

        for (int y = 1; y < 10; y++)
        {
            moveY = 50 - y * 5;
            this.damageText.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, moveY, 0f);
            yield return new WaitForSeconds(0.02f);
        }

        yield return new WaitForSeconds(0.03f);
        Destroy(damageEffect);

        // The text stays for one more second before it is cleared.
        yield return new WaitForSeconds(1f);
        this.damageText.text = string.Empty;

        yield return null;
    }

    public static Piece.GlobalGrid getGridPosition(Vector2 pointer)
    {
        PieceManager pieceManager = PieceManager.Instance;
        Vector2 position_LowerLeft = pieceManager.getPosition_LowerLeft();
        // Inverse of convertGridPosition2AnchorPosition, rounded to the nearest square; with
        // lower-left (-300,-400) and grid_size 100, (-140,-260) gives square (2,1).
        int x = Mathf.RoundToInt((pointer.x - position_LowerLeft.x) / pieceManager.grid_size);
        int y = Mathf.RoundToInt((pointer.y - position_LowerLeft.y) / pieceManager.grid_size);
        return new Piece.GlobalGrid(x, y);
    }

    public static Vector3 getGridPosition(Vector3 originalPosition, bool isEnemy)
    {
        // Both coordinates start at the centre of square (0,0). Each loop keeps the nearest
        // centre, and a tie keeps the lower index because the comparison is strict.
        float x = PieceManager.Instance.getPosition_LowerLeft().x + PieceManager.Instance.grid_size / 2f;
        float y = PieceManager.Instance.getPosition_LowerLeft().y + PieceManager.Instance.grid_size / 2f;
        int n = 0;
        // Columns 1 to maxColumn-1 are compared with the best so far; for example, with grid_size
        // 100 and lower-left x 0, x 260 snaps to column 2's centre, 250.
        for (int i = 1; i < DataManager.Instance.user_Quest.maxColumn; i++)
        {
            if (Mathf.Abs(originalPosition.x - (PieceManager.Instance.getPosition_LowerLeft().x + i * PieceManager.Instance.grid_size) - PieceManager.Instance.grid_size / 2f) < Mathf.Abs(originalPosition.x - (PieceManager.Instance.getPosition_LowerLeft().x + n * PieceManager.Instance.grid_size) - PieceManager.Instance.grid_size / 2f))
            {
                n = i;
                x = PieceManager.Instance.getPosition_LowerLeft().x + n * PieceManager.Instance.grid_size + PieceManager.Instance.grid_size / 2f;
            }
        }

        // Rows are limited to the side's band: rows 1 to frontLine-1 for the team, frontLine to
        // battleMaxY-1 for enemies. Row 0 remains the starting candidate for both sides.
        n = 0;
        int startLine = 1;
        int endLine = (int) PieceManager.Instance.frontLine;
        if (isEnemy)
        {
            startLine = (int) PieceManager.Instance.frontLine;
            endLine = PieceManager.Instance.battleMaxY;
        }

        for (int j = startLine; j < endLine; j++)
        {
            if (Mathf.Abs(originalPosition.y - (PieceManager.Instance.getPosition_LowerLeft().y + j * PieceManager.Instance.grid_size) - PieceManager.Instance.grid_size / 2f) < Mathf.Abs(originalPosition.y - (PieceManager.Instance.getPosition_LowerLeft().y + n * PieceManager.Instance.grid_size) - PieceManager.Instance.grid_size / 2f))
            {
                n = j;
                y = PieceManager.Instance.getPosition_LowerLeft().y + n * PieceManager.Instance.grid_size + PieceManager.Instance.grid_size / 2f;
            }
        }

        Vector3 result = new Vector3(x, y, 0f);
        return result;
    }

    public static Vector3 getGridFormation(Vector3 originalPosition, bool isEnemy)
    {
        // A piece's position is its square's centre, measured from the lower-left square's centre;
        // getGridPosition measures from that square's corner, so half a square is added first.
        Vector3 gridPosition = Piece.getGridPosition(originalPosition + new Vector3(PieceManager.Instance.grid_size / 2f, PieceManager.Instance.grid_size / 2f, 0f), isEnemy);
        // Turns a square centre into a 1-based index: column n's centre plus half a square divided
        // by grid_size gives n+1, so column 2 becomes 3.
        float formationX = (gridPosition.x + PieceManager.Instance.grid_size / 2f - PieceManager.Instance.getPosition_LowerLeft().x) / PieceManager.Instance.grid_size;
        float formationY = (gridPosition.y + PieceManager.Instance.grid_size / 2f - PieceManager.Instance.getPosition_LowerLeft().y) / PieceManager.Instance.grid_size;
        return new Vector3(formationX, formationY, 0f);
    }

    public bool GetSkillActivated(int skillOrderN)
    {
        // An empty or out-of-range slot never fires.
        int skillId = this.getSkillIdByOrderN(skillOrderN);
        if (skillId == 0)
        {
            return false;
        }

        // In quest 10002, every skill fires at wave 3.
        if (PieceManager.Instance.battleManager.battleInfo.questInfo.questId == 10002 && 
            PieceManager.Instance.battleManager.battleInfo.nowWave == 3)
        {
            return true;
        } 

        // Roll is 0 to 98, or 99 when Random.value is exactly 1; a rate of 50 fires on rolls 0 to
        // 49, and a rate of 100 always fires.
        int roll = Mathf.FloorToInt(UnityEngine.Random.value * 99f);

        // The test flag in DataManager makes every roll succeed.
        if (roll < this.getSkillRate2Use(skillId) || DataManager.Instance.enableSkill100Test)
        {
            return true;
        }

        return false;
    }

    public int getSkillRate2Use(int skillId)
    {
        Master_Skill masterSkill = DataManager.Instance.getMaster_Skill(skillId);
        // The master rate is raised by the skill level as a percentage, rounded and clamped to
        // 0..100; for example, 40 at skill level 25 gives 50.
        int rate = Mathf.RoundToInt(masterSkill.rate2Use * (1 + this.cardSkillLv  / 100f));
        rate = Mathf.Max(0, Mathf.Min(100, rate));

        return rate;
    }

    public int getSkillIdByOrderN(int orderN)
    {
        Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
        int skillId = 0;
        // Returns 0 when the card has fewer slots than orderN+1.
        if (card.skillId.Length > orderN)
        {
            skillId = card.skillId[orderN];
        }

        return skillId;
    }

    public int calcLimitBreakLvByCardLv()
    {
        int limitBreakLv = 0;

        Master_Card card = DataManager.Instance.getMaster_Card(this.cardId);
        if (card == null)
        {
            return limitBreakLv;
        }

        bool isHitHighLvInMasterCardLimit = false;
        // Counts the card's limit rows, up to 10, whose level is at most cardLv, stopping at the
        // first empty or higher row. For example, rows at levels 20, 30 and 40 with cardLv 35 give
        // 2.
        for( int i = 0; i < 10; i++)
        {
            Master_Card_Limit limit = DataManager.Instance.getMaster_CardLimit(this.cardId, i);
            if ( limit.isEmpty == true)
                break;
            
            isHitHighLvInMasterCardLimit = true;
            if (limit.lv > this.cardLv)
                break;
            limitBreakLv = i + 1;
        }


        // Without any limit rows it falls back to (cardLv - rarity*5 + 1)/10 in integer division,
        // clamped to 0..9. For example, rarity 4 at level 45 gives 26/10 = 2.
        if ( isHitHighLvInMasterCardLimit == false )
        {
            int cardHighLv = card.rarity * 5;
            int cardAddLv = 10;
            limitBreakLv = Mathf.CeilToInt((this.cardLv - cardHighLv +1) / cardAddLv);
            limitBreakLv = Mathf.Max(0,Mathf.Min(9, limitBreakLv));
        }


        return limitBreakLv;
    }

    /// <summary>
    /// Mutable grid square. set raises isChanged, which Piece.Update consumes to start a slide;
    /// writing x or y directly does not raise it.
    /// </summary>
    public class GlobalGrid
    {
        public GlobalGrid(int x, int y)
        {
            this.x = x;
            this.y = y;
            this.isChanged = false;
        }

        public Piece.GlobalGrid set(int x, int y)
        {
            this.x = x;
            this.y = y;
            // Returns the same object so calls can be chained.
            this.isChanged = true;
            return this;
        }

        public int x;

        public int y;

        public bool isChanged;
    }

    /// <summary>
    /// One active status: its id, the turns left and the level that scales its strength.
    /// </summary>
    public class Buff
    {
        public int statusId;

        /// <summary>
        /// Lowered by decreaseStatusTurn; the status is removed once this would reach 0.
        /// </summary>
        public int turn;

        public int lv;
    }
}
