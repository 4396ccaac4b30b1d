/*
 * Shows a detail panel for one battle piece. Open stores the piece, fills all text and small icons
 * synchronously through ShowText, then starts ShowImage. ShowImage loads the large character art
 * and background from bundles and hides the downloading overlay when both are done. The text mixes
 * the card's master data (names, element, weapon, charge skill) with the piece's live values (HP,
 * CP, attack, status effects and levels). Close and OnClickClose only deactivate the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BattleStatusManager : MonoBehaviour {
  public Image bgImage;
  public Image charaImage;
  public Text basicInfoCardNameText;
  public Text basicInfoCharaNameText;
  public Text basicInfoCardStatusText;
  public Text basicInfoCardTypeText;
  public Image cardElementImage;
  public Image cardWeaponImage;
  public Image normalAttackRangeImage;
  public Image chargeAttackRangeImage;
  // 奥義
  public Text ChargeSkillTitleText;
  public Text ChargeSkillNameText;
  public Text ChargeSkillNameRubyText;
  public Text ChargeSkillInfoText;
  // ステータス/状態異常
  public Text StatusInfoTitleText;
  public Text StatusInfoText;
  // スキル
  public Text SkillInfoTitleText;
  public Text SkillInfoText;
  // 追加スキル
  public Text SkillSlotInfoTitleText;
  public Text SkillSlotInfoText;

  /// <summary>
  /// The piece on display, set by Open and read by both ShowText and ShowImage.
  /// </summary>
  private Piece piece;

  public void Open(Piece piece) {
    this.piece = piece;
    // A null piece leaves the panel inactive and starts no loading.
    if (this.piece == null) {
      return;
    }
    this.gameObject.SetActive(true);

    DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

    ShowText();
    StartCoroutine(ShowImage(this.piece.getCardId()));
  }

  private void ShowText() {
    int cardId = piece.getCardId();
    int cardLv = piece.getCardLv();
    int cardSkillLv = piece.getCardSkillLv();
    int cardWeaponLv = piece.getCardWeaponLv();

    Master_Card masterCard = DataManager.Instance.getMaster_Card(cardId);
    int weaponId = masterCard.weaponId;
    int chargeSkillweaponId = masterCard.chargeSkillweaponId;
    int elementId = masterCard.elementId;
    int[] skillIds = new int[4];
    skillIds[0] = masterCard.skillId[0];
    skillIds[1] = masterCard.skillId[1];
    skillIds[2] = masterCard.skillId[2];
    skillIds[3] = masterCard.skillId[3];
    int charaId = masterCard.charaId;
    Master_Chara masterChara = DataManager.Instance.getMaster_Chara(charaId);
    Master_Element masterElement = DataManager.Instance.getMaster_Element(elementId);
    Master_Weapon masterWeapon = DataManager.Instance.getMaster_Weapon(weaponId);
    Master_Weapon masterChargeSkillWeapon = DataManager.Instance.getMaster_Weapon(chargeSkillweaponId);

    this.basicInfoCardNameText.text = string.Format("【{0}】", masterCard.name);
    this.basicInfoCharaNameText.text = masterChara.name;
    // For example, HP 120 of 150, level 30 and CP 40 gives "HP 120 / 150" and, on the next line,
    // "LV 30     CP 40%".
    this.basicInfoCardStatusText.text = string.Format("HP {0} / {1}\n", piece.getHp(), piece.getMaxHp())
                                      + string.Format("LV {0}     CP {1}%", cardLv, piece.getCp());
    this.basicInfoCardTypeText.text = string.Format("{0}属性/{1}\n", masterElement.name, masterWeapon.name)
                                      + string.Format("Atk {0}", piece.getAtk());

    // 奥義.
    this.ChargeSkillTitleText.text = string.Format("LV:{0}", cardWeaponLv);
    this.ChargeSkillNameText.text = masterCard.chargeSkillName;
    // Master data uses the literal "none" when the charge skill has no reading, and that case
    // shows blank.
    if (masterCard.chargeSkillNameRuby != "none") {
      this.ChargeSkillNameRubyText.text = masterCard.chargeSkillNameRuby;
    } else {
      this.ChargeSkillNameRubyText.text = string.Empty;
    }
    this.ChargeSkillInfoText.text = string.Format("敵に自属性・{0}ダメージ", masterChargeSkillWeapon.name);

    Master_Skill masterChargeSkill = DataManager.Instance.getMaster_Skill(masterCard.chargeSkillAddSkillId);
    if (!masterChargeSkill.isEmpty) {
      // Only the note text after the first "]" is appended, so "[A]Heal" adds "Heal". With no "]",
      // IndexOf returns -1 and the whole note is used.
      int index = masterChargeSkill.note.IndexOf("]");
      string addInfo = masterChargeSkill.note.Substring(index + 1);
      this.ChargeSkillInfoText.text += string.Format("+\n{0}", addInfo);
    }

    // ステータス/状態異常
    this.StatusInfoTitleText.text = "CURRENT STATUS";
    this.StatusInfoText.text = string.Empty;
    // Status ids are indexes into master_Status. Each status active on the piece adds one line
    // with its name, level, remaining turns and note.
    for (int i = 0; i < DataManager.Instance.master_Status.Length; i++) {
      if (piece.getStatusFlag(i) == true) {
        Master_Status masterStatus = DataManager.Instance.getMaster_Status(i);
        this.StatusInfoText.text += string.Format("{0}/Lv{1}/残Turn{2}/{3}\n", masterStatus.name, piece.getStatusLv(i), piece.getStatusTurn(i), masterStatus.note);
      }
    }

    // スキル.
    this.SkillInfoTitleText.text = string.Format("SKILL LV:{0}", cardSkillLv);
    // Skill slots are passed to getSkillText as 1 to 4 along with the piece, which supplies its
    // levels.
    this.SkillInfoText.text = DataManager.Instance.getSkillText(1, piece) + "\n";
    this.SkillInfoText.text += DataManager.Instance.getSkillText(2, piece) + "\n";
    this.SkillInfoText.text += DataManager.Instance.getSkillText(3, piece) + "\n";
    this.SkillInfoText.text += DataManager.Instance.getSkillText(4, piece);

    // 追加スキル.
    this.SkillSlotInfoTitleText.text = "ADDITIONAL SKILL";
    this.SkillSlotInfoText.text = "？？？";

    string weaponImageName;
    weaponImageName = DataManager.Instance.getMaster_Weapon(weaponId).filename;
    this.cardWeaponImage.GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/icon_weapon_" + weaponImageName, typeof(Sprite)) as Sprite;
    this.cardElementImage.GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;

    // The normal range image shares the weapon's filename. The charge range uses the charge-skill
    // weapon's filename, which can differ.
    this.normalAttackRangeImage.GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/range_weapon_" + weaponImageName, typeof(Sprite)) as Sprite;
    string chargeSkillWeaponImageName = DataManager.Instance.getMaster_Weapon(chargeSkillweaponId).filename;
    this.chargeAttackRangeImage.GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/range_weapon_" + chargeSkillWeaponImageName, typeof(Sprite)) as Sprite;
  }

  private IEnumerator ShowImage(int cardId) {

    User_SupportPlayer support = null;
    // For a support piece, a User_SupportPlayer is built from the piece's levels plus the support
    // player's name and body type from the battle info, then passed to ShowLargeCard. Other pieces
    // pass null.
    if (piece.isSupport) {
      User_Quest.SupportPlayer _support = PieceManager.Instance.battleManager.battleInfo.questInfo.supportPlayer;
      support = new User_SupportPlayer();
      support.leaderCardId = piece.getCardId();
      support.leaderCardLv = piece.getCardLv();
      support.leaderCardSkillLv = piece.getCardSkillLv();
      support.leaderCardWeaponLv = piece.getCardWeaponLv();
      support.leaderCardLimitBreakLv = piece.getCardLimitBreakLv();
      support.playerName = _support.playerName;
      support.playerBodyType = _support.bodyType;
    }
    yield return StartCoroutine(DataManager.Instance.ShowLargeCard(cardId, this.charaImage, 1.0f, support));


    yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_cardDetail", this.bgImage));

    // The overlay turned on in Open is hidden only after both images have loaded.
    DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
  }

  public void Close() {
    this.gameObject.SetActive(false);
  }

  public void OnClickClose() {
    Close();
  }

}
