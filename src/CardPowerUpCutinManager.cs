/*
 * Plays the power-up cut-in animation for a card and then hands the same result to the result
 * screen. Open stores the PowerUpResult, shows the loading indicator, stops the BGM and starts
 * ShowImage. ShowImage loads every sprite from bundles, lays out the item icons and then starts
 * MoveImage without waiting for it. MoveImage runs the visible sequence in order: the icon drops
 * in, a white flash swaps it for the full card, the item icons shrink and fade in, the magic
 * circle fades in and grows, and a last white-out ends in OnClickPowerUpCutinEnd. The overlay is
 * left opaque at the end; ShowImage resets its alpha on the next Open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class CardPowerUpCutinManager : MonoBehaviour
{

    public CardPowerUpResultManager cardPowerUpResultManager;
    public Image bgImage;
    public Image cardImage;
    public GameObject itemiconObject;
    public Image cardIconImage;
    public Image[] itemIconImage = new Image[5];
    public GameObject magicCircleObject;
    public Image magicCircle_in;
    public Image magicCircle_out;
    public Image whiteOutImage;

    private int totalUseItemN;
    private CardPowerUpManager.PowerUpResult result;

    public void Open(CardPowerUpManager.PowerUpResult result)
    {
        // Stored so that ShowImage, MoveImage and OnClickPowerUpCutinEnd all read the same result;
        // Open must run before any of them.
        this.result = result;

        // The loading indicator stays up until ShowImage has loaded every sprite.
        DataManager.Instance.ShowNowDownloadingObjects(true, "");

        // The BGM stays stopped through the cut-in; the result screen's OnClickPowerUpResultEnd
        // calls Replay.
        BGMManager.Instance.Stop();

        gameObject.SetActive(true);
        StartCoroutine(ShowImage());
    }

    private IEnumerator ShowImage()
    {
        // Clears the white overlay, which the previous run's final WhiteOut left opaque.
        whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, 0);

        cardIconImage.gameObject.SetActive(true);
        cardImage.gameObject.SetActive(false);

        // The item icon group starts at three times its size; MoveImage later shrinks it toward
        // 0.8.
        itemiconObject.GetComponent<RectTransform>().localScale = new Vector3(3, 3, 3);

        int imageSize_x = 640;
        int imageSize_y = 902;
        float imageScale_x = 1f; float imageScale_y = 1f;
        float imageLocalPosition_x = 0f; float imageLocalPosition_y = 0f;
        string imageName = "fg_" + DataManager.Instance.getMaster_Card(result.cardId).filename;
        // Because the name starts with "fg_", "01" can never sit at index 0, so this branch runs
        // only when "01" is absent from the name. A name with "01" after the prefix takes the else
        // branch, which scales a 640x902 portrait to 0.8 and moves it down 40 units.
        if (imageName.IndexOf("01") < 1)
        {
            //直立ポーズ以外
            Debug.Log("直立ポーズ以外であると判定");
            imageSize_x = 904;
            imageSize_y = 640;
            imageScale_x = 1.0f; imageScale_y = 1.0f;
            imageLocalPosition_x = 0.0f; imageLocalPosition_y = 0.0f;
        }
        else
        {
            //直立ポーズ
            Debug.Log("直立ポーズであると判定");
            imageSize_x = 640;
            imageSize_y = 902;
            imageScale_x = 0.8f; imageScale_y = 0.8f;
            imageLocalPosition_x = 0.0f; imageLocalPosition_y = -40f;
        }
        cardImage.rectTransform.sizeDelta = new Vector2(imageSize_x, imageSize_y);
        cardImage.rectTransform.localScale = new Vector2(imageScale_x, imageScale_y);
        cardImage.rectTransform.localPosition = new Vector2(imageLocalPosition_x, imageLocalPosition_y);

        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, cardImage.GetComponent<Image>()));

        imageName = "icon_" + DataManager.Instance.getMaster_Card(result.cardId).filename;
        // The icon sprite goes onto the child named IconButtonCharaImage under cardIconImage, not
        // onto cardIconImage itself.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, cardIconImage.transform.FindChild("IconButtonCharaImage").GetComponent<Image>()));

        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_In2", magicCircle_in));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_Out2", magicCircle_out));

        int i = 0;
        // Entries in useItems map to icon slots by position, so entry i fills itemIconImage[i].
        // This assumes useItems has no more entries than itemIconImage has slots. Non-positive IDs
        // mark empty slots and hide the icon.
        foreach (int itemId in result.useItems)
        {
            if (itemId > 0)
            {
                string imageName_item = "icon_item_" + DataManager.Instance.getMaster_Item(itemId).filename;
                itemIconImage[i].gameObject.SetActive(true);
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_item, itemIconImage[i]));
            }else{
                itemIconImage[i].gameObject.SetActive(false);
            }
            i++;
        }
        // The loop continues from where the foreach stopped and hides every slot that has no
        // matching useItems entry; null slots are skipped.
        for (; i < itemIconImage.Length; i++) {
            if(itemIconImage[i] == null){
                continue;
            }
            itemIconImage[i].gameObject.SetActive(false);
        }


        cardImage.gameObject.SetActive(false);

        //魔法陣：透明に
        magicCircle_in.color = new Color(magicCircle_in.color.r, magicCircle_in.color.g, magicCircle_in.color.b, 0f);
        // Both circles start fully transparent and are faded in together later in MoveImage.
        magicCircle_out.color = new Color(magicCircle_out.color.r, magicCircle_out.color.g, magicCircle_out.color.b, 0f);

        DataManager.Instance.ShowNowDownloadingObjects(false, "");

        BGMManager.Instance.PlaySE("se_cardPowerUp");

        //*** 移動しまーーーっす！
        StartCoroutine(MoveImage());

        // MoveImage was started without waiting for it, so this coroutine ends here while the
        // animation keeps running.
        yield return null;
    }

    private IEnumerator MoveImage()
    {
        // Screen.height / 2 is integer division, so the icon starts at the top edge of a
        // screen-centred canvas. Example: a height of 1136 gives y = 568.
        cardIconImage.rectTransform.localPosition = new Vector3(0, Screen.height / 2, 0);

        Vector3 To = new Vector3(0, 0, 0);
        Vector3 diff_v3 = To - cardIconImage.rectTransform.localPosition;
        Vector3 v = diff_v3 * 0.045f;
        // Each step moves 4.5% of the remaining distance, and the loop ends once the distance
        // measured before a step is 10 or less. From 568, the first step is about 25.6 units, and
        // it takes roughly 88 steps to get within 10.
        while (diff_v3.magnitude > 10)
        {
            diff_v3 = To - cardIconImage.rectTransform.localPosition;
            v = diff_v3 * 0.045f;
            cardIconImage.rectTransform.localPosition = new Vector3(cardIconImage.rectTransform.localPosition.x + v.x, cardIconImage.rectTransform.localPosition.y + v.y, 0);
            // Waits half of the last frame's duration between steps, so the speed of the drop-in
            // depends on the frame rate.
            yield return new WaitForSeconds(Time.deltaTime / 2f);
        }

        yield return StartCoroutine(WhiteOut());


        // The icon is swapped for the full card while the overlay is opaque, so the swap cannot be
        // seen.
        cardIconImage.gameObject.SetActive(false);
        cardImage.gameObject.SetActive(true);

        yield return StartCoroutine(WhiteOut_Reverse());

        //*** アイテムアイコンを一つにする
        float current_scale = 3f;
        float target_scale = 0.8f;
        float diff_scale = Mathf.Abs(current_scale - target_scale);
        float current_alpha = 0f;
        float target_alpha = 1f;
        float diff_alpha = 0f;
        // Shrinks at 3 per second from 3 toward 0.8 and stops within 0.05 of it or past it, which
        // takes about 0.73 s.
        while (diff_scale > 0.05f)
        {
            // diff_scale is no longer an absolute value, so once the scale passes 0.8 it turns
            // negative and ends the loop.
            current_scale -= Time.deltaTime * 3;
            diff_scale = current_scale - target_scale;
            itemiconObject.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);
            int i = 0;
            for (; i < itemIconImage.Length; i++) {
                if (i >= result.useItems.Count) {
                    continue;
                }
                if (result.useItems[i] <= 0) {
                    continue;
                }
                if (itemIconImage[i] == null) {
                    continue;
                }
                // current_alpha is shared by every visible icon and grows once per icon in each
                // step. With three icons it rises by 6 per second, and icons later in the array
                // get slightly higher alpha in the same step.
                current_alpha += Time.deltaTime * 2f;
                itemIconImage[i].color = new Color(itemIconImage[i].color.r, itemIconImage[i].color.g, itemIconImage[i].color.b, current_alpha);
            }
            yield return new WaitForSeconds(Time.deltaTime);
        }

        //*** 魔法陣を出す
        current_alpha = 0f;
        // The circle alpha rises at 4 per second and ends within 0.05 of 1 or past it, after about
        // 0.24 s. Both circles get the same value.
        target_alpha = 1f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.05f)
        {
            current_alpha += Time.deltaTime * 4f;
            diff_alpha = target_alpha - current_alpha;
            magicCircle_in.color = new Color(magicCircle_in.color.r, magicCircle_in.color.g, magicCircle_in.color.b, current_alpha);
            magicCircle_out.color = new Color(magicCircle_out.color.r, magicCircle_out.color.g, magicCircle_out.color.b, current_alpha);
            yield return new WaitForSeconds(Time.deltaTime);
        }


        yield return StartCoroutine(WhiteOut());
        yield return StartCoroutine(WhiteOut_Reverse());

        //*** リザルトへ移動
        current_scale = 1f;
        // The scale starts again at 1 whatever scale magicCircleObject had. It grows at 6 per
        // second until it is within 0.5 of 5, which takes about 0.58 s.
        target_scale = 5f;
        diff_scale = Mathf.Abs(current_scale - target_scale);
        while (diff_scale > 0.5f)
        {
            current_scale += Time.deltaTime * 6;
            diff_scale = target_scale - current_scale;
            magicCircleObject.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);
            yield return new WaitForSeconds(Time.deltaTime);
        }

        yield return StartCoroutine(WhiteOut());

        //*** リザルト開始
        OnClickPowerUpCutinEnd();

        // By this point the last WhiteOut has finished and the result screen has been opened.
        yield return null;
    }

    /// <summary>
    /// Fades the overlay in at 2 per second and stops once alpha is within 0.05 of 1 or past it,
    /// after about half a second.
    /// </summary>
    public IEnumerator WhiteOut()
    {
        float current_alpha = 0f;
        float target_alpha = 1f;
        float diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.05f)
        {
            current_alpha += Time.deltaTime * 2f;
            diff_alpha = target_alpha - current_alpha;
            whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
            Debug.Log("current_alpha: " + current_alpha + ", diff_alpha: " + diff_alpha);
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }
    /// <summary>
    /// Fades the overlay out from its current alpha at 3 per second. It stops within 0.05 of 0 or
    /// below it, so a full fade from 1 takes about 0.32 s.
    /// </summary>
    public IEnumerator WhiteOut_Reverse()
    {
        float current_alpha = whiteOutImage.color.a;
        float target_alpha = 0f;
        float diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        Debug.Log("current_alpha: " + current_alpha + ", diff_alpha: " + diff_alpha);
        while (diff_alpha > 0.05f)
        {
            current_alpha -= Time.deltaTime * 3f;
            diff_alpha = current_alpha - target_alpha;
            whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
            Debug.Log("current_alpha: " + current_alpha + ", diff_alpha: " + diff_alpha);
            yield return new WaitForSeconds(Time.deltaTime);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Hides the cut-in before the result screen opens with the same PowerUpResult.
    /// </summary>
    public void OnClickPowerUpCutinEnd() {
        Close();
        cardPowerUpResultManager.Open(result);
    }
}
