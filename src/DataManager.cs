/*
 * Singleton kept alive across scene loads that holds the master tables and the player's data,
 * loads asset bundles, runs server API calls and computes game values such as card stats, skill
 * availability, coin costs and experience. Callers reach it through Instance. Most master lookups
 * build a table row from its id on first request and cache it, while user data is filled from
 * server responses through the set methods. Network work is queued with AddCallAPI and runs
 * together when APICall is yielded, which empties the queue. Asset bundles are shared between
 * concurrent coroutines through a per-name reference count, so the first requester downloads a
 * bundle and the last one unloads it. Purchases, master-data refreshes and card upgrades chain
 * these calls in fixed sequences and then reload user data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Text;
using SimpleJSON;
using Prime31;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;

/// <summary>
/// The public fields are exposed directly, so the get and set methods are not the only path for
/// changes. The methods add lazy loading and defaults on top of the private tables.
/// </summary>
public class DataManager : MonoBehaviour
{

    //---------------
    // * マスタ管理データ
    //---------------
    // クエストタイプ管理
    public Master_QuestType [] master_QuestType;

    // Weapon管理
    public Master_Weapon [] master_Weapon;

    // Status管理
    public Master_Status [] master_Status;

    // Stone管理
    public Master_Stone [] master_Stone;

    //----------------
    // * ユーザー管理データ
    //----------------
    // フレンドプレイヤー管理
    public Dictionary<int,User_FriendPlayer> user_FriendPlayer;

    // フレンドリクエスト管理
    public Dictionary<int, User_FriendRequest> user_FriendRequest;

    // チーム管理
    public User_Team [] user_Team;


    //------------
    // *　リソースデータ
    //------------
    public GameObject nowDownloadingObject;             // 通信中オブジェクト
    /// <summary>
    /// Prefab-side objects whose manager components are opened by the Show methods below. They must
    /// be assigned in the inspector, because those methods call GetComponent on them without a null
    /// check.
    /// </summary>
    public GameObject recoverAPObject;                  // AP回復オブジェクト
    public GameObject buyStoneObject;                   // 購入オブジェクト
    public GameObject showPlayerInfoObject;             // プレイヤーステータス
    public GameObject showDownloadAllBundleObject;      // 全アセットのダウンロード
    public GameObject itemAlertObject;                  // 獲得アイテム表示

    //------------------
    // *ガチャ登場キャラ結果
    //------------------
    public SimpleJSON.JSONNode gachaResult = null;  // ガチャ結果
    /// <summary>
    /// Set only by setGachaResult when a response reports failure. A later successful result does
    /// not reset it.
    /// </summary>
    public string gachaErrorMessage;                // ガチャエラーメッセージ
    public string currentSelectMode;
    /// <summary>
    /// Searched linearly by getGachaData, which reads it without a null check, so it must be loaded
    /// first.
    /// </summary>
    public List<SimpleJSON.JSONNode> gachaList = null;      // ガチャ一覧
    /// <summary>
    /// Instantiated by every APICall as a loading overlay and destroyed when the calls finish.
    /// </summary>
    public GameObject loadCanvasPrefab;
    public bool afterBattleFlag;
    public int teamSupportPosition;

    //---------------
    // * table load用
    //---------------
    public SortedList<int,Master_Guild_Rank> master_guildRank = new SortedList<int, Master_Guild_Rank>();

    /// <summary>
    /// Lazily filled caches keyed by id. SortedList keeps Values in ascending key order, which
    /// getMaster_RegionList relies on for ordered output. FirstDownload clears most of them after
    /// new tables arrive so that rows are rebuilt from the fresh data.
    /// </summary>
    private SortedList<int, Master_Chara> master_Chara = new SortedList<int, Master_Chara>();
    private SortedList<int, Master_Card> master_Card = new SortedList<int, Master_Card>();
    private SortedList<int, Master_CharaCardRelation> master_CharaCardRelation = new SortedList<int, Master_CharaCardRelation>();
    private SortedList<int, Master_Item> master_Item = new SortedList<int, Master_Item>();
    /// <summary>
    /// Keyed by the string "cardId_count" built in getMaster_CardLimit, e.g. "1001_2".
    /// </summary>
    private Dictionary<string, Master_Card_Limit> master_CardLimit = new Dictionary<string, Master_Card_Limit>();
    private SortedList<int, Master_Element> master_Element = new SortedList<int, Master_Element>();
    private SortedList<int, Master_Sex> master_Sex = new SortedList<int, Master_Sex>();
    private SortedList<int, Master_Lv> master_Lv = new SortedList<int, Master_Lv>();
    private SortedList<int, Master_Rank> master_Rank = new SortedList<int, Master_Rank>();
    private SortedList<int, Master_Skill> master_Skill = new SortedList<int, Master_Skill>();
    private SortedList<int, Master_Quest> master_Quest = new SortedList<int, Master_Quest>();
    /// <summary>
    /// Unlike the other master caches, this one is never lazily loaded: rows appear only through
    /// setMaster_QuestInfo, and getMaster_QuestInfo returns null for any id not stored that way.
    /// </summary>
    private SortedList<int, Master_QuestInfo> master_QuestInfo = new SortedList<int, Master_QuestInfo>();
    private SortedList<int, Master_Region> master_Region = new SortedList<int, Master_Region>();
    public User_LoginBonus user_LoginBonus = new User_LoginBonus();
    /// <summary>
    /// Shared mutable user state that server responses and the methods below overwrite in place.
    /// </summary>
    public User_Player user_Player = new User_Player();
    public User_Quest user_Quest = new User_Quest();
    public User_QuestSelect user_QuestSelect = new User_QuestSelect();
    /// <summary>
    /// Filled through addUserSupportPlayer, which uses Dictionary.Add, so a second entry for the
    /// same playerId is rejected.
    /// </summary>
    public Dictionary<int, User_SupportPlayer> user_SupportPlayer = new Dictionary<int, User_SupportPlayer>();
    /// <summary>
    /// getUser_Chara and getUser_Card fall back to a fresh default object for missing ids without
    /// storing it.
    /// </summary>
    public Dictionary<int, User_Chara> user_Chara = new Dictionary<int, User_Chara>();
    public Dictionary<int, User_Card> user_Card = new Dictionary<int, User_Card>();
    /// <summary>
    /// 1-based party number; team arrays are indexed with currentPartyId - 1, so 0 or less is
    /// outside the valid range.
    /// </summary>
    public int currentPartyId = 1;
    /// <summary>
    /// getUser_Item, unlike getUser_Card, inserts a default entry on a miss, so lookups grow this
    /// dictionary.
    /// </summary>
    private Dictionary<int, User_Item> user_Item = new Dictionary<int, User_Item>();
    private Dictionary<int, User_Region> user_Region = new Dictionary<int, User_Region>();
    private Dictionary<int, Master_Formation> master_Formation = new Dictionary<int, Master_Formation>();


    //---------------
    // * チュートリアル記録データ
    //---------------
    private bool scenarioMemoryFlag;
    /// <summary>
    /// Index cycled from 0 to 4 by ChangeSortType and turned into a label by GetSortTypeName.
    /// </summary>
    private int sortType = 0;
    public bool enableClearCash = false;
    public bool enableDevelopTest = false;               // ディベロップテスト
    public bool enableOepnSkillTest = false;             // スキル開放テスト
    public bool enableSkill100Test;
    public bool enableChargeSkillTest;

    /// <summary>
    /// Set by FirstDownload when any master-data request fails; it also blocks saving the new
    /// master-data version.
    /// </summary>
    public bool isDownloadedFalse;
    /// <summary>
    /// Overall master-download progress from 0 to 100 across all tables. It is computed from the
    /// two counters below and forced to 100 when FirstDownload finishes.
    /// </summary>
    public float downloadPercent = 0;
    public int downloadSummaryCount = 0;
    public int downloadCompleteCount = 0;
    public bool isFirstDownloadAllCompleted = false;

    public bool hasAccount = false;
    /// <summary>
    /// Backing field for tutorialProgress; written only through the property setter, which never
    /// lets it decrease.
    /// </summary>
    int _tutorialProgress = 0;
    /// <summary>
    /// Monotonic: the setter ignores any value not greater than the current one, so setting 3 while
    /// the value is 5 leaves it at 5.
    /// </summary>
    public int tutorialProgress
    {
        get { return _tutorialProgress; }
        set { if (_tutorialProgress < value) _tutorialProgress = value; }
    }

    //バトル中の情報
    public int battlePhase = 1;                                                     // 現在のフェーズ数
    public int battleStep = 1;                                                      // 現在のターン
    public int[] teamHp = new int[4];                                               // HP（使用しているかどうかは不明）
    public int[] teamCp = new int[4];                                               // CP（使用しているかどうかは不明）
    public int[] allTeamCardId = new int[6];                                        // バトル中に使用しているカードID
    public float[] teamInitialGridFormation_x = new float[4];                       // ドラッグ終了後の横の位置
    public float[] teamInitialGridFormation_y = new float[4];                       // ドラッグ終了後の縦の位置
    public int battleSpeed = 1;                                                     // 1:通常速度、2:早戻し速度

    //----------------
    //  * チュートリアル中にガチャした結果記録管理用
    //----------------
    public int [] gachaResultId = new int[11];          // ガチャした結果のカードID
    public string[] gachaResultType = new string[11];   // ガチャした結果の属性（★3,★4保障）

    //----------------
    // * アイテム選択用記録データ
    //----------------
    private int[] currentSelectedItemId = new int[5];                        // アイテム選択中に使用するアイテククリストのID

    //-----------------
    //  * シングルトン保存数
    //-----------------
    private static DataManager instance;

    //----------------
    //  * バンドル管理
    //----------------
    public bool isPurchasingStone = false;
    public string testStringDataManager;
    public bool isPurchasingSuccess = false;
    public bool isBuyStoneSuccessful = false;           // buyStoneでストアの購入が完了したか

    public bool isPlayingDropCutin = false;
    /// <summary>
    /// Holds the raw purchase JSON and signature joined by a newline after buyStone finishes with a
    /// purchase object.
    /// </summary>
    public string shopReceipt;
    /// <summary>
    /// Per-bundle count of coroutines currently using it. The first user (count 0 or missing)
    /// downloads, later users wait, and the one that brings the count back to 0 unloads the bundle
    /// and removes both entries.
    /// </summary>
    private Dictionary<string, int> bundleObjectLoadingNum = new Dictionary<string, int>();
    /// <summary>
    /// Loaded bundles by name. A null value is stored when the download fails or is cancelled, so
    /// waiting coroutines still see the key and stop waiting.
    /// </summary>
    private Dictionary<string, AssetBundle> bundleObject = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Stages passed to download callbacks: Start before the request, Downloading each frame while
    /// it runs, then Success or Failed followed by Completed.
    /// </summary>
    public enum DownloadProcess
    {
        DownloadStart,
        Downloading,
        DownloadCompleted,
        DownloadSuccess,
        DownloadFailed
    }
    

    // バンドルのロードタイプ Image
    public enum BundleLoadType
    {
        Image, 
        SpriteRender,
        Effect, 
        AudioSourceIntro, AudioSourceLoop, AudioSourceVoice, AudioSourceSE
    }

    /// <summary>
    /// Lazy singleton lookup: on first access it searches the scene for a DataManager and caches
    /// it. It returns null when no instance exists in the loaded scenes.
    /// </summary>
    public static DataManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType(typeof(DataManager)) as DataManager;
                if (instance == null)
                {
                }            
            }
            return instance;
        }
    }

    /// <summary>
    /// Keeps exactly one tagged DataManager alive: when another object with the DataManager tag
    /// already exists this one destroys itself, otherwise it survives scene loads. It also attaches
    /// the billing listener that buyStone later fetches with GetComponent.
    /// </summary>
    void Awake()
    {
        //シーン遷移してもゲームオブジェクトを消さないようにします
        GameObject[] objs = GameObject.FindGameObjectsWithTag("DataManager");
        // More than one tagged object means one survived an earlier scene, so this newer copy is
        // destroyed. Destroy takes effect at the end of the frame, so the rest of Awake still
        // runs.
        if (1 < objs.Length)
        {
            Destroy(base.gameObject);
        } else {
            DontDestroyOnLoad(this.gameObject);
            // buyStone reads its purchase callbacks from this component, so it must be added
            // before any purchase starts.
            this.gameObject.AddComponent<GoogleIABEventListener>();
        }

        // Inspector switch that wipes Unity's asset-bundle cache at startup, forcing every bundle
        // to download again.
        if (enableClearCash)
        {
            //Cacheクリア
            if (Caching.CleanCache())
            {
                Debug.Log("Cacheを消去しました。");
            }
        }
    }

    void Start()
    {
    }

    #region アセッドバンドルダウンロード管理

    /// <summary>
    /// Convenience overload with no progress callback.
    /// </summary>
    public IEnumerator GetSpriteOnImageFromBundle (string resourceName,Image loadImage) {
        yield return GetSpriteOnImageFromBundle(resourceName, loadImage, null);
    }
    /// <summary>
    /// Loads a sprite from the bundle with the same name and assigns it to the Image. The name is
    /// first mapped through getResourceRealName, so player images resolve to the current body type.
    /// Concurrent requests for the same name share one download through the reference count in
    /// bundleObjectLoadingNum.
    /// </summary>
    public IEnumerator GetSpriteOnImageFromBundle(string resourceName, Image loadImage, System.Func<DownloadProcess,WWW,bool> callable)
    {
        // Done before the reference-count lookup so every key, including the unload at the end,
        // uses the body-type name.
        resourceName = getResourceRealName(resourceName);
        // Count 0 or missing means no coroutine holds this bundle, so this one downloads it.
        if (
            !bundleObjectLoadingNum.ContainsKey(resourceName) ||
            bundleObjectLoadingNum[resourceName] == 0
        )
        {
            // Claims the bundle before yielding, so a second coroutine started in the same frame
            // takes the waiting branch instead of downloading again.
            bundleObjectLoadingNum[resourceName] = 1;
            yield return StartCoroutine(
                this.DownloadAndCacheBundleForSub(resourceName, BundleLoadType.Image, callable)
            );
        } else {
            // Another coroutine is downloading; this one joins the count and polls once per frame
            // until an entry appears, which happens on success and also as null on failure or
            // cancel.
            bundleObjectLoadingNum[resourceName]++;
            while (!bundleObject.ContainsKey(resourceName))
            {
                yield return null;
            }
        }
        // The entry can be null here after a failed or cancelled download, hence the separate
        // bundle null check below.
        if(bundleObject.ContainsKey(resourceName))
        {
            AssetBundle bundle = bundleObject[resourceName];
            if(bundle != null && loadImage != null)
            {
                if(loadImage.GetComponent<Image>() != null)
                {
                    loadImage.GetComponent<Image>().sprite = bundle.LoadAsset(resourceName, typeof(Sprite)) as Sprite;
                }
            }
        }

        // Releases this coroutine's share. The last user unloads the bundle with Unload(false),
        // which frees the bundle data but leaves already loaded sprites alive for the Image.
        bundleObjectLoadingNum[resourceName]--;
        if(bundleObjectLoadingNum[resourceName] <= 0)
        {
            bundleObjectLoadingNum.Remove(resourceName);
            if(bundleObject[resourceName] != null)
            {
                // Unload(false) keeps objects already taken from the bundle, so sprites assigned
                // above remain visible.
                bundleObject[resourceName].Unload(false);
            }
            bundleObject.Remove(resourceName);
        }
    }
    public IEnumerator GetSpriteOnSpriteRendererFromBundle(string resourceName,SpriteRenderer loadSpriteRenderer)
    {
        yield return GetSpriteOnSpriteRendererFromBundle(resourceName, loadSpriteRenderer, null);
    }
    /// <summary>
    /// Same shared-download flow as the Image version, but the reference count is keyed by the name
    /// as given; the body-type name is only applied when the asset is loaded from the bundle.
    /// </summary>
    public IEnumerator GetSpriteOnSpriteRendererFromBundle(string resourceName,SpriteRenderer loadSpriteRenderer, System.Func<DownloadProcess,WWW,bool> callable)
    {
        // First user downloads; later ones join the count and poll. The release at the end mirrors
        // GetSpriteOnImageFromBundle.
        if (
            !bundleObjectLoadingNum.ContainsKey(resourceName) ||
            bundleObjectLoadingNum[resourceName] == 0
        )
        {
            bundleObjectLoadingNum[resourceName] = 1;
            yield return StartCoroutine(
                this.DownloadAndCacheBundleForSub(resourceName, BundleLoadType.Image, callable)
            );
        }
        else
        {
            bundleObjectLoadingNum[resourceName]++;
            while (!bundleObject.ContainsKey(resourceName))
            {
                yield return null;
            }
        }
        if(bundleObject.ContainsKey(resourceName))
        {
            // The asset inside the bundle is looked up under the body-type name, while the
            // dictionary key stays the original name.
            string realResourceName = getResourceRealName(resourceName);
            AssetBundle bundle = bundleObject[resourceName];
            if(bundle != null && loadSpriteRenderer != null)
            {
                if(loadSpriteRenderer.GetComponent<SpriteRenderer>() != null)
                {
                    loadSpriteRenderer.GetComponent<SpriteRenderer>().sprite = bundle.LoadAsset(realResourceName, typeof(Sprite)) as Sprite;
                }
            }
        }

        // Drops this coroutine's share and unloads the bundle when no one else holds it.
        bundleObjectLoadingNum[resourceName]--;
        if(bundleObjectLoadingNum[resourceName] <= 0)
        {
            bundleObjectLoadingNum.Remove(resourceName);
            if(bundleObject[resourceName] != null)
            {
                bundleObject[resourceName].Unload(false);
            }
            bundleObject.Remove(resourceName);
        }
    }

    /// <summary>
    /// Overload with no progress callback.
    /// </summary>
    public IEnumerator GetAudioClipOnAudioSourceFromBundle (string resourceName,AudioSource loadAudioSource,BundleLoadType loadType) {
        yield return GetAudioClipOnAudioSourceFromBundle(resourceName, loadAudioSource, loadType,null);
    }

    /// <summary>
    /// Loads an AudioClip from the named bundle into one of the AudioSource components on the same
    /// GameObject, chosen by loadType. It uses the same shared download and reference count as the
    /// sprite loaders.
    /// </summary>
    public IEnumerator GetAudioClipOnAudioSourceFromBundle(string resourceName,AudioSource loadAudioSource, BundleLoadType loadType, System.Func<DownloadProcess,WWW,bool> callable)
    {
        if(
            !bundleObjectLoadingNum.ContainsKey(resourceName) ||
            bundleObjectLoadingNum[resourceName] == 0
        )
        {
            bundleObjectLoadingNum[resourceName] = 1;
            yield return StartCoroutine(
                this.DownloadAndCacheBundleForSub(resourceName, BundleLoadType.Image, callable)
            );
        }
        else
        {
            bundleObjectLoadingNum[resourceName]++;
            while (!bundleObject.ContainsKey(resourceName))
            {
                yield return null;
            }
        }
        if(bundleObject.ContainsKey(resourceName))
        {
            // Maps the load type to a component index: Intro 0, Loop 1, SE 2, Voice 3. Any other
            // type leaves -1, and nothing is assigned.
            int audioSourceIdx = -1;
            switch(loadType)
            {
            case BundleLoadType.AudioSourceIntro:
                audioSourceIdx = 0;
                break;
            case BundleLoadType.AudioSourceLoop:
                audioSourceIdx = 1;
                break;
            case BundleLoadType.AudioSourceSE:
                audioSourceIdx = 2;
                break;
            case BundleLoadType.AudioSourceVoice:
                audioSourceIdx = 3;
                break;
            }
            string realResourceName = getResourceRealName(resourceName);
            AssetBundle bundle = bundleObject[resourceName];
            // Order of GetComponents decides which AudioSource is intro, loop, SE or voice, so the
            // components must be added in that order.
            AudioSource[] audioSources = loadAudioSource != null ? loadAudioSource.GetComponents<AudioSource>() : new AudioSource[0];
            // SE and voice sources (index 2 and up) are stopped and cleared first, even if the
            // bundle turned out null, so a new request never leaves the previous sound playing.
            if(audioSourceIdx >= 2)
            {
                if(audioSources.Length > audioSourceIdx)
                {
                    audioSources[audioSourceIdx].Stop();
                    audioSources[audioSourceIdx].clip = null;
                }
            }
            if(bundle != null && loadAudioSource != null)
            {
                if(audioSources != null)
                {
                    if(audioSourceIdx >= 0 && audioSources.Length > audioSourceIdx)
                    {
                        // The clip is loaded under the given name, not under the body-type name
                        // computed above.
                        audioSources[audioSourceIdx].clip = bundle.LoadAsset(resourceName, typeof(AudioClip)) as AudioClip;
                    }
                }
            }
        }

        // Releases the share and unloads the bundle when this is the last user. Unload(false)
        // keeps the assigned clip.
        bundleObjectLoadingNum[resourceName]--;
        if(bundleObjectLoadingNum[resourceName] <= 0)
        {
            bundleObjectLoadingNum.Remove(resourceName);
            if(bundleObject[resourceName] != null)
            {
                bundleObject[resourceName].Unload(false);
            }
            bundleObject.Remove(resourceName);
        }
    }

    /// <summary>
    /// Overload that plays immediately with no callback.
    /// </summary>
    public IEnumerator GetEffectFromBundle(string resourceName)
    {
        yield return GetEffectFromBundle(resourceName, true, null);
    }
    public IEnumerator GetEffectFromBundle(string resourceName, bool isNowPlay)
    {
        yield return GetEffectFromBundle(resourceName, isNowPlay, null);
    }
    /// <summary>
    /// Instantiates the GameObject named resourceName from its bundle at the world origin, sharing
    /// the download through the same reference count. All effect names resolve to one shared effect
    /// bundle in getResourceUrl, so they share one count entry only when the names match.
    /// </summary>
    public IEnumerator GetEffectFromBundle(string resourceName, bool isNowPlay, System.Func<DownloadProcess, WWW, bool> callable)
    {
        if (
            !bundleObjectLoadingNum.ContainsKey(resourceName) ||
            bundleObjectLoadingNum[resourceName] == 0
        )
        {
            bundleObjectLoadingNum[resourceName] = 1;
            yield return StartCoroutine(
                this.DownloadAndCacheBundleForSub(resourceName, BundleLoadType.Image, callable)
            );
        }
        else
        {
            bundleObjectLoadingNum[resourceName]++;
            while (!bundleObject.ContainsKey(resourceName))
            {
                yield return null;
            }
        }
        if (bundleObject.ContainsKey(resourceName))
        {
            string realResourceName = getResourceRealName(resourceName);
            AssetBundle bundle = bundleObject[resourceName];
            if (bundle != null)
            {
                // Placed at Vector3.zero with no parent; the new instance is not returned.
                GameObject effectObject = Instantiate(bundle.LoadAsset(resourceName, typeof(GameObject)) as GameObject, Vector3.zero, Quaternion.identity);
            }
        }

        // Releases the share; with Unload(false) the instantiated effect stays alive after the
        // bundle is freed.
        bundleObjectLoadingNum[resourceName]--;
        if (bundleObjectLoadingNum[resourceName] <= 0)
        {
            bundleObjectLoadingNum.Remove(resourceName);
            if (bundleObject[resourceName] != null)
            {
                bundleObject[resourceName].Unload(false);
            }
            bundleObject.Remove(resourceName);
        }
    }
    #endregion

    //--------------
    // * ログインボーナス管理
    //--------------
    public string GetIsLoginBonusPopupShown()
    {
        // Builds the login bonus message, or returns null when it was already viewed or both bonus
        // lists are empty. Callers can use the null to skip the popup.
        User_LoginBonus lb = Instance.user_LoginBonus;
        if (lb.isViewed) return null;
        // A login with no bonuses of either kind produces no text.
        if (lb.totalBonusList.Count <= 0 && lb.continuousBonusList.Count <= 0) return null;

        string ret = "【ログインボーナス】\n\n";
        if (lb.totalBonusList.Count > 0)
        {
            // Days 1 to 7 use the start-dash heading, later days the cumulative heading; e.g.
            // totalDays 8 prints the cumulative line.
            if (lb.totalDays <= 7)
            {
                ret += "スタートダッシュログインボーナス " + lb.totalDays + "日目\n";
            }
            else
            {
                ret += "通算ログイン " + lb.totalDays + "日目\n";
            }

            foreach (var bonus in lb.totalBonusList)
            {
                var text = bonus.GetBonusText();
                if (text != null)
                {
                    ret += text + "を入手！\n";
                }
            }
            ret += "\n";
        }

        // The consecutive section is always added once this point is reached, even when its list
        // is empty, because the earlier check only required one list to be non-empty.
        ret += "連続ログイン " + lb.continuousDays + "日目\n";
        foreach (var bonus in lb.continuousBonusList)
        {
            var text = bonus.GetBonusText();
            if (text != null)
            {
                ret += text + "を入手！\n";
            }
        }
        ret += "\n";
        ret += "連続ログインボーナスは毎日のログインが途切れるか\n７日目を超えると１日目より再開されます。";
        return ret;
    }

    //--------------
    // * クエスト管理
    //--------------
    public bool GetIsQuestPlayable(int questId)
    {
        // Decides playability in a fixed order: the start/end window first, then memory quests,
        // then the tutorial gate, then the always-open types, and finally the weekday rules for
        // daily quests. Any other type returns false.
        Master_Quest questMaster = getMaster_Quest(questId);
        Master_QuestInfo questInfo = Instance.getMaster_QuestInfo(questId);

        // 開始・期限チェック
        DateTime? startTime = questMaster.startTime.StringToDateTime();
        DateTime? endTime = questMaster.endTime.StringToDateTime();
        DateTime now = TimeLib.getNowDateTime();

        // The window is half-open: playable from startTime inclusive until endTime exclusive. A
        // null parse result skips that bound.
        if (startTime != null)
        {
            if (startTime.HasValue && startTime.Value > now) return false;
        }

        if (endTime != null)
        {
            if (endTime.HasValue && endTime.Value <= now) return false;
        }

        // メモリー系
        if(questMaster.questType == (int)Master_QuestInfo.QuestType.Memory)
        {
            // Memory quests skip the tutorial gate. They stay playable while the 16 bit of
            // clearFlag is unset, and also when no quest info is loaded.
            if(questInfo == null) return true;
            return (questInfo.clearFlag & 16) == 0;
        }

        // それ以外は
        // チュートリアルが終わってないと駄目
        if(tutorialProgress < CSDEF.TUTORIAL_FINISHED) return false;

        // イベントは常時プレイアブル
        if (questMaster.questType == (int)Master_QuestInfo.QuestType.Event) return true;
        // 通常は常時プレイ可
        if(questMaster.questType == (int)Master_QuestInfo.QuestType.Normal) return true;
        // 夢幻回廊も常時プレイ可
        if (questMaster.questType == (int)Master_QuestInfo.QuestType.WhimsicalRoad) return true;

		// 合宿は常時プレイ可
		if(questMaster.questType == (int)Master_QuestInfo.QuestType.Training) return true;
        // Type value 7 is also treated as always playable.
        if (questMaster.questType == 7) return true;

        // デイリー
        if (questMaster.questType == (int)Master_QuestInfo.QuestType.Daily)
        {
            // Sunday is remapped to CSDEF.YOUBI_SUNDAY; Monday through Saturday use DayOfWeek's
            // own numbers 1 to 6.
            DayOfWeek dow = TimeLib.getNowDateTime().DayOfWeek;
            int weekNumber = dow == DayOfWeek.Sunday ? CSDEF.YOUBI_SUNDAY : (int)dow;
            Debug.Log("System.DateTime.Now.DayOfWeek: " + dow + ", dayOfWeek.ToString(): " + dow.ToString() + ", weekNumber: " + weekNumber + ", quest.dayOfWeek: " + questMaster.dayOfWeek);
            // 常時プレイ可
            if (questMaster.dayOfWeek == CSDEF.YOUBI_ANYTIME) return true;
            // 土日プレイ可
            if (dow.ToString().Contains("Saturday") || dow.ToString().Contains("Sunday"))
            {
                // Weekend quests open on Saturday and Sunday only. The anytime value is checked
                // first, so it wins over every day rule.
                if (questMaster.dayOfWeek == CSDEF.YOUBI_WEEKEND) return true;
            }
            // 一致した曜日プレイ可
            if (weekNumber == questMaster.dayOfWeek) return true;
        }

        // Daily quests outside their day and any unlisted quest type end up here.
        return false;
    }

    /// <summary>
    /// False when no quest info is loaded for the id, so quests not yet received from the server
    /// read as uncleared.
    /// </summary>
    public bool GetQuestClearFlag(int questId)
    {
        Master_QuestInfo questInfo = Instance.getMaster_QuestInfo(questId);
        if(questInfo == null) return false;
        return questInfo.isCleared;
    }

    /// <summary>
    /// Maps generic player image names to the current player's body-type variant, e.g.
    /// "fg_player01" with bodyType 3 becomes "fg_player01_bodytype3". Names already containing
    /// "bodytype" and non-player names pass through unchanged.
    /// </summary>
    string getResourceRealName(string resourceName){
        if( !resourceName.Contains ("bodytype") ) {
            if( resourceName.Contains ("fg_player") ) {
                resourceName = "fg_player01_bodytype" + Instance.user_Player.bodyType;
            } else if( resourceName.Contains ("icon_player") ) {
                resourceName = "icon_player01_bodytype" + Instance.user_Player.bodyType;
            }
        }
        return resourceName;
    }

    /// <summary>
    /// Static form of getResourceRealName that takes the body type as a parameter, so another
    /// player's body type can be used, as ShowLargeCard does for a support player.
    /// </summary>
    public static string getPlayerBodyTypeResourceName(string resourceName, int bodyType) {
        if(!resourceName.Contains ("bodytype") ) {
            if( resourceName.Contains ("fg_player") ) {
                return "fg_player01_bodytype" + bodyType;
            } else if( resourceName.Contains ("icon_player") ) {
                return "icon_player01_bodytype" + bodyType;
            }
        }
        return resourceName;
    }

    /// <summary>
    /// Builds the download URL by name prefix, with the first matching branch winning. Some folders
    /// lowercase the name and others keep its case, so renaming assets must match the server paths.
    /// </summary>
    string getResourceUrl(string resourceName)
    {
        string resourceUrl = string.Empty;
        string baseUrl = string.Empty;
        string utageBaseUrl = string.Empty;

        baseUrl = "http://cdn.assets.example/app/unity/Android/";
        utageBaseUrl = "http://cdn.assets.example/app/utage/Android/";

        // Applied before the prefix tests, so a player name maps to the body-type bundle's URL.
        resourceName = getResourceRealName (resourceName);
        // "fg_" is tested before "icon_" and the rest, so a foreground name containing another
        // prefix still goes to the fg folder.
        if(resourceName.Contains ("fg_"))
        {
            resourceUrl = baseUrl + "fg/" + resourceName.ToLower ();
        }
        else if(resourceName.Contains ("sprite_"))
        {
            resourceUrl = baseUrl + "sprite/" + resourceName.ToLower ();
        }
        else if(resourceName.Contains ("icon_item_"))
        {
            // Must stay before the plain "icon_" test, since every "icon_item_" name also contains
            // "icon_".
            resourceUrl = baseUrl + "icon_item/" + resourceName.ToLower ();
        }
        else if(resourceName.Contains ("icon_"))
        {
            resourceUrl = baseUrl + "icon/" + resourceName.ToLower ();
        }
        else if (resourceName.Contains("banner_"))
        {
            resourceUrl = baseUrl + "banner/" + resourceName;
        }
        else if(resourceName.Contains ("bgm_"))
        {
            resourceUrl = utageBaseUrl + resourceName;
        }
        else if (resourceName.Contains("se_"))
        {
            resourceUrl = utageBaseUrl + resourceName.ToLower();
        }
        else if (resourceName.Contains("voice_"))
        {
            resourceUrl = baseUrl + "voice/" + resourceName;
        }
        else if (resourceName.Contains("eff_") || resourceName.Contains("Eff_") || resourceName.Contains("effect_"))
        {
            // Every effect name resolves to the same single bundle URL, so all effects come from
            // one bundle.
            resourceUrl = baseUrl + "effect/effect1";
        }
        else
        {
            // Unmatched names are placed directly under the base folder as given.
            resourceUrl = baseUrl + resourceName;
        }
        return resourceUrl;
    }

    /// <summary>
    /// Bundle version for the cache check; comes from the asset version manager loaded at the end
    /// of FirstDownload.
    /// </summary>
    int getResourceVersion(string resourceName)
    {
        return Master_AssetVersion_Manager.Instance.getVersion(resourceName);
    }

    /// <summary>
    /// Checks Unity's cache for this bundle URL at the given version without downloading anything.
    /// </summary>
    public bool IsVersionCached(string resourceName, int version)
    {
        string resourceUrl = getResourceUrl ( resourceName );
        return Caching.IsVersionCached ( resourceUrl, version );
    }

    /// <summary>
    /// Pre-caches a bundle without using its contents: it takes part in the same reference count,
    /// and when it is the only user the bundle is unloaded right after the download, leaving only
    /// the disk cache.
    /// </summary>
    public IEnumerator DoCacheBundle(string resourceName,System.Func<DownloadProcess,WWW,bool> callable)
    {
        resourceName = getResourceRealName (resourceName);
        if(
            !bundleObjectLoadingNum.ContainsKey(resourceName) ||
            bundleObjectLoadingNum[resourceName] == 0
        )
        {
            bundleObjectLoadingNum[resourceName] = 1;
            yield return StartCoroutine(
                this.DownloadAndCacheBundleForSub(resourceName, BundleLoadType.Image, callable)
            );
        } else {
            bundleObjectLoadingNum[resourceName]++;
            while (!bundleObject.ContainsKey(resourceName))
            {
                yield return null;
            }
        }
        // Releases the share immediately, since nothing was loaded from the bundle.
        bundleObjectLoadingNum[resourceName]--;
        if(bundleObjectLoadingNum[resourceName] <= 0)
        {
            bundleObjectLoadingNum.Remove(resourceName);
            if(bundleObject[resourceName] != null)
            {
                bundleObject[resourceName].Unload(false);
            }
            bundleObject.Remove(resourceName);
        }
    }

    /// <summary>
    /// Overload with no callback.
    /// </summary>
    public IEnumerator DownloadAndCacheBundleForSub(
        string resourceName,
        BundleLoadType type
        )
    {
        yield return DownloadAndCacheBundleForSub(resourceName, type, null);
    }
    /// <summary>
    /// Downloads or reads a bundle from Unity's cache by URL and version, then publishes the result
    /// into bundleObject for every coroutine waiting on that name. The callback is told each stage
    /// and can cancel by returning false at Start or while downloading. Every exit path writes an
    /// entry (null on cancel or error), which the waiting loops depend on.
    /// </summary>
    public IEnumerator DownloadAndCacheBundleForSub(
        string resourceName,
        BundleLoadType type,
        System.Func<DownloadProcess, WWW, bool> callable
        )
    {
        // The same name drives both URL and version, so a version bump for the name makes
        // LoadFromCacheOrDownload fetch a fresh copy.
        string bundleUrl = getResourceUrl(resourceName);
        int version = getResourceVersion(resourceName);

        // キャッシュ準備待ち
        while (!Caching.ready)
        {
            // Caching calls need the cache system ready, so this waits one frame at a time.
            yield return null;
        }

        if(callable != null)
        {
            // A false return from the Start stage cancels before any request; the null entry
            // releases waiting coroutines.
            if (!callable(DownloadProcess.DownloadStart, null))
            {
                bundleObject[resourceName] = null;
                yield break;
            }
        }

        // The using block disposes the request at the end; the AssetBundle taken from it stays
        // loaded in bundleObject.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundleUrl, version))
        {
            while (!www.isDone)
            {
                if(callable != null)
                {
                    if (!callable(DownloadProcess.Downloading, www))
                    {
                        bundleObject[resourceName] = null;
                        yield break;
                    }
                }
                yield return null;
            }
            // Extra yield after isDone lets the WWW finish its final processing before error and
            // assetBundle are read.
            yield return www;

            // On error the callback gets Failed then Completed. The null entry still unblocks
            // waiters, and the callers then skip loading because the bundle is null.
            if (www.error != null)
            {
                Debug.LogError(string.Format("WWW download had an error: {0}, resourceName: {1}, bundleUrl: {2}", www.error, resourceName, bundleUrl));
                if(callable != null)
                {
                    callable(DownloadProcess.DownloadFailed, www);
                    callable(DownloadProcess.DownloadCompleted, www);
                }
                bundleObject[resourceName] = null;
                yield break;
            }

            // Read inside the using block, before the request is disposed.
            AssetBundle bundle = www.assetBundle;

            // Publishing here is what ends the polling loops of coroutines waiting on the same
            // name.
            bundleObject[resourceName] = bundle;

            if(callable != null)
            {
                callable(DownloadProcess.DownloadSuccess, www);
                callable(DownloadProcess.DownloadCompleted, www);
            }
        }
        yield return null;
    }

    #region UI関係

    /// <summary>
    /// ローディング中オブジェクト使用（通信中の内容が表示されます。）
    /// </summary>
    public void ShowNowDownloadingObjects(bool showFlag, string showText = "")
    {
        // Hiding only deactivates the object; text is passed to the manager only when showing.
        nowDownloadingObject.SetActive(showFlag);
        if (showFlag)
        {
            nowDownloadingObject.GetComponent<NowDownloadingManager>().Open(showText);
        }
        else
        {
        }
    }

    /// <summary>
    /// AP回復オブジェクトを展開する
    /// </summary>
    public void ShowRecoverAPObjects(bool isShort)
    {
        // Opens the AP recovery dialog; isShort is forwarded unchanged.
        recoverAPObject.GetComponent<RecoverAPManager>().Open(isShort);
    }

    /// <summary>
    /// プレイヤー情報オブジェクトを展開する。
    /// </summary>
    public void ShowPlayerInfoObjects()
    {
        showPlayerInfoObject.GetComponent<ShowPlayerInfoManager>().Open();
    }

    public void ShowDownloadAllBundlesObjects()
    {
        showDownloadAllBundleObject.GetComponent<DownloadAllBundlesManager>().Open();
    }

    public void ShowBuyStoneObjects()
    {
        buyStoneObject.GetComponent<BuyStoneManager>().Open();
    }

    public void ShowItemAlertObjects()
    {
        itemAlertObject.GetComponent<ItemAlertManager>().Open();
    }
    #endregion

    //--------
    // * AP関連
    //--------

    /// <summary>
    /// renewされたときのAP回復量取得
    /// </summary>
    /// <param name="inputUseItemId"></param>
    /// <returns></returns>
    public int GetRecoveredAPByItem(int inputUseItemId)
    {
        // Stones, free stones and the full recovery item all restore the maximum AP of the
        // player's current rank.
        if (inputUseItemId == CSDEF.ITEM_STONE)
        {
            return Instance.getMaster_Rank(Instance.user_Player.playerRank).apMax;
        }
        if (inputUseItemId == CSDEF.ITEM_FREESTONE)
        {
            return Instance.getMaster_Rank(Instance.user_Player.playerRank).apMax;
        }
        if (inputUseItemId == CSDEF.ITEM_RECOVERAPALL)
        {
            return Instance.getMaster_Rank(Instance.user_Player.playerRank).apMax;
        }
        if (inputUseItemId == CSDEF.ITEM_RECOVERAPHALF)
        {
            // Half recovery uses integer division, e.g. apMax 45 gives 22.
            return Instance.getMaster_Rank(Instance.user_Player.playerRank).apMax / 2;
        }
        if (inputUseItemId == CSDEF.ITEM_RECOVERAPMINI)
        {
            // Mini recovery is a fixed 10 AP regardless of rank; any other item id gives 0.
            return 10;
        }
        return 0;
    }

    #region 課金関連()

    /// <summary>
    /// Runs one store purchase in order: register it with the server to get a historyId, buy
    /// through the in-app billing plugin, save and send the receipt, reload user data, report the
    /// final status, then set the result flags. Each server step is yielded before the next, so the
    /// order of the blocks below must be kept.
    /// </summary>
    public IEnumerator buyStone(string productIdentifier)
    {
        // Stays 0 when the server rejects or fails the select call, and is then sent as 0 in the
        // payload and the history update.
        int historyId = 0;
        // 購入処理の前にサーバーにパラメータを渡す
        Instance.AddCallAPI(
            HousamoAPIFactory.PostPurchaseItemSelect(productIdentifier).setFuncSuccess(
            (JSONNode json) =>
            {
                if (json == null) return false;
                if (json["result"] == null) return false;
                if (!json["result"].AsBool) return false;

                // Captured by the closure and read after APICall completes, so it is only valid
                // after the yield below.
                historyId = json["historyId"].AsInt;
                return true;
            }
        ));
        yield return StartCoroutine(
            Instance.APICall()
        );
        // 購入処理へ
        bool purchasing = true;
        // 1 means the purchase succeeded and 2 means it failed; any other value counts as failure
        // in the switch below.
        int purchaseResult = 0;
        // Component added in Awake; its callbacks are replaced here on every purchase, so only the
        // latest buyStone receives events.
        var listener = this.gameObject.GetComponent<GoogleIABEventListener>();
        var googlePurchase = default(GooglePurchase);
        // Both callbacks end the wait loop. Only success stores the purchase object used to build
        // the receipt.
        listener.funcPurchaseSucceededEvent = (purchase) =>
        {
            googlePurchase = purchase;
            purchasing = false;
            purchaseResult = 1;
        };
        listener.funcPurchaseFailedEvent = (error, response) =>
        {
            purchasing = false;
            purchaseResult = 2;
        };

        // The developer payload carries the player id and the server historyId so the purchase can
        // be matched to the record created above.
        GoogleIAB.purchaseProduct(productIdentifier, "player_id:" + Instance.user_Player.playerId + ",history_id:" + historyId);

        // 購入完了を待つ
        while(purchasing)
        {
            // Polls each frame until the listener fires. If neither callback ever fires, the
            // coroutine stays here.
            yield return null;
        }

        bool isPurchaseSuccessful = false;
        string receiptData = string.Empty;

        switch(purchaseResult)
        {
            case 1:
                isPurchaseSuccessful = true;
                break;
            default:
                isPurchaseSuccessful = false;
                break;
        }

        // The receipt JSON holds the store's original JSON and signature; it is built whenever a
        // purchase object exists.
        if(googlePurchase != null)
        {
            // Two-field JSON string that is both written to disk and hashed for the file name.
            SimpleJSON.JSONClass json = new SimpleJSON.JSONClass();
            json.Add("receipt", new SimpleJSON.JSONData(googlePurchase.originalJson));
            json.Add("signature", new SimpleJSON.JSONData(googlePurchase.signature));

            receiptData = json.ToString();
        }

        // Status sent to the server: stays 2 when the store purchase failed, becomes 1 when the
        // server confirmed the credit and 3 when the store succeeded but isPurchasingSuccess
        // stayed false.
        int statusCode = 2;

        if(isPurchaseSuccessful)
        {
            // The receipt is written to disk before the product is consumed and before the server
            // call. The file can later be listed by getSavedReceiptList and sent again through the
            // list overload of apiPurchase.
            var receiptPath = Instance.saveReceipt(receiptData);

            // Consuming lets the same product be bought again.
            GoogleIAB.consumeProduct(productIdentifier);

            // 購入完了したのでサーバーに加算要求
            yield return StartCoroutine(
                Instance.apiPurchase(receiptPath)
            );

            // ユーザーデータ再取得
            yield return StartCoroutine(
                Instance.GetUserData()
            );

            // Set outside this method, expected from the response to the receipt post.
            if(Instance.isPurchasingSuccess)
            {
                statusCode = 1;
            } else {
                statusCode = 3;
            }
        }

        // Always sent, success or not, so the server record created at the start gets a final
        // status.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostPurchaseHistoryUpdate(historyId, statusCode).setFuncSuccess(
            (JSONNode json) =>
            {
                if (json == null) return false;
                if (json["result"] == null) return false;
                if (!json["result"].AsBool) return false;

                return true;
            }
        ));
        yield return StartCoroutine(
            Instance.APICall()
        );

        // Cleared last, after every server step has been awaited.
        isPurchasingStone = false;
        isBuyStoneSuccessful = isPurchaseSuccessful;
        // Kept for display or diagnostics as the original JSON and signature on two lines.
        if(googlePurchase != null)
        {
            shopReceipt = googlePurchase.originalJson;
            shopReceipt += "\n"+googlePurchase.signature;
        }
        yield return null;
    }

    /// <summary>
    /// Hex MD5 of the string: 32 uppercase characters with the dashes removed. Encoding is ASCII,
    /// so any non-ASCII character hashes as '?'.
    /// </summary>
    public string getMD5(string data)
    {
        MD5 md5 = MD5.Create();
        // Identical receipt text gives an identical name, so saving the same receipt twice
        // overwrites one file.
        byte[] bs = md5.ComputeHash(Encoding.ASCII.GetBytes(data));
        return BitConverter.ToString(bs).Replace("-", string.Empty);
    }

    /// <summary>
    /// Writes the receipt under the Receipt folder with its MD5 as the file name and returns that
    /// name for apiPurchase.
    /// </summary>
    public string saveReceipt(string receiptData)
    {
        // Using the content hash as the name makes the file name and the data stay paired when
        // resent.
        string filename = getMD5(receiptData);

        FileModule.FilePath filePath = this.getSaveReceiptPath(filename);

        FileModule.save(filePath, receiptData);

        return filename;
    }

    /// <summary>
    /// Lists the file names in the Receipt folder by passing an empty name to getSaveReceiptPath,
    /// which yields the folder path.
    /// </summary>
    public List<string> getSavedReceiptList()
    {
        List<string> rt = new List<string>();

        var pathObj = this.getSaveReceiptPath(string.Empty);
        foreach (var file in FileModule.getDirFiles(pathObj))
        {
            rt.Add(file);
        }

        return rt;
    }

    /// <summary>
    /// Relative path under the Receipt folder; an empty filename gives the folder itself.
    /// </summary>
    public FileModule.FilePath getSaveReceiptPath(string filename)
    {
        return new FileModule.FilePath("/Receipt/" + filename);
    }

    /// <summary>
    /// Posts one saved receipt file by name and waits for the call.
    /// </summary>
    public IEnumerator apiPurchase(string filename)
    {
        Instance.AddCallAPI(
            HousamoAPIFactory.PostReceiptData("/Receipt/" + filename, filename)
        );
        yield return Instance.APICall();
    }

    /// <summary>
    /// Queues one receipt post per saved file and sends them all in a single APICall; a null or
    /// empty list makes no call.
    /// </summary>
    public IEnumerator apiPurchase(List<string> filenames)
    {
        if(filenames != null && filenames.Count > 0)
        {
            foreach (var filename in filenames)
            {
                // The extra true argument separates these resend posts from the single-file post
                // in apiPurchase(string).
                Instance.AddCallAPI(
                    HousamoAPIFactory.PostReceiptData("/Receipt/" + filename, filename, true)
                );
            }
            yield return Instance.APICall();
        }
    }
    #endregion

#region  *マスタ取得関連

    /// <summary>
    /// マスタデータの中からchara情報を取得して引き渡す。
    /// </summary>
    /// <param name="charaId"></param>
    /// <returns></returns>
    public Master_Chara getMaster_Chara(int charaId)
    {
        // Builds the row from its id string on first request and caches it, so later lookups
        // return the same object. A missing id still produces and caches an object.
        if (!Instance.master_Chara.ContainsKey(charaId))
        {
            Instance.master_Chara[charaId] = new Master_Chara(charaId.ToString( ));
        }

        return Instance.master_Chara[charaId];
    }

    /// <summary>
    /// Same build-on-miss caching as getMaster_Chara.
    /// </summary>
    public Master_CharaCardRelation getMaster_CharaCardRelation(int charaId)
    {
        if (!Instance.master_CharaCardRelation.ContainsKey(charaId))
        {
            Instance.master_CharaCardRelation[charaId] = new Master_CharaCardRelation(charaId.ToString());
        }

        return Instance.master_CharaCardRelation[charaId];
    }

    public User_Chara getUser_Chara(int charaId)
    {
        // Owned characters come from the dictionary; missing ids get a fresh default that is not
        // stored, so changes to it are not kept.
        if (Instance.user_Chara.ContainsKey(charaId))
        {
            return Instance.user_Chara[charaId];
        }
        else
        {
            // 存在しないときはデフォルトの値を返す
            return new User_Chara(charaId);
        }
    }

    /// <summary>
    /// マスタデータの中からcard情報を取得して引き渡す。
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public Master_Card getMaster_Card(int cardId)
    {
        // Build-on-miss cache; callers such as the skill and stat methods rely on a non-null
        // result for any id.
        if (!Instance.master_Card.ContainsKey(cardId))
        {
            Instance.master_Card[cardId] = new Master_Card(cardId.ToString());
        }

        return Instance.master_Card[cardId];
    }

    /// <summary>
    /// マスタデータの中からRegion情報を取得して引き渡す。
    ///
    /// </summary>
    /// <param name="regionId"></param>
    /// <returns></returns>
    public Master_Region getMaster_Region(int regionId)
    {
        // Build-on-miss cache; getMaster_RegionList uses it to load every region.
        if (! Instance.master_Region.ContainsKey(regionId))
        {
            Instance.master_Region[regionId] = new Master_Region(regionId.ToString());
        }

        return Instance.master_Region[regionId];
    }

    /// <summary>
    /// マスターリージョン全部を送る。
    /// </summary>
    /// <returns></returns>
    public List<Master_Region> getMaster_RegionList()
    {
        // マスターを1回読めば全部キャッシュされる
        Master_Region dummy = new Master_Region();
        // A throwaway row supplies the list of every region id in the master, and each is loaded
        // into the cache through getMaster_Region.
        foreach (string name in dummy.getAllMasterNames())
        {
            getMaster_Region(int.Parse(name));
        }
        // Returns every cached region in ascending id order, including any cached earlier under
        // ids outside the name list.
        return new List<Master_Region>(Instance.master_Region.Values);
    }

    /// <summary>
    /// ユーザー情報からregion情報を取得して引き渡す。
    /// </summary>
    /// <param name="regionId"></param>
    /// <returns></returns>
    public void setUser_Region(SimpleJSON.JSONNode json)
    {
        // レスポンスからの場合
        if(json["regionId"] == null) return;
        // Responses without regionId are ignored by the check above.
        int regionId = json["regionId"].AsInt;

        // Known regions are reset in place, so code holding the existing object sees the new
        // values; new ids get a new object.
        if (Instance.user_Region.ContainsKey(regionId))
        {
            Instance.user_Region[regionId].reset(json);
        }
        else
        {
            Instance.user_Region[regionId] = new User_Region(json);
        }
    }
    public User_Region getUser_Region(int regionId)
    {
        // Missing regions are created with the false flag and stored, so the dictionary grows with
        // every id asked for.
        if (!Instance.user_Region.ContainsKey(regionId))
        {
            Instance.user_Region[regionId] = new User_Region(regionId,false);
        }

        return Instance.user_Region[regionId];
    }

    /// <summary>
    /// ユーザーリージョンを全部送る。
    /// </summary>
    /// <returns></returns>
    public List<User_Region> getUser_RegionList()
    {
        // Copies the current values, so later changes to the dictionary do not change the returned
        // list.
        return new List<User_Region>(Instance.user_Region.Values);
    }

    /// <summary>
    /// マスタデータの中からrank情報を取得して引き渡す。
    /// </summary>
    /// <param name="rankId"></param>
    /// <returns></returns>
    public Master_Rank getMaster_Rank(int rankId)
    {
        // Build-on-miss cache; AddRankExp probes rank + 1 through here and stops at the first
        // empty row.
        if (!Instance.master_Rank.ContainsKey(rankId))
        {
            Instance.master_Rank[rankId] = new Master_Rank(rankId.ToString());
        }

        return Instance.master_Rank[rankId];
    }

    /// <summary>
    /// ユーザー情報のカード情報を送る
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public void setUser_Card(User_Card userCard)
    {
        // Replaces any existing entry for the card id.
        Instance.user_Card[userCard.cardId] = userCard;
    }

    public void setUser_Card(SimpleJSON.JSONNode node)
    {
        // Builds a card from a server node. Missing fields read as 0 through AsInt, and the card
        // is marked owned before it replaces any earlier entry.
        var userCard = new User_Card(node["cardId"].AsInt);
        userCard.lv = node["lv"].AsInt;
        userCard.exp = node["exp"].AsInt;
        userCard.weaponLv = node["weaponLv"].AsInt;
        userCard.skillLv = node["skillLv"].AsInt;
        userCard.limitBreakLv = node["limitBreakLv"].AsInt;
        userCard.have = 1;

        Instance.user_Card[userCard.cardId] = userCard;
    }

    /// <summary>
    /// Unowned cards return a new default object that is not stored, so changes made to it are not
    /// kept in user_Card.
    /// </summary>
    public User_Card getUser_Card(int cardId)
    {
        if (!Instance.user_Card.ContainsKey(cardId))
        {
            return new User_Card(cardId);
        }
        return Instance.user_Card[cardId];
    }

    /// <summary>
    /// Snapshot of owned card ids in dictionary order, which is not sorted.
    /// </summary>
    public int[] getUser_Card_Keys()
    {
        return Instance.user_Card.Keys.ToArray();
    }

    /// <summary>
    /// マスタデータの中からQuestType情報を取得して引き渡す。
    /// </summary>
    /// <param name="questTypeId"></param>
    /// <returns></returns>
    public Master_QuestType getMaster_QuestType(int questTypeId)
    {
        // Linear search of the array built in InitializeData. An unknown id falls back to element
        // 0, so callers always get an object once the array exists.
        for(int i = 0; i < instance.master_QuestType.Length; i++)
        {
            if(instance.master_QuestType[i].questTypeId == questTypeId) return instance.master_QuestType[i];
        }
        return instance.master_QuestType[0];
    }

    /// <summary>
    /// ガチャ結果の１番目にｉｄがあるかどうかを番号ランクで返す
    /// </summary>
    /// <returns>The card was picked by the 1st order n.</returns>
    /// <param name="cardId">Card identifier.</param>
    public int get1stOrderNInGachaResult(int id)
    {
        // First index in gachaResultId holding the id, or -1 when absent; e.g. ids {5,7,7} and id
        // 7 gives 1.
        for(var i = 0; i < Instance.gachaResultId.Length;i++){
            if(Instance.gachaResultId[i] == id){
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 武器レベルにレアリティによる差を導入
    /// </summary>
    /// <param name="rarity"></param>
    /// <returns></returns>
    public int getWeaponLvIncreaseByRarity(int rarity)
    {
        // レアリティ３のときは２倍の１倍元通り
        int weaponIncreaseLv = 1;
        // Rarity 3 or lower gives 1, rarity 4 gives 5, rarity 5 or higher gives 20.
        if (rarity == 4) weaponIncreaseLv = 5;
        else if (rarity >= 5) weaponIncreaseLv = 20;

        return weaponIncreaseLv;
    }

    /// <summary>
    /// ガチャ結果に同じカードがあれば関連付けをする。
    /// </summary>
    /// <param name="cardId"></param>
    /// <returns></returns>
    public int getSameCardNInGachaResults(int cardId)
    {
        // Counts how many slots of gachaResultId hold the card; e.g. {5,7,7} and 7 gives 2.
        int sameCardN = 0;

        for(var i = 0; i < Instance.gachaResultId.Length;i++){
            if(Instance.gachaResultId[i] == cardId){
                sameCardN ++;
            }
        }

        return sameCardN;
    }

    /// <summary>
    /// ガチャIDからデータを取得
    /// </summary>
    /// <returns>The gacha data.</returns>
    /// <param name="gachaId">Gacha id.</param>
    public SimpleJSON.JSONNode getGachaData(int gachaId)
    {
        // Linear search by gachaId; returns the first match, or null when none match.
        foreach (var g in gachaList)
        {
            if(g["gachaId"].AsInt == gachaId) return g;
        }
        return null;
    }

    /// <summary>
    /// リミットブレイク用のデータを取得
    /// </summary>
    /// <param name="cardId"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public Master_Card_Limit getMaster_CardLimit(int cardId, int count)
    {
        // Unlike the int-keyed caches, an empty row is returned without caching, so a missing
        // combination is looked up again on each call.
        var key = string.Format("{0}_{1}", cardId, count);
        if (!Instance.master_CardLimit.ContainsKey(key))
        {
            var result = new Master_Card_Limit(key);
            // Skipping the cache for empty rows keeps the cache holding only existing card and
            // count pairs.
            if (result.isEmpty) return result;
            Instance.master_CardLimit[key] = result;
        }
        return Instance.master_CardLimit[key];
    }

    /// <summary>
    /// Lazy sequence over every item id in the master names; each step goes through getMaster_Item,
    /// so iterating it also fills the cache.
    /// </summary>
    public IEnumerable<Master_Item> getAllMaster_Item()
    {
        // Built with a null name only to reach getAllMasterNames.
        var dummy = new Master_Item(null);
        foreach (var keyname in dummy.getAllMasterNames())
        {
            var key = int.Parse(keyname);
            yield return getMaster_Item(key);
        }
        yield break;
    }

    /// <summary>
    /// 任意のアイテムidからマスタデータを取得
    /// </summary>
    /// <returns>The master item.</returns>
    /// <param name="itemId">Item identifier.</param>
    public Master_Item getMaster_Item(int itemId)
    {
        // Only non-empty items are cached; an unknown id returns an empty item each time without
        // storing it.
        if (!Instance.master_Item.ContainsKey(itemId))
        {
            var item = new Master_Item(itemId.ToString());
            if (item.isEmpty) return item;
            Instance.master_Item[itemId] = item;
        }

        return Instance.master_Item[itemId];
    }

    /// <summary>
    /// リミットブレイクにかかるアイテムが一つかあらかじめ決まっているので代入
    /// </summary>
    /// <returns>The master item.</returns>
    /// <param name="itemId">Item identifier.</param>
    public Master_Item getMaster_Item_ForLimitBreak(int targetItemType, int targetWeaponId, int targetElementId, int targetRarity)
    {
        // Scans item ids 1 to 99 for the first item matching all four fields, and falls back to
        // item 0 when none match.
        for (int i = 1; i < 100; i++)
        {
            Master_Item mi = getMaster_Item(i);
            int itemType = mi.type;       // アイテム種コード
            int weaponId = mi.weaponId;        // 武器コード
            int elementId = mi.element;        // 属性
            int rarity = mi.rarity;          // レアリティ
            if (itemType == targetItemType &&
                weaponId == targetWeaponId &&
                elementId == targetElementId &&
                rarity == targetRarity)
            {
                return mi;
            }
        }
        return getMaster_Item(0);
    }

    /// <summary>
    /// ユーザーデータに所有アイテムを追加
    /// </summary>
    /// <param name="userItem"></param>
    public void setUser_Item(User_Item userItem)
    {
        // Replaces any entry with the same itemId.
        Instance.user_Item[userItem.itemId] = userItem;
    }

    /// <summary>
    /// カードからチームへ
    /// </summary>
    /// <param name="cardIndex"></param>
    /// <param name="teamId"></param>
    /// <returns></returns>
    public IEnumerator setCardToTeam(int cardId, int teamNo, int teamPosition)
    {
        // Yields once and changes nothing; none of its parameters are used.
        yield return null;
    }

    /// <summary>
    /// ガチャアイテムを使用した時にアイテムを消費させる
    /// </summary>
    /// <param name="item"></param>
    public void clearUser_Item()
    {
        // Empties the owned item table, e.g. before a fresh item list is stored again item by
        // item.
        Instance.user_Item.Clear();
    }

    /// <summary>
    /// ユーザーデータにアイテム情報を反映させる。
    /// </summary>
    /// <param name="node"></param>
    public void setUser_Item(SimpleJSON.JSONNode node)
    {
        // id and num from the server node; missing fields become 0.
        User_Item userItem = new User_Item(node["id"].AsInt);   // アイテムID
        userItem.haveN = node["num"].AsInt;                             // 所有数

        Instance.user_Item[userItem.itemId] = userItem;
    }

    public User_Team getUser_Team(int teamIdx)
    {
        // Wraps negative indexes into range before the modulo: with 5 teams, -1 becomes -1 +
        // (1+4)/5*5 = 4, so -1 selects the last team.
        if (teamIdx < 0) teamIdx += (Mathf.Abs(teamIdx) + user_Team.Length - 1) / user_Team.Length * user_Team.Length;
        // Non-negative indexes wrap with modulo, e.g. 7 with 5 teams selects team 2.
        teamIdx %= user_Team.Length;
        return user_Team[teamIdx];
    }

    public int getCurrentTeamIdx()
    {
        // Converts the 1-based party id to a 0-based array index.
        return currentPartyId - 1;
    }

    public User_Team getCurrentUser_Team()
    {
        // No wrap here, unlike getUser_Team, so currentPartyId must lie between 1 and the team
        // count.
        return user_Team[currentPartyId - 1];
    }

    /// <summary>
    /// チーム情報利用時の送出
    /// </summary>
    /// <param name="positionId"></param>
    /// <returns></returns>
    public void setSupportPosition(int positionId)
    {
        // Stores a support player id in currentSupportID under the position parameter's name;
        // setSupportPlayer writes the same field.
        user_Player.currentSupportID = positionId;
    }

    public void setCurrentPartyId(int id)
    {
        Instance.currentPartyId = id;
    }

    /// <summary>
    /// 戦闘チーム情報の設定
    /// </summary>
    /// <param name="party"></param>
    public void setTeam_Data(SimpleJSON.JSONNode party)
    {
        // partyId is 1-based, so party 1 replaces user_Team[0]; the team array must already be
        // sized by InitializeData.
        int partyId = party["partyId"].AsInt;
        Instance.user_Team[partyId-1] = new User_Team(party);
    }

    /// <summary>
    /// ユーザーデータからアイテム情報を取得。
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    public User_Item getUser_Item(int itemId)
    {
        // Missing items get a default entry that is stored, so later changes to it are kept.
        if (!Instance.user_Item.ContainsKey(itemId))
        {
            Instance.user_Item[itemId] = new User_Item(itemId);
        }
        return Instance.user_Item[itemId];
    }

    /// <summary>
    /// Snapshot of the item ids, including defaults inserted by getUser_Item.
    /// </summary>
    public int[] getUser_Item_Keys()
    {
        return Instance.user_Item.Keys.ToArray();
    }

    /// <summary>
    /// ユーザーデータからサポート情報を取得。
    /// </summary>
    /// <param name="playerId)"></param>
    /// <returns></returns>
    public User_SupportPlayer getUser_SupportPlayer(int playerId)
    {
        // Returns null rather than a default when the player is not in the support list.
        if (Instance.user_SupportPlayer.ContainsKey(playerId))
        {
            return Instance.user_SupportPlayer[playerId];
        }
        return null;
    }

    /// <summary>
    /// Fetches the friend list only when it has never been loaded; a loaded empty dictionary is not
    /// fetched again.
    /// </summary>
    public IEnumerator InitUser_FriendPlayer()
    {
        if(Instance.user_FriendPlayer == null)
        {
            Instance.AddCallAPI(HousamoAPIFactory.GetFriendList());
            yield return Instance.APICall();
        }
    }

    /// <summary>
    /// Same fetch-once rule as InitFriendPlayer, for pending friend requests.
    /// </summary>
    public IEnumerator InitUser_FriendRequest()
    {
        if (Instance.user_FriendRequest == null)
        {
            Instance.AddCallAPI(HousamoAPIFactory.GetFriendRequestList());
            yield return Instance.APICall();
        }
    }

    public User_SupportPlayer getPlayerFromAllType(int playerId)
    {
        // Quests that disallow support never resolve a supporter.
        if (Instance.user_Quest.supportOK == 0) return null;

        // ロード時にサポートを確認した時点の情報
        User_SupportPlayer supporter = getUser_SupportPlayer(playerId);
        // Support list entries win over the friend list when both know the player.
        if (supporter != null) return supporter;

        // ロード順保障がないっぽいので一応nullチェック
        if (Instance.user_FriendPlayer != null && Instance.user_FriendPlayer.ContainsKey(playerId)) return Instance.user_FriendPlayer[playerId];

        // Not found in either source.
        return null;
    }

    /// <summary>
    /// Builds a support player from JSON. Construction errors and duplicate ids are logged and
    /// return false instead of propagating.
    /// </summary>
    public bool addUserSupportPlayer(SimpleJSON.JSONNode node)
    {
        if (node == null) return false;
        try
        {
            User_SupportPlayer supporter = new User_SupportPlayer(node);
            return addUserSupportPlayer(supporter);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Support add error. " + e.Message);
            return false;
        }
    }
    public bool addUserSupportPlayer(User_SupportPlayer player)
    {
        if (player == null) return false;
        // Dictionary.Add throws on a playerId already present; the JSON overload catches that,
        // while this overload lets it propagate.
        Instance.user_SupportPlayer.Add(player.playerId, player);
        return true;
    }

    ///<summary>
    ///フィールドやクエスト中で表示する変数はゲッターではなくメソッドの呼び出しに抑えます
    ///ゲーム時に使用しないものは追記予定
    ///</summary>
    public bool getIsGoodStatus(int statusId)
    {
        // Classifies a status as beneficial by ordered rules where the first decisive field wins;
        // e.g. damageAdd 5 with hpRecoverAdd -3 returns true, because damageAdd is checked first.
        Master_Status ms = getMaster_Status(statusId);
        if (ms.damageAdd > 0) return true;
        if (ms.damageMult > 0) return true;
        if (ms.damagedMult < 0) return true;
        if (ms.hpRecoverAdd > 0) return true;
        // A negative HP recovery decides the result as harmful before the later buff fields are
        // looked at.
        if (ms.hpRecoverAdd < 0) return false;
        if (ms.hpRecoverMult > 0) return true;
        if (ms.cpAdd > 0) return true;
        if (ms.cpAdd < 0) return false;
        if (ms.rate2UseAdd > 0) return true;

        // Reached only when none of the numeric fields decided; any of the four block flags makes
        // the status harmful.
        if (ms.noDrag == 1 || ms.noAttack == 1 || ms.noSkill == 1 || ms.noChargeSkill == 1) return false;

        // A status with all fields neutral counts as beneficial.
        return true;
    }

    /// ロード時にネット取得したフレンドリストからtrue/false
    /// 異常な呼ばれ方でペイロードだけ取得できてない場合はnullが帰ってくるのでtry/catch推奨
    public bool getIsFriend(int playerId)
    {
        // The friend list is still null before InitUser_FriendPlayer has run; this logs and
        // answers false instead of throwing.
        if (Instance.user_FriendPlayer == null)
        {
            Debug.LogError("フレンド一覧更新前にチェック処理が呼ばれました.");
            return false;
        }
        return Instance.user_FriendPlayer.ContainsKey(playerId);
    }


    /// <summary>
    /// マスタデータの中からquest情報を取得して引き渡す
    /// </summary>
    /// <param name="questId"></param>
    /// <returns></returns>
    public Master_Quest getMaster_Quest(int questId)
    {
        // Build-on-miss cache; getQuest and GetIsQuestPlayable read it directly without a null
        // check.
        if (! Instance.master_Quest.ContainsKey(questId))
        {
            Instance.master_Quest[questId] = new Master_Quest(questId.ToString());
        }

        return Instance.master_Quest[questId];
    }

    /// <summary>
    /// クエストの詳細を取得
    /// </summary>
    /// <param name="questId"></param>
    /// <returns></returns>
    public Master_QuestInfo getMaster_QuestInfo(int questId)
    {
        // Returns null for quests whose info has not arrived from the server; GetIsQuestPlayable
        // and GetQuestClearFlag handle that case.
        if (Instance.master_QuestInfo.ContainsKey(questId))
        {
            return Instance.master_QuestInfo[questId];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Linear filter over every stored quest info; the result follows the ascending quest id order
    /// of the SortedList.
    /// </summary>
    public List<Master_QuestInfo> getMaster_QuestInfoByRegionId(int regionId) {
        return Instance.master_QuestInfo.Values.Where(questInfo => questInfo.regionId == regionId).ToList();
    }

    public void setMaster_QuestInfo(SimpleJSON.JSONNode json)
    {
        // Accepts either a single quest node or a node with a "quests" array and walks the array
        // recursively, so nested groups are flattened into the table.
        if (json == null) return;

        // 子情報なし
        if (json["quests"] == null)
        {
            // A leaf is parsed from its JSON text and stored under its questId, replacing any
            // earlier info for that id.
            Master_QuestInfo quest = new Master_QuestInfo(json.ToString());
            Instance.master_QuestInfo[quest.questId] = quest;
            return;
        }
        foreach (var child in json["quests"].Childs)
        {
            // Each child may itself contain "quests", which the recursion also handles.
            setMaster_QuestInfo(child);
        }
    }

    /// <summary>
    /// マスタデータからelement情報を取得し引き渡す
    /// </summary>
    /// <param name="elementId"></param>
    /// <returns></returns>
    public Master_Element getMaster_Element(int elementId)
    {
        // Build-on-miss cache of elements.
        if (! Instance.master_Element.ContainsKey(elementId))
        {
            Instance.master_Element[elementId] = new Master_Element(elementId.ToString());
        }

        return Instance.master_Element[elementId];
    }
    /// <summary>
    /// Only elements already requested are cached, so this lists the ids seen so far, not every
    /// element in the master.
    /// </summary>
    public int[] getMaster_Element_Keys()
    {
        return Instance.master_Element.Keys.ToArray();
    }


    /// <summary>
    /// マスタデータの中からLv情報を取得して引き渡す。
    /// </summary>
    /// <param name="Lv"></param>
    /// <returns></returns>
    public Master_Lv getMaster_Lv(int Lv)
    {
        // Build-on-miss cache of the experience table by level; AddCardExp stops at the first
        // empty row.
        if (! Instance.master_Lv.ContainsKey(Lv))
        {
            Instance.master_Lv[Lv] = new Master_Lv(Lv.ToString());
        }
        return Instance.master_Lv[Lv];
    }

    /// <summary>
    /// マスターから陣形データを返す
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public Master_Formation getMaster_Formation(int key)
    {
        // Build-on-miss cache of formations.
        if (!Instance.master_Formation.ContainsKey(key))
        {
            Instance.master_Formation[key] = new Master_Formation(key.ToString());
        }
        return Instance.master_Formation[key];
    }

    /// <summary>
    /// マスタデータの中からsex情報を取得して引き渡す。
    /// </summary>
    /// <param name="sexId"></param>
    /// <returns></returns>
    public Master_Sex getMaster_Sex(int sexId)
    {
        // Build-on-miss cache of sexes.
        if (!Instance.master_Sex.ContainsKey(sexId))
        {
            Instance.master_Sex[sexId] = new Master_Sex(sexId.ToString());
        }

        return Instance.master_Sex[sexId];
    }


    /// <summary>
    /// マスタデータの中からweapon情報を取得して引き渡す。
    /// </summary>
    /// <param name="weaponId"></param>
    /// <returns></returns>
    public Master_Weapon getMaster_Weapon(int weaponId)
    {
        //同じIDの配列のインスタンスを返す
        for(var i=0; i<instance.master_Weapon.Length; i++){
            // Linear search of the weapon array from InitializeData; an unknown id falls back to
            // element 0.
            if(instance.master_Weapon[i].weaponId == weaponId){
                return instance.master_Weapon[i];
            }
        }

        //ヒットしなかったら配列番号０を返す
        return instance.master_Weapon[0];
    }

    /// <summary>
    /// マスタデータの中からskill情報を取得して引き渡す。
    /// </summary>
    /// <param name="skillId"></param>
    /// <returns></returns>
    public Master_Skill getMaster_Skill(int skillId)
    {
        // Build-on-miss cache; getSkillText still checks for null, although this always returns an
        // object.
        if (! Instance.master_Skill.ContainsKey(skillId))
        {
            Instance.master_Skill[skillId] = new Master_Skill(skillId.ToString());
        }

        return Instance.master_Skill[skillId];
    }

    /// <summary>
    /// マスタデータの中からstatus情報を取得して引き渡す。
    /// </summary>
    /// <param name="statusId"></param>
    /// <returns></returns>
    public Master_Status getMaster_Status(int statusId)
    {
        //同じIDの配列のインスタンスを返す
        for(var i=0; i<instance.master_Status.Length; i++){
            // Linear search with fallback to element 0, so getIsGoodStatus always receives an
            // object.
            if(instance.master_Status[i].statusId == statusId){
                return instance.master_Status[i];
            }
        }

        //ヒットしなかったら配列番号０を返す
        return instance.master_Status[0];
    }

    /// <summary>
    /// データマネージャの配下にあるscenarioMemoryFlag値を管理する。（セーブ命令）
    /// </summary>
    public void set_scenarioMemoryFlag(bool flag)
    {
        // Writes the field on the cached instance, so Instance must already have been resolved.
        instance.scenarioMemoryFlag = flag;
    }

    /// <summary>
    /// データマネージャの配下にあるscenarioMemoryFlag値を管理する。（ロード命令）
    /// </summary>
    /// <returns><c>true</c>, if flag was geted, <c>false</c> otherwise.</returns>
    public bool get_scenarioMemoryFlag()
    {
        // Returns the stored flag.
        if(instance.scenarioMemoryFlag == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// IDから名前を引けるよう作成
    /// 
    /// </summary>
    /// <param name="id">cardId値を入れること</param>
    public string get_charaName(int cardId, bool isSupport)
    {
        // Resolves the display name through card → character. The player character shows the
        // player's own name, or the current support player's name when isSupport is set.
        int charaId = Instance.getMaster_Card(cardId).charaId;
        Master_Chara chara = Instance.getMaster_Chara(charaId);

        // 主人公の場合
        if (charaId == CSDEF.PLAYER_CHARA_ID) {
            if (isSupport) {
                // Assumes a support entry exists for currentSupportID; a missing entry gives null
                // here.
                User_SupportPlayer supporter = Instance.getUser_SupportPlayer(Instance.user_Player.currentSupportID);
                return supporter.playerName;
            }
            return Instance.user_Player.playerName;
        }

        // Non-player characters use the master character name.
        return chara.name;
    }

    /// <summary>
    /// userDataに現在使用しているサポート情報を追加する。
    /// </summary>
    public void setSupportPlayer(int questSupportId)
    {
        // Records the chosen support in both the player and the quest selection, then copies the
        // support's leader card into the current team.
        Instance.user_Player.currentSupportID = questSupportId;
        Instance.user_QuestSelect.supportId = questSupportId;

        // サポートを利用する。
        User_SupportPlayer thisSupportData = Instance.getUser_SupportPlayer(questSupportId);
        // The lookup result is used below without a null check, so the support id must be in
        // user_SupportPlayer.
        Instance.user_QuestSelect.supportPlayer = thisSupportData;

        //カードIDから、武器２つと画像データを参照し、ハートの色を変えリュックの画像をセットする。
        int supportCardID = thisSupportData.leaderCardId;
        // The leader card id is placed into the team slot reserved for support.
        Debug.Log("supportCardId: " + supportCardID);

        // supportPosition is 1-based, so position 3 writes cardId[2].
        int supportPosition = Instance.getCurrentUser_Team().supportPosition;
        // This changes the in-memory team only; nothing is posted to the server here.
        Instance.getCurrentUser_Team().cardId[supportPosition - 1] = supportCardID;
    }

    /// <summary>
    /// 指定cardIDの have値を１にする。
    /// </summary>
    /// <returns>The haveN.</returns>
    /// <param name="cardId">Card identifier.</param>
    public void set_haveN(int cardId)
    {
        // Marks the card as owned. For an unowned card the object from getUser_Card is not stored.
        User_Card userCard;
        userCard = Instance.getUser_Card(cardId);
        userCard.have = 1;
    }

    /// <summary>
    /// 指定したｃａｒｄＩＤのスキルレベルを＋１する。
    /// </summary>
    /// <param name="cardId">Card identifier.</param>
    /// <param name="addCardSkillLv">Add card skill lv.</param>
    public void set_cardSkillLv(int cardId,int addCardSkillLv){
        // Adds to the skill level of the card object returned by getUser_Card; the delta can be
        // any integer.
        User_Card userCard;
        userCard = Instance.getUser_Card(cardId);
        userCard.skillLv += addCardSkillLv;
    }

    /// <summary>
    /// 指定したｃａｒｄＩＤのリミットブレイクレベルを＋１する。
    /// </summary>
    /// <param name="cardId">Card identifier.</param>
    /// <param name="addLimitBreakLv">Add limit break lv.</param>
    public void set_cardLimitBreakLv(int cardId,int addLimitBreakLv){
        // Adds the given amount to limitBreakLv of the returned card object.
        User_Card userCard;
        userCard = Instance.getUser_Card(cardId);
        userCard.limitBreakLv += addLimitBreakLv;
    }

    /// <summary>
    /// Out-of-range or empty slots read as not support.
    /// </summary>
    public bool getIsSupportInQuest(int orderN){
        // Slot numbers at or past the end of the party list are treated as not support.
        if(Instance.user_Quest.partyMemberList.Count <= orderN)return false;
        if(Instance.user_Quest.partyMemberList[orderN] == null)return false;
        return Instance.user_Quest.partyMemberList[orderN].isSupport;
    }

    /// <summary>
    /// Returns 0 for slot numbers past the end of the party list; unlike getIsSupportInQuest, a
    /// null slot is not checked.
    /// </summary>
    public int getCardIdFromTeamInQuest(int orderN){
        if(Instance.user_Quest.partyMemberList.Count > orderN){
            return Instance.user_Quest.partyMemberList[orderN].cardId;
        }
        return 0;
    }
    /// <summary>
    /// Interpolates HP linearly from baseHp at level 1 to baseMaxHp at maxLv; e.g. 100 to 500 with
    /// maxLv 5 at level 3 gives t = 2/4 and 300. Mathf.Lerp clamps t, so levels above maxLv stay at
    /// baseMaxHp.
    /// </summary>
    public int getCardHp(int cardId, int cardLv)
    {
        Master_Card c = Instance.getMaster_Card(cardId);
        // Level 0 or below returns the base value without interpolation.
        if (cardLv <= 0) return c.baseHp;
        return Mathf.RoundToInt(Mathf.Lerp(c.baseHp, c.baseMaxHp, 1f * (cardLv - 1) / (c.maxLv - 1)));
    }
    /// <summary>
    /// Same interpolation as getCardHp using baseAtk and baseMaxAtk; e.g. 50 to 150 with maxLv 11
    /// at level 6 gives t = 0.5 and 100.
    /// </summary>
    public int getCardAtk(int cardId, int cardLv)
    {
        Master_Card c = Instance.getMaster_Card(cardId);
        if (cardLv <= 0) return c.baseAtk;
        return Mathf.RoundToInt(Mathf.Lerp(c.baseAtk, c.baseMaxAtk, 1f * (cardLv - 1) / (c.maxLv - 1)));
    }
    /// <summary>
    /// Returns 1 for every card and level.
    /// </summary>
    public int getCardSp(int cardId, int cardLv)
    {
        return 1;
    }

    /// <summary>
    /// チームのコスト合計値を取得
    /// </summary>
    /// <param name="teamId">Team identifier.</param>
    public int getTeamTotalCost(int teamId)
    {
        // Sums master costs over the team's slots, skipping the support slot because support cards
        // are not counted.
        int totalCost = 0;
        // The loop length comes from team 0's card array, so all teams must have the same slot
        // count.
        for (var i = 0; i < Instance.user_Team[0].cardId.Length; i++)
        {
            // supportPosition is 1-based; e.g. position 2 skips index 1.
            if (i != instance.user_Team[teamId].supportPosition - 1)
            {
                //足し算を始める。
                int cardId = instance.user_Team[teamId].cardId[i];
                totalCost = totalCost + instance.getMaster_Card(cardId).cost;
            }
        }
        return totalCost;
    }

    /// <summary>
    /// スキルが使用可能かどうかを返す
    /// </summary>
    /// <param name="skillOrderN"></param>
    /// <param name="inputCardId"></param>
    /// <param name="inputCardLv"></param>
    /// <param name="isSupport"></param>
    /// <returns></returns>
    public bool getCardSkillEnabled(int skillOrderN, int inputCardId, int inputCardLv, bool isSupport, bool isEnemy)
    {
        // Works out the card's limit-break count from one of three sources and unlocks the skill
        // when that count is at least skillOrderN - 1, or when the open-skill test flag is set.
        int cardId = inputCardId;

        int cardSkillId = 0;
        if (instance.getMaster_Card(cardId) != null && instance.getMaster_Card(cardId).skillId.Length > skillOrderN)
        {
            cardSkillId = instance.getMaster_Card(cardId).skillId[skillOrderN];
        }

        // Source for the count: the support player's leader card, a value derived from level for
        // enemies, or the player's own card.
        int limitBreakNo = 0;
        if (isSupport)
        {
            // Looks up the current support; a missing supporter makes every skill unavailable.
            User_SupportPlayer supporter = getPlayerFromAllType(Instance.user_Player.currentSupportID);
            if (supporter == null) return false;
            int cardLv = supporter.leaderCardLv;
            limitBreakNo = supporter.leaderCardLimitBreakLv;
        }
        else if (isEnemy)
        {
            // Enemies have no stored limit break, so one is derived from level: thresholds start
            // at 30, 40 and 50 for rarity 3 and move 5 per rarity step.
            int cardLv = inputCardLv;
            Master_Card mc = getMaster_Card(cardId);
            // E.g. rarity 4 gives thresholds 35, 45 and 55, so an enemy at level 47 counts as
            // limit break 2.
            int half = 30 + (mc.rarity - 3) * 5;
            int high = 40 + (mc.rarity - 3) * 5;
            int risky = 50 + (mc.rarity - 3) * 5;
            if (cardLv >= risky) limitBreakNo = 3;
            else if (cardLv >= high) limitBreakNo = 2;
            else if (cardLv >= half) limitBreakNo = 1;
            else limitBreakNo = 0;
        }
        else
        {
            // The player's own card level and limit-break count are read from user data.
            int cardLv = instance.getUser_Card(cardId).lv;
            limitBreakNo = instance.getUser_Card(cardId).limitBreakLv;
        }

        // E.g. skillOrderN 2 needs limit break 1 or more, while orders 0 and 1 pass for any count
        // of 0 or more.
        if (limitBreakNo >= (skillOrderN-1) || enableOepnSkillTest)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Formats "name/note/rate%" for a battle piece's skill, or the locked placeholder when the
    /// piece is null, has no skill at that order, or has not unlocked it.
    /// </summary>
    public string getSkillText(int skillOrderN, Piece piece)
    {
        // Placeholder returned for every locked or missing case below.
        string outText = "？？？（未開放）";

        // A negative order continues with the lookup unless the test flag is set; a null piece
        // always returns the placeholder.
        if (skillOrderN < 0 || piece == null) // クエストのスキルボタンは-1を渡してOPENスキル取得してるっぽいので一時的に回避コード追加
        {
            if (enableOepnSkillTest || piece == null)
            {
                return outText;
            }
        }

        // 0 means the piece has no skill at this order.
        int cardSkillId = piece.getSkillIdByOrderN(skillOrderN);

        if (cardSkillId == 0)
        {
            return outText;
        }

        Master_Skill skill = Instance.getMaster_Skill(cardSkillId);
        if (skill == null)
        {
            return outText;
        }
        Debug.Log("name: " + piece.getName() 
            + ", skillOrderN: " + skillOrderN 
            + ", enableOepnSkillTest: " + enableOepnSkillTest 
            + ", skillId: " + cardSkillId);

        // Unlock state and rate come from the piece itself rather than from the card tables.
        if (piece.isSkillEnabled(skillOrderN))
        {
            int rate2Use = piece.getSkillRate2Use(cardSkillId);
            return skill.name + "/" + skill.note + "/" + rate2Use + "%";
        }

        return outText;
    }
    
    /// <summary>
    /// Card-based version: it checks the card, its skill array, the order bound and the skill in
    /// turn, logging each failure, then shows the text only when getCardSkillEnabled allows it.
    /// </summary>
    public string getSkillText(int skillOrderN, int cardId, bool isSupport)
    {
        string outText = "？？？（未開放）";

        Master_Card card = Instance.getMaster_Card(cardId);
        if (card == null)
        {
            Debug.LogError("getSkillText skillOrderN:" + skillOrderN + " cardId:" + cardId + " カードが見つかりません");
            return outText;
        }

        if (card.skillId == null)
        {
            Debug.LogError("getSkillText skillOrderN:" + skillOrderN + " cardId:" + cardId + " skillId配列がnullです");
            return outText;
        }

        // Guards the index used by card.skillId[skillOrderN] below and by getSkillRate2Use.
        if (card.skillId.Length <= skillOrderN)
        {
            Debug.LogError("getSkillText skillOrderN:" + skillOrderN + " cardId:" + cardId + " skillLength:" + card.skillId.Length + " 配列をオーバーしています");
            return outText;
        }

        Master_Skill skill = Instance.getMaster_Skill(card.skillId[skillOrderN]);
        if (skill == null)
        {
            Debug.LogError("getSkillText skillOrderN:" + skillOrderN + " cardId:" + cardId + " skillId:" + card.skillId[skillOrderN] + " スキルが見つかりません");
            return outText;
        }

        // The player's own card level is passed on; for support cards getCardSkillEnabled reads
        // the supporter's data instead.
        int lv = Instance.getUser_Card(cardId).lv;
        int limitBreakLv = Instance.getUser_Card(cardId).limitBreakLv;

        if (getCardSkillEnabled(skillOrderN, cardId, lv, isSupport, false))
        {
            int rate2Use = getSkillRate2Use(skillOrderN, cardId);
            return skill.name + "/" + skill.note + "/" + rate2Use + "%";
        }
        return outText;
    }
    
    /// <summary>
    /// Scales the skill's base rate by the player's skill level as a percentage bonus and caps the
    /// result at 100.
    /// </summary>
    public int getSkillRate2Use(int skillOrderN, int cardId)
    {
        Master_Card card = Instance.getMaster_Card(cardId);
        Master_Skill skill = Instance.getMaster_Skill(card.skillId[skillOrderN]);
        // E.g. rate2Use 40 with skillLv 25 gives round(40 × 1.25) = 50; the float division keeps
        // fractional bonuses.
        int output = (int)Mathf.Round(skill.rate2Use * (1 + getUser_Card(cardId).skillLv / 100.0f));
        // A base rate of 90 at skillLv 20 would give 108, so it is capped to 100.
        if (output > 100) output = 100;
        return output;
    }

    /// <summary>
    /// レスポンスJSONデータを格納
    /// </summary>
    /// <param name="resultData"></param>
    public void setGachaResult(SimpleJSON.JSONNode resultData)
    {
        // Cleared first so readers never see the previous result while the new one is being
        // handled.
        Instance.gachaResult = null;
        // On failure the server's message is kept; the full response is still stored below.
        if (!resultData["result"].AsBool)
        {
            Instance.gachaErrorMessage = resultData["errorMessage"].Value;
        }
        Instance.gachaResult = resultData;
    }
    #endregion

    //-----
    //通信命令
    //-----
    List<HousamoAPI> _callApis = new List<HousamoAPI>();

    /// <summary>
    /// Queues an API for the next APICall; null is ignored. The queue is shared, so whichever
    /// APICall runs next sends everything queued so far.
    /// </summary>
    public void AddCallAPI(HousamoAPI api)
    {
        if(api != null)
        {
            _callApis.Add(api);
        }
    }

    /// <summary>
    /// Runs the queued APIs with no minimum wait.
    /// </summary>
    public IEnumerator APICall()
    {
        yield return APICall(null);
    }

    /// <summary>
    /// 任意規定数APIコールを並行して処理を行います。
    /// 
    /// ダウンロード関係の処理は含まれていません。
    /// </summary>
    /// <returns>The APs the call.</returns>
    public IEnumerator APICall(WaitForSeconds waitSec)
    {
        // ロード画像開始
        GameObject loadCanvas = Instantiate(loadCanvasPrefab, this.transform.position, Quaternion.identity);

        // 最低何秒待たせるか
        if(waitSec != null) yield return waitSec;

        // APIをコール
        foreach(var api in _callApis)
        {
            // Every queued API starts at once as its own coroutine, so no order between them is
            // guaranteed.
            StartCoroutine(
                api.start()
            );
        }

        // 終了を待つ。
        while(true)
        {
            // Polls each frame until every queued API reports isDone, whether it succeeded or
            // failed.
            bool isAllFinished = true;

            foreach(var api in _callApis)
            {
                if(!api.isDone)
                {
                    isAllFinished = false;
                    break;
                }
            }
            // Exits only when every API is done; there is no timeout.
            if(isAllFinished)
            {
                break;
            }
            yield return null;
        }

        // Cleared only after all finish, so APIs queued from inside success callbacks before this
        // point are dropped without being sent.
        _callApis.Clear();

        // ロード画像おわり
        Destroy(loadCanvas);
    }

    //--------
    // * ファーストオープン　データの取得
    //--------
    /// <summary>
    /// 起動時のマスターデータ更新。更新されたテーブルだけを取得して保存する。
    /// downloadPercentは全テーブルを通した進み具合（0-100）
    /// </summary>
    public IEnumerator FirstDownload()
    {
        // Resets the progress fields so the UI starts from 0 on each run.
        isFirstDownloadAllCompleted = false;
        isDownloadedFalse = false;
        downloadPercent = 0;
        downloadSummaryCount = 0;
        downloadCompleteCount = 0;

        // 更新されたテーブル一覧を取得
        int masterDataVersion = 0;
        // Filled by the list callback with the names of the tables that need updating.
        List<string> tables = new List<string>();
        // The callback returns false when the result is missing or false, which leaves isSuccess
        // false and marks the download as failed.
        HousamoAPI checkApi = HousamoAPIFactory.GetMasterDataList().setFuncSuccess(
            (JSONNode json) =>
            {
                if (json == null) return false;
                if (json["result"] == null) return false;
                if (!json["result"].AsBool) return false;

                // The version is captured here and saved only after every table is stored.
                masterDataVersion = json["masterDataVersion"].AsInt;
                tables.Clear();
                foreach (JSONNode table in json["tables"].Childs)
                {
                    tables.Add(table.Value);
                }
                return true;
            }
        );
        // The list request has to finish before the table loop, since the loop reads tables.
        Instance.AddCallAPI(checkApi);
        yield return StartCoroutine(Instance.APICall());
        // A failed list leaves tables empty, so the loop below is skipped.
        if (!checkApi.isSuccess) isDownloadedFalse = true;

        // テーブルごとに取得して保存
        downloadSummaryCount = tables.Count;
        // Tables are fetched one at a time, each with its own APICall, so the loading canvas
        // appears once per table.
        foreach (string table in tables)
        {
            // Copied into a local so each closure captures its own table name.
            string tableName = table;
            HousamoAPI getApi = HousamoAPIFactory.GetMasterData(tableName, string.Empty)
            .setFuncDownloading((WWW www) =>
            {
                // Progress counts finished tables plus the current table's fraction; e.g. 1 of 4
                // done with the current one at 0.5 gives (1 + 0.5) × 100 / 4 = 37.5.
                downloadPercent = (downloadCompleteCount + www.progress) * 100f / downloadSummaryCount;
                return true;
            })
            .setFuncSuccess((JSONNode json) =>
            {
                // Saving happens inside the success callback, so a failed save marks this API
                // unsuccessful.
                return HousamoAPI.SaveMasterData(tableName, json);
            });
            Instance.AddCallAPI(getApi);
            yield return StartCoroutine(Instance.APICall());
            // One failed table marks the whole run failed but does not stop the remaining tables.
            if (!getApi.isSuccess) isDownloadedFalse = true;

            // Counted even on failure so the progress bar still reaches its end.
            downloadCompleteCount++;
            downloadPercent = downloadCompleteCount * 100f / downloadSummaryCount;
        }

        // 全部保存できたときだけバージョンを進める（失敗したら次回の起動で取り直す）
        if (!isDownloadedFalse)
        {
            // The version is saved only when every table succeeded, so a partial run is retried in
            // full next time.
            HousamoAPI.SaveMasterDataVersions(masterDataVersion);
        }

        // 読み込み済みのマスタは読み直す
        if (tables.Count > 0)
        {
            // Drops cached rows so the next lookups rebuild them from the newly saved tables.
            // master_QuestInfo and master_guildRank are not touched.
            master_Chara.Clear();
            master_Card.Clear();
            master_CharaCardRelation.Clear();
            master_Item.Clear();
            master_CardLimit.Clear();
            master_Element.Clear();
            master_Sex.Clear();
            master_Lv.Clear();
            master_Rank.Clear();
            master_Skill.Clear();
            master_Quest.Clear();
            master_Region.Clear();
            master_Formation.Clear();
        }
        // Forced to 100 also when there were no tables, where the loop never set it.
        downloadPercent = 100;

        // アセットバージョンの読み込み
        yield return StartCoroutine(Master_AssetVersion_Manager.Instance.Initialize());

        // Set last, after the asset version manager has loaded, so waiting code can also use
        // bundle versions.
        isFirstDownloadAllCompleted = true;
    }

    /// <summary>
    /// Sends the login request; response handling lives in the API object.
    /// </summary>
    public IEnumerator GetAccountLogin()
    {
        Instance.AddCallAPI(
            HousamoAPIFactory.GetAccountLogin()
        );
        yield return Instance.APICall();
    }

    //--------
    // * チュートリアル進捗の送信
    //--------
    public IEnumerator PostSetTutorialProgress(int progress)
    {
        // Reports tutorial progress to the server; this method does not touch the local
        // tutorialProgress value.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostAccountTutorialProgress(progress)
        );
        yield return Instance.APICall();
    }

    //--------
    // * ユーザーデータの取得
    //--------
    //　起動時やランダムでのログイン状態
    public IEnumerator GetUserData()
    {
        // Queues the status, characters, cards, items, parties, regions and quests requests, then
        // runs them together in one APICall.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserStatus()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCharacterList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCardList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserItemList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetPartyList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestRegionList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestQuestList()
        );
        // All seven requests run in parallel; their responses are applied by each API object.
        yield return Instance.APICall();
    }

    /// <summary>
    /// マイページに行く直前での情報取得
    /// </summary>
    /// <returns></returns>
    public IEnumerator GetMypageInfo()
    {
        // マスターデータ強制更新の可能性があるのでチェック
        bool isNewMasterDataRelease = false;

        // Same seven requests as GetUserData. The status request also watches for a new
        // master-data release flag.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserStatus()
            .setFuncNewMasterDataRelease((HousamoAPI api) => {
                isNewMasterDataRelease = true;
                return true;
            })
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCharacterList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCardList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserItemList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetPartyList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestRegionList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestQuestList()
        );

        // The login request is added only when a day has passed since the last login bonus was
        // received, so the bonus is claimed at most once a day from this page.
        if (TimeLib.isDayPassed(Instance.user_LoginBonus.lastLoginReceivedTime.UnixtimeToDateTime()))
        {
            Instance.AddCallAPI(
                HousamoAPIFactory.GetAccountLogin()
            );
        }

        // Everything queued above runs in one parallel batch.
        yield return StartCoroutine(Instance.APICall());

        // A new master-data release sends the player back to the Title scene, where the data is
        // downloaded again.
        if (isNewMasterDataRelease)
        {
            // The popup has only an OK button, so the player cannot stay on the current page.
            var popup = PopupWindowManager.CreateWindow();
            popup.AddMessage("ゲームデータが更新されました。");
            popup.AddMessage("更新処理を行います。");
            popup.AddButton("OK", (string val) =>
            {
                // Loading the title scene restarts the startup flow, including FirstDownload.
                SceneManager.LoadScene("Title");
            });
            popup.Show();
        }
        yield return null;
    }

    //--------------
    // *　サポート情報取得
    //--------------
    public IEnumerator GetQuestSupportList(int questId)
    {
        // Fetches the support candidates for the quest; the response is applied by the API object.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestSupportList(questId)
        );
        yield return Instance.APICall();
    }

    //--------
    // * チーム設定
    //--------
    public IEnumerator PostPartySetParty(User_Team team)
    {
        // Posts the given team setup to the server.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostSetParty(team)
        );
        yield return Instance.APICall();
    }

    //--------
    // * ガチャ一覧取得
    //--------
    public IEnumerator GetGachaList()
    {
        // Fetches the gacha list; the response is applied by the API object, presumably into
        // gachaList.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetGachaList()
        );
        yield return Instance.APICall();
    }

    /// <summary>
    /// ガチャ結果の取得
    /// </summary>
    /// <returns>The gacha result.</returns>
    public IEnumerator GetGachaResult(int gachaId, int priceTypeId)
    {
        // Runs the gacha first, then moves the tutorial from step 5 to 6 when needed, then
        // refreshes cards and items with at least one second of loading overlay.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostGachaExec(gachaId, priceTypeId)
        );
        yield return Instance.APICall();

        // Only tutorial step 5 triggers the progress post, which waits before the refresh below.
        if (Instance.tutorialProgress == 5)
        {
            yield return StartCoroutine(
                Instance.PostSetTutorialProgress(6)
            );
        }

        // Owned cards and items change after a gacha, so both lists are fetched again.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCardList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserItemList()
        );
        // The one-second minimum keeps the loading overlay on screen at least that long.
        yield return Instance.APICall(new WaitForSeconds(1.0f));
    }

    //--------
    // * クエスト　バトル開始、終了
    //--------
    /// <summary>
    /// バトル開始
    /// </summary>
    /// <returns>The start.</returns>

    public IEnumerator PostBattleStart(int questId, int partyId, int supportId)
    {
        // Starts a battle with the chosen party and support.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostBattleStart(questId, partyId, supportId)
        );
        yield return Instance.APICall();
    }

    /// <summary>
    /// バトル終了
    /// </summary>
    /// <returns>The battle clear.</returns>
    /// <param name="questId">Quest identifier.</param>
    public IEnumerator PostBattleClear(int questId)
    {
        // No extra parameters are sent with the clear request.
        Dictionary<string, string> add_params = null;
        Instance.AddCallAPI(
            HousamoAPIFactory.PostBattleClear(questId, add_params)
        );
        yield return Instance.APICall();
    }

    //--------
    // * カード強化
    //--------
    public IEnumerator PostCardPowerUp(int cardId, List<int> useItems, Func<SimpleJSON.JSONNode, bool> successFunc, Func<WWW, HousamoAPI.ErrorCode, string, bool> errorFunc)
    {
        // Runs the strengthen request with the caller's success and error handlers, then reloads
        // cards and items with a one-second minimum overlay.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostCharacterStrengthenCard(cardId, useItems).setFuncSuccess(successFunc).setFuncError(errorFunc)
        );
        yield return Instance.APICall();

        // Run as a second batch so the refreshed lists come after the server has applied the
        // upgrade.
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCardList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserItemList()
        );
        // At least one second of loading overlay.
        yield return Instance.APICall(new WaitForSeconds(1.0f));
    }

    //--------
    // * カードスキル強化
    //--------
    /// <summary>
    /// カードスキルの強化を行う
    /// </summary>
    /// <param name="cardId">Card identifier.</param>
    /// <param name="useItems">Use items.</param>
    public IEnumerator PostCardSkillUp(int cardId, List<int> useItems, Func<SimpleJSON.JSONNode, bool> successFunc, Func<WWW, HousamoAPI.ErrorCode, string, bool> errorFunc)
    {
        // Same two-batch pattern as PostCardPowerUp, for skill strengthening.
        Instance.AddCallAPI(
            HousamoAPIFactory.PostCharacterStrengthenSkill(cardId, useItems).setFuncSuccess(successFunc).setFuncError(errorFunc)
        );
        yield return Instance.APICall();

        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserCardList()
        );
        Instance.AddCallAPI(
            HousamoAPIFactory.GetUserItemList()
        );
        yield return Instance.APICall(new WaitForSeconds(1.0f));
    }

    /// <summary>
    /// Copies quest master fields into the shared user_Quest and returns the master row. user_Quest
    /// is overwritten in place, so only one quest can be staged at a time.
    /// </summary>
    public Master_Quest getQuest(int questId){
        Master_Quest quest = Instance.getMaster_Quest(questId);
        // getMaster_Quest always returns an object, so this branch is not reached in practice.
        if(quest == null){
            return null;
        }

        // A reference to the shared object, not a copy; every field below changes user_Quest
        // directly.
        User_Quest model = Instance.user_Quest;
        model.questId = quest.questId;                                                    // クエストID
        model.label = quest.label;
        model.name = quest.name;    // クエストの名前
        model.spotName = quest.spotName;                                // クエストの名前（マップ上に登場する）
        model.regionId = quest.regionId;

        model.supportOK = quest.supportOK;

        model.maxColumn = quest.maxColumn;                                // 横幅
        model.maxRow = quest.maxRow;                                        // 縦幅
        model.charaId = quest.charaId;                                        // 中ボスの絵を表示
        model.apCost = quest.apCost;                                        // 消費AP

        // Stored as a string label derived from the numeric quest type.
        model.questType = Master_QuestInfo.ConvertQuestTypeToString((Master_QuestInfo.QuestType)quest.questType);       // クエストの種類

        model.phaseN = quest.phaseN;                                            // フェーズ
        model.exp = quest.exp;                                                // 取得経験値
        model.rankExp = quest.rankExp;                                            // 取得ランク経験値
        
        // A new prize object replaces the old one, so no field carries over from the previous
        // quest.
        model.firstClearPrise = new User_Quest.FirstClearPrise();
        model.firstClearPrise.id = quest.itemId1st;
        model.firstClearPrise.num = quest.itemN1st;
        // First-clear prize ids above 100000 are treated as cards, all others as items; e.g.
        // 100001 is a card and 500 an item.
        if(model.firstClearPrise.id > 100000)
        {
            model.firstClearPrise.type = User_Quest.FirstClearPrise.Type.CARD;
        }else{
            model.firstClearPrise.type = User_Quest.FirstClearPrise.Type.ITEM;
        }

        model.battleBg = quest.battleBg;                                        // バトル背景の割り当て
        // Returns the master row; the caller reads the staged data from user_Quest.
        return quest;
    }

    /// <summary>
    /// カードの詳細を表示する。
    /// </summary>
    /// <returns>The card info.</returns>
    /// <param name="CardButtonPrefab">Card button prefab.</param>
    /// <param name="showCardId">Show card id.</param>
    #region カード情報表示
    public IEnumerator ShowCardInfo(GameObject CardButtonPrefab, int showCardId)
    {
        // Fills a card button: image size and position from the master, a text block with names,
        // HP, attack, level and cost, then the sprite loaded asynchronously.
        int charaId = Instance.getMaster_Card(showCardId).charaId;
        int cardLv = Instance.getUser_Card(showCardId).lv;
        int imageSize_x = 0;
        int imageSize_y = 0;
        // Every card image lives under the fg_ prefix, which getResourceUrl maps to the foreground
        // folder.
        string imageName = "fg_" + Instance.getMaster_Card(showCardId).filename;   // Imageの呼び出し

        // The name starts with "fg_", so "01" cannot be at index 0 and values below 1 mean "01" is
        // absent; those images use the landscape size 904×640, names containing "01" the portrait
        // 640×902.
        if (imageName.IndexOf("01") < 1)
        {
            imageSize_x = 904; //Imageのサイズ指定
            imageSize_y = 640;  //Imageのサイズ指定

        }
        else
        {
            imageSize_x = 640; //Imageのサイズ指定
            imageSize_y = 902;  //Imageのサイズ指定

        }

        // 表示位置取得 MasterData CardImage CSVからの座標取得
        int imageLocalPosition_x = Instance.getMaster_Card(showCardId).cardCenterX;
        // Center offsets come from the card master and position the image inside its frame.
        int imageLocalPosition_y = Instance.getMaster_Card(showCardId).cardCenterY;

        // A card with charaId 0 gets a fixed placeholder size and empty text.
        if (charaId != 0)
        {
            // The child objects must be named CardImage and CardText, or FindChild returns null
            // and these lines throw.
            CardButtonPrefab.transform.FindChild("CardImage").GetComponent<Image>().rectTransform.sizeDelta
                    = new Vector2(imageSize_x, imageSize_y);
            CardButtonPrefab.transform.FindChild("CardImage").GetComponent<Image>().rectTransform.localPosition
                    = new Vector2(imageLocalPosition_x, imageLocalPosition_y);
            // The text is built in steps, each appending to the previous value: name, character
            // name, HP, attack, level, then cost.
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                    = Instance.getMaster_Card(showCardId).name + "\n";
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                = CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text + Instance.getMaster_Chara(charaId).name + "\n";
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                = CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text + "体" + Instance.getCardHp(showCardId, cardLv);
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                = CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text + "/霊" + Instance.getCardAtk(showCardId, cardLv);
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                = CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text + "Lv" + Instance.getUser_Card(showCardId).lv + "\n";
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                = CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text + "Cost" + Instance.getMaster_Card(showCardId).cost;
        }
        else {
            // Placeholder size for cards with no character.
            CardButtonPrefab.transform.FindChild("CardImage").GetComponent<Image>().rectTransform.sizeDelta
                        = new Vector2(400, 563);
            CardButtonPrefab.transform.FindChild("CardText").GetComponent<Text>().text
                        = ("");
        }

        // 非同期に画像
        yield return StartCoroutine(
            Instance.GetSpriteOnImageFromBundle (
                imageName ,
                CardButtonPrefab.transform.FindChild("CardImage").GetComponent<Image>()
            )
        );

        // The sprite load above is yielded, so the image is assigned by the time this coroutine
        // ends.
        yield return null;
    }
    #endregion

    #region  カード音声再生
    /// <summary>
    /// Uses the player's chosen voice set.
    /// </summary>
    public void PlayCardVoice(int cardId, string voiceType)
    {
        PlayCardVoice(cardId, voiceType, Instance.user_Player.voiceType);
    }
    /// <summary>
    /// Picks and plays a voice clip name from the card and voice type. Player cards use fixed or
    /// voice-set names, and other cards use their character file name; both have a random small or
    /// large variant for "damaged".
    /// </summary>
    public void PlayCardVoice(int cardId, string voiceType, int voiceId)
    {
        // 星組はしゃべってはならぬ
        if (getMaster_Card(cardId).rarity < 3) return;

        // Player cards are recognised by "player" in the card file name.
        if (getMaster_Card(cardId).filename.Contains("player"))
        {
            if (voiceType.Contains("battlestart"))
            {
                // Random.Range with ints excludes the upper bound, so this picks 1 or 2.
                int num = UnityEngine.Random.Range(1, 3);
                BGMManager.Instance.PlayVoice("voice_salomon_battlestart" + num);
            }
            else if (voiceType.Contains("battlewin"))
            {
                int num = UnityEngine.Random.Range(1, 3);
                BGMManager.Instance.PlayVoice("voice_salomon_battlewin" + num);
            }
            else if (voiceType.Contains("damaged"))
            {
                // 0 or 1 picks the small or the large damage clip with equal chance.
                int num = UnityEngine.Random.Range(0, 2);
                if (num == 0) BGMManager.Instance.PlayVoice("voice_player" + voiceId + "_damagedsmall");
                else BGMManager.Instance.PlayVoice("voice_player" + voiceId + "_damagedlarge");
            }
            else
            {
                // All other types use the voice set, e.g. voiceId 2 and "attack" gives
                // "voice_player2_attack".
                BGMManager.Instance.PlayVoice("voice_player" + voiceId + "_" + voiceType);
            }
            return;
        }

        // Non-player cards speak with their character's voice files.
        int charaId = getMaster_Card(cardId).charaId;
        string filename = getMaster_Chara(charaId).filename;
        // 生徒会長水野アレン
        if (filename.Contains("ikutoshi"))
        {
            // Characters whose file name contains this marker use the card's file name instead, so
            // each card of that character has its own voices.
            filename = Instance.getMaster_Card(cardId).filename;
        }

        // Any voice type containing "damaged" picks small or large at random, just as for player
        // cards.
        if (voiceType.Contains("damaged"))
        {
            int num = UnityEngine.Random.Range(0, 2);
            if (num == 0) BGMManager.Instance.PlayVoice("voice_" + filename + "_damagedsmall");
            else BGMManager.Instance.PlayVoice("voice_" + filename + "_damagedlarge");
        }
        else
        {
            // E.g. file "abc" and type "attack" plays "voice_abc_attack".
            BGMManager.Instance.PlayVoice("voice_" + filename + "_" + voiceType);
        }
    }
    #endregion

    //--------
    // * ゲームの効性をデータをリセットする。
    //--------
    /// <summary>
    /// 起動時に設定するリセット命令
    /// </summary>
    public void InitializeData()
    {

        // ギルドランク情報の扱い
        Master_Guild_Rank.Initialize_Master_Guild_Rank();

        // Runs the static initializers for guild ranks and teams before the table arrays are
        // built.
        User_Team.Initialize_User_Team ();

        //--------
        // * 武器データの生成と格納
        //--------
        master_Weapon = new Master_Weapon [1];
        // A throwaway instance is made only to read dataSize.
        master_Weapon[0] = new Master_Weapon();
        // The array is then allocated at that size; only element 0 is created here, and its
        // Initialize method is called on that element.
        int size = master_Weapon[0].dataSize;
        // Reallocating drops the throwaway instance; element 0 is created again below.
        master_Weapon = new Master_Weapon[size];
        master_Weapon[0] = new Master_Weapon();
        // Called after the array has its final size, so the initializer runs on the element kept
        // in the array.
        master_Weapon[0].Initialize_Master_Weapon();

        //--------
        // * ステータスデータの生成と格納
        //--------
        master_Status = new Master_Status [1];
        master_Status[0] = new Master_Status ();
        // Same size-then-allocate pattern as the weapon table.
        size = master_Status[0].dataSize;
        master_Status = new Master_Status [size];
        master_Status[0] = new Master_Status ();
        master_Status[0].Initialize_Master_Status ();

        //       クエストタイプの扱い（通常/イベント/演習）
        master_QuestType = new Master_QuestType[1];
        master_QuestType[0] = new Master_QuestType ();
        // Same pattern for quest types; getMaster_QuestType falls back to element 0 of this array.
        size = master_QuestType[0].dataSize;
        master_QuestType = new Master_QuestType[size];
        master_QuestType[0] = new Master_QuestType ();
        master_QuestType[0].Initialize_Master_QuestType ();

        //---------
        // * 魔法石データの生成と格納
        //---------
        master_Stone = new Master_Stone [1];
        master_Stone[0] = new Master_Stone ();
        // Same pattern for stones.
        size = master_Stone[0].dataSize;
        master_Stone = new Master_Stone[size];
        master_Stone[0] = new Master_Stone();
        master_Stone[0].Initialize_Master_Stone ();
    }

    #region　パーティ共通
    /// <summary>
    /// 選択済みのアイテムを取得
    /// </summary>
    /// <returns>The selected item.</returns>
    public int[] getSelectedItem()
    {
        // Returns the live array, not a copy, so changes made by the caller change the selection.
        return currentSelectedItemId;
    }

    /// <summary>
    /// 新しがアイテム選択を行う。
    /// </summary>
    /// <param name="newItemId">New item identifier.</param>
    public void setSelectedItem(int newItemId)
    {
        // Fills the first empty (0) slot. With all five slots filled the new id is ignored, and an
        // id of 0 cannot be selected because 0 means empty.
        if (currentSelectedItemId[0] == 0)
        {
            currentSelectedItemId[0] = newItemId;
        }
        else if (currentSelectedItemId[1] == 0)
        {
            currentSelectedItemId[1] = newItemId;
        }
        else if (currentSelectedItemId[2] == 0)
        {
            currentSelectedItemId[2] = newItemId;
        }
        else if (currentSelectedItemId[3] == 0)
        {
            currentSelectedItemId[3] = newItemId;
        }
        else if (currentSelectedItemId[4] == 0)
        {
            // The fifth and last slot.
            currentSelectedItemId[4] = newItemId;
        }
        else
        {

        }
    }

    /// <summary>
    /// ボタンを選択解除した際にリストを配列でずらして避ける。
    /// </summary>
    /// <param name="orderN">Order n.</param>
    public void setDeselectedItem(int orderN)
    {
        //クリックしたIDを取得し、空スロット
        currentSelectedItemId[orderN] = 0;

        //配列番号が空白を起点に、順番にコピーしてシフトする。
        for(var i = orderN; i < currentSelectedItemId.Length; i++){
            // Shifts every later slot one place left and zeroes the slot it came from, keeping the
            // ids packed; e.g. [3,5,7,0,0] with orderN 1 becomes [3,7,0,0,0].
            if(i <= currentSelectedItemId.Length - 2){
                // The guard stops at the second-to-last slot, so i + 1 stays inside the array.
                currentSelectedItemId[i] = currentSelectedItemId[i+1];
                currentSelectedItemId[i+1] = 0;
            }
        }
    }

    /// <summary>
    /// Coin cost of using the selected items on a card; the item count multiplies level-up and
    /// skill-up costs, while limit break has one fixed cost.
    /// </summary>
    public int GetCoinFromSelectedItem(int cardId, int itemType)
    {
        int[] itemIds = getSelectedItem();

        // Counts filled slots only, since 0 marks an empty slot.
        int itemN = 0;
        for (int i = 0; i<itemIds.Length;i++ )
        {
            if (itemIds[i] > 0) itemN++;
        }

        if (itemType == CSDEF.ITEM_CARDLVUP)
        {
            // Level-up costs (20 × level + 100) per item; e.g. level 10 with 3 items gives 300 × 3
            // = 900.
            return (20 * Instance.getUser_Card(cardId).lv + 100) * itemN;
        }
        else if (itemType == CSDEF.ITEM_CARDSKILLUP)
        {
            // Skill-up costs (skillLv² × rarity + 100) per item; e.g. skillLv 4, rarity 3 and 2
            // items gives (48 + 100) × 2 = 296.
            int cardSkillLv = getUser_Card(cardId).skillLv;

            double coinRate = 1.0d;
            double coinExponent = 2.0d;
            double coinBias = 100.0d;
            // coinRate 1.0 and exponent 2.0 make this skillLv squared times rarity plus the 100
            // bias.
            double result =
                coinRate * System.Math.Pow(cardSkillLv, coinExponent) * getMaster_Card(cardId).rarity +
                coinBias;
            return ((int)result) * itemN;
        }
        else if (itemType == CSDEF.ITEM_CARDLIMITBREAK)
        {
            // Limit break ignores the item count: 2 × rarity × 10^(limitBreakLv + 2); e.g. rarity
            // 4 at limit break 1 gives 2 × 4 × 1000 = 8000.
            int limitBreakNo = getUser_Card(cardId).limitBreakLv;

            int rarity = getMaster_Card(cardId).rarity;
            // The cost grows tenfold with each limit break already done.
            double result = 2 * rarity * System.Math.Pow(10, limitBreakNo + 2);
            return (int)result;
        }
        return 0;
    }

    /// <summary>
    /// プレイヤーランク経験値増加
    /// </summary>
    /// <param name="exp">Exp.</param>
    public int AddRankExp(int exp)
    {
        // Adds rank experience and levels up as long as the experience reaches the current rank's
        // rankExpMax and a next rank row exists. It returns how many ranks were gained.
        int addedRank = 0;
        Instance.user_Player.playerRankExp += exp;
        // Rank 0 or below is raised to 1 before any lookup.
        if (user_Player.playerRank < 1)
        {
            user_Player.playerRank = 1;
        }
        // The loop also checks the next row, so experience above the last rank's maximum is kept
        // and no rank past the table is reached.
        Master_Rank masterRank = Instance.getMaster_Rank(Instance.user_Player.playerRank);
        // The last rank of the table has no next row to rank up to.
        while (masterRank.rankExpMax <= Instance.user_Player.playerRankExp && !Instance.getMaster_Rank(Instance.user_Player.playerRank + 1).isEmpty)
        {
            // Carries over the excess; e.g. rankExpMax 100 with 250 experience leaves 150 and
            // tries the next rank.
            Instance.user_Player.playerRankExp =  Instance.user_Player.playerRankExp - masterRank.rankExpMax;
            Instance.user_Player.playerRank ++;
            addedRank++;
            masterRank = Instance.getMaster_Rank(Instance.user_Player.playerRank);

            // Each rank-up sets max AP and current AP to the new rank's apMax, so AP is fully
            // refilled.
            Instance.user_Player.playerMaxAp = masterRank.apMax;
            Instance.user_Player.playerAp = masterRank.apMax;
        }
        // Number of ranks gained, 0 when none.
        return addedRank;
    }

    /// <summary>
    /// カード経験値増加
    /// </summary>
    /// <param name="cardId"></param>
    /// <param name="exp"></param>
    public int AddCardExp(int cardId, int exp)
    {
        // Adds card experience and raises the level step by step until the limit-break cap, the
        // end of the level table, or too little experience. The result is written back to the card
        // and the levels gained are returned.
        int addedLv = 0;

        // For an unowned card this is a temporary default, so the result is not stored in
        // user_Card.
        User_Card card = Instance.getUser_Card(cardId);
        int myExp = card.exp + exp;
        int myLv = card.lv;

        // The cap for the current limit break comes from the card-limit row; an empty row reads as
        // the default value, whatever that field holds.
        int lvMax = Instance.getMaster_CardLimit(cardId, card.limitBreakLv).lv;
        // Stops at the cap, keeping any leftover experience, which can then exceed the level's
        // expMax.
        while (lvMax > myLv)
        {
            Master_Lv lv = Instance.getMaster_Lv(myLv);
            // An empty level row ends the table, so levels beyond it cannot be reached.
            if (lv.isEmpty) break;
            if (myExp < lv.expMax) break;
            
            // E.g. expMax 100 with 230 experience gives level +1 and 130 left; the next level is
            // then checked with 130.
            myExp -= lv.expMax;
            myLv ++;
            addedLv++;
        }

        // Written back only after the loop, so the card never holds an in-between state.
        card.exp = myExp;
        card.lv = myLv;

        return addedLv;
    }

    /// <summary>
    /// Dry run of AddCardExp: the same loop and caps, but the card is not changed, so it can
    /// preview the levels gained.
    /// </summary>
    public int GetCardLvUpNByExp(int cardId, int exp)
    {
        int addedLv = 0;

        User_Card card = Instance.getUser_Card(cardId);
        int myExp = card.exp + exp;
        int myLv = card.lv;

        // The same limit-break cap as AddCardExp, so the preview and the real result match.
        int lvMax = Instance.getMaster_CardLimit(cardId, card.limitBreakLv).lv;
        while (lvMax > myLv)
        {
            Master_Lv lv = Instance.getMaster_Lv(myLv);
            if (lv.isEmpty) break;
            if (myExp < lv.expMax) break;

            myExp -= lv.expMax;
            myLv++;
            addedLv++;
        }

        return addedLv;
        
    }

    /// <summary>
    /// Experience from the selected items: each item gives 4^rarity × 5, times 1.2 when the item is
    /// all-element or matches the card's element; e.g. a rarity 2 matching item gives 16 × 5 × 1.2
    /// = 96.
    /// </summary>
    public int GetExpFromSelectedItem(int cardId)
    {
        // The card's element decides which items get the 1.2 bonus.
        int cardElementId = Instance.getMaster_Card(cardId).elementId;

        //---< 経験値取得量 >---
        float myExp = 0;

        // アイテム属性による倍率計算
        float elementRate = 0f;

        // Empty (0) slots are skipped.
        for (int j = 0; j < currentSelectedItemId.Length; j++)
        {
            if (currentSelectedItemId[j] != 0)
            {
                Master_Item item = Instance.getMaster_Item(currentSelectedItemId[j]);
                int itemRarity = item.rarity; // アイテムレアリティ
                // The all-element value counts as a match for every card.
                if (item.element == CSDEF.ELEMENT_ID_ALL)
                {
                    elementRate = 1.2f;            // アイテム属性がｕｎｉｆｏｒｍなら
                }
                else if (item.element == cardElementId)
                {
                    elementRate = 1.2f;            // アイテム属性がｕｎｉｆｏｒｍ以外で、カード属性と一致したら
                }
                else
                {
                    elementRate = 1.0f;            // アイテムの属性がｕｎｉｆｏｒｍ以外で、カード属性と一致しなかったら
                }

                // Summed as a float and truncated once at the end, so fractional bonuses from
                // several items add up before rounding down.
                myExp += Mathf.Pow(4f, itemRarity) * 5f * elementRate;
            }
        }

        return (int)myExp;
    }

    #endregion

    /// <summary>
    /// Resolves the current support player when isSupport is set, then delegates; support stays
    /// null otherwise.
    /// </summary>
    public IEnumerator ShowLargeCard(int cardId, Image charaImage, float scale, bool isSupport)
    {
        User_SupportPlayer supportPlayer = null;
        // The supporter comes from the support list or the friend list and can still be null.
        if(isSupport)
        {
            supportPlayer = Instance.getPlayerFromAllType(Instance.user_Player.currentSupportID);
        }
        yield return StartCoroutine(ShowLargeCard(cardId, charaImage, scale, supportPlayer));
    }
    /// <summary>
    /// Sizes, positions and scales a large card image, then loads its sprite. Support players swap
    /// in their leader card and body type, and the player card gets a body-type vertical shift.
    /// </summary>
    public IEnumerator ShowLargeCard(int cardId, Image charaImage, float scale, User_SupportPlayer support)
    {
        // Defaults for the portrait layout; both branches below set the size again.
        int imageSize_x = 640;
        int imageSize_y = 902;
        int imageLocalPosition_x = 0;
        int imageLocalPosition_y = -156;

        // May be replaced by the support's leader card in the portrait branch.
        Master_Card masterCard = Instance.getMaster_Card(cardId);
        string imageName = "fg_" + masterCard.filename;   // Imageの呼び出し
        // "01" absent from the name selects the landscape layout at 904×640, with no support or
        // body-type handling.
        if (imageName.IndexOf("01") < 1)
        {
            imageSize_x = 904; //Imageのサイズ指定
            imageSize_y = 640;  //Imageのサイズ指定
            imageLocalPosition_x = getMaster_Card (cardId).cardCenterX;
            imageLocalPosition_y = getMaster_Card (cardId).cardCenterY;
        }
        else
        {
            // The local player's body type is used unless a support player supplies another.
            int bodyType = instance.user_Player.bodyType;
            // With a support player, that player's leader card and body type replace the ones
            // passed in, and the image name is rebuilt through the static body-type mapping.
            if(support != null)
            {
                cardId = support.leaderCardId;
                masterCard = Instance.getMaster_Card(cardId);
                bodyType = support.playerBodyType;
                // Uses the supporter's body type rather than the local player's, which
                // getResourceRealName would apply.
                imageName = getPlayerBodyTypeResourceName("fg_" + masterCard.filename, bodyType);
            }

            imageSize_x = 640; //Imageのサイズ指定
            imageSize_y = 902;  //Imageのサイズ指定
            // Read after the possible card swap, so the offsets match the card actually shown.
            imageLocalPosition_x = getMaster_Card (cardId).cardCenterX;
            imageLocalPosition_y = getMaster_Card (cardId).cardCenterY;

            // 主人公のみ体型による補正
            if (cardId == CSDEF.PLAYER_CARD1_ID)
            {
                // Body types 1 to 4 have their own shift; any other value uses the type-5 shift.
                switch (bodyType)
                {
                    case 1: imageLocalPosition_y += CSDEF.PLAYER_CARD1_BODYTYPE1_SHIFTY; break;
                    case 2: imageLocalPosition_y += CSDEF.PLAYER_CARD1_BODYTYPE2_SHIFTY; break;
                    case 3: imageLocalPosition_y += CSDEF.PLAYER_CARD1_BODYTYPE3_SHIFTY; break;
                    case 4: imageLocalPosition_y += CSDEF.PLAYER_CARD1_BODYTYPE4_SHIFTY; break;
                    default: imageLocalPosition_y += CSDEF.PLAYER_CARD1_BODYTYPE5_SHIFTY; break;
                }
            }
        }


        // Cards below rarity 3 use an image variant with "b" appended; the length check skips
        // names of "fg_" or shorter.
        if (masterCard.rarity < 3 && imageName.Length > 3) imageName += "b";

        // Size is unscaled and scale is applied separately, so the position is also multiplied by
        // scale to stay consistent.
        charaImage.rectTransform.sizeDelta
                    = new Vector2(imageSize_x, imageSize_y);
        charaImage.rectTransform.localPosition
                    = new Vector2(imageLocalPosition_x * scale, imageLocalPosition_y * scale);
        charaImage.rectTransform.localScale
                    = new Vector2(scale, scale);

        // Goes through the shared bundle loader, which maps player names to the local body type;
        // names already containing "bodytype", as built for supports, pass through unchanged.
        yield return StartCoroutine(
            GetSpriteOnImageFromBundle(
                    imageName,
                    charaImage
            )
        );

        yield return null;
    }

    /// <summary>
    /// Resets all five selection slots to 0, i.e. empty.
    /// </summary>
    public void initializeSelectedItem()
    {
        for (int i = 0; i < currentSelectedItemId.Length; i++)
        {
            currentSelectedItemId[i] = 0;
        }
    }

    /// <summary>
    /// Label for the current sort index; values outside 0 to 4 give an empty string.
    /// </summary>
    public string GetSortTypeName()
    {
        switch (sortType)
        {
            case 0 : return "ＩＤ";
            case 1 : return "ＬＶ";
            case 2 : return "レア";
            case 3 : return "属性";
            case 4 : return "武器";
            default : return string.Empty;
        }
    }

    /// <summary>
    /// Cycles 0→1→2→3→4→0.
    /// </summary>
    public void ChangeSortType()
    {
        sortType ++;
        // Wraps after 4 so the index always matches a label in GetSortTypeName.
        if (sortType > 4) sortType = 0;
    }

    /// <summary>
    /// Plays a random voice line for a card, swapping some types for player card 1 and using
    /// "lovequest" only when the character has a lover set.
    /// </summary>
    public void PlayCardVoiceInRandom(int cardId)
    {
        int charaId = instance.getMaster_Card(cardId).charaId;
        // Int Random.Range excludes 11, so rand is 0 to 10 and every case below can occur.
        var rand = UnityEngine.Random.Range(0, 11);
        string filename = Instance.getMaster_Chara(charaId).filename;
        string voiceType = "attack";
        // Player card 1 replaces battlestart, battlewin and gacha with attack, turn and skill.
        switch (rand)
        {
            case 0: voiceType = "attack"; break;
            case 1: voiceType = (cardId != CSDEF.PLAYER_CARD1_ID) ? "battlestart" : "attack"; break;
            case 2: voiceType = (cardId != CSDEF.PLAYER_CARD1_ID) ? "battlewin" : "turn"; break;
            case 3: voiceType = "chargeskill"; break;
            case 4: voiceType = "damagedlarge"; break;
            case 5: voiceType = "damagedsmall"; break;
            case 6: voiceType = (cardId != CSDEF.PLAYER_CARD1_ID) ? "gacha" : "skill"; break;
            case 7: voiceType = "killed"; break;
            // "lovequest" needs a non-zero loverCharaId; otherwise "skill" is played.
            case 8: voiceType = (Instance.getUser_Chara(charaId).loverCharaId != 0) ? "lovequest" : "skill"; rand = (voiceType == "skill") ? 9 : 8; break;
            case 9: voiceType = "skill"; break;
            case 10: voiceType = "turn"; break;
            default: voiceType = "attack"; break;
        }

        // Goes through PlayCardVoice, so cards below rarity 3 stay silent here too.
        Instance.PlayCardVoice(cardId, voiceType);
        rand++;
        if (rand > 10) rand = 0;
    }
}
