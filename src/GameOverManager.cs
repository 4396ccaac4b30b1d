/*
 * Refreshes the game-over panel every frame. While tutorialProgress is 5 or less it shows a
 * tutorial retry message and hides the continue button; otherwise it shows the combined count of
 * the two stone items along with the continue button.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverManager : MonoBehaviour {

    public Text battleGameOverText;

	void Update () {
        if (DataManager.Instance.tutorialProgress <= 5)
        {
            battleGameOverText.text = "チュートリアルバトルを\n最初からやり直しします。\n距離を取る敵に\n対しては、上の方へ\n自軍のコマを移動させ\n攻撃を当てていきましょう！\n\n\n";
            this.transform.FindChild("ContinueButton").gameObject.SetActive(false);
            this.transform.FindChild("GameOverCloseButton/Text").GetComponent<Text>().text = "再度挑戦";
        }
        else
        {
            int stoneNum = DataManager.Instance.getUser_Item(CSDEF.ITEM_STONE).haveN + DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN;
            battleGameOverText.text = "仲間ユニットが全員倒れました。\n転光石を使って復活しますか？\n現在の所持数: " + stoneNum + "個";
            this.transform.FindChild("ContinueButton").gameObject.SetActive(true);
        }
	}
}
