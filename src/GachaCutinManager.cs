/*
 * Plays an animated reveal for each gacha result stored in DataManager, one result at a time, then
 * hands over to the results screen. Open counts the results and starts Open_co, which loads the
 * sprites for the current index, sets the result image's layout and then starts PlayGachaCutin.
 * PlayGachaCutin runs the magic circle, white flash, light burst and image fade, while MoveBg,
 * ShrinkMagicCircle and WhiteOut_Reverse run alongside it. The shared flag isPlayingGachaCutin is
 * checked by every animation loop, so a tap that clears it skips to the end. A tap after a reveal
 * has finished either reloads for the next index or opens gachaResultManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GachaCutinManager : MonoBehaviour
{
    /// <summary>
    /// Opened by the tap handler once the last result has been shown, just before this object is
    /// deactivated.
    /// </summary>
    public GachaResultManager gachaResultManager;
    public Image bgImage;
    public Image gachaResultImage;
    public Image gachaDeviceWeaponImage;
    public GameObject resultGetObject;
    public Image resultGetRarityImage;
    public Image resultGetTextImage;
    public float rotatedAngle;
    /// <summary>
    /// Index into DataManager's gachaResultId and gachaResultType for the result being revealed;
    /// OnClickAllSkip sets it to 99 to jump past the remaining results.
    /// </summary>
    public int currentShowGachaN;
    public GameObject magicCircleObject;
    public Image magicCircle_in;
    public Image magicCircle_out;
    public Image whiteOutImage;
    public Image buildingImage;
    public Image keepOutImage;
    public GameObject signObject;
    public Image signImage_Left;
    public Image signImage_Right;
    public Image intensiveLightImage;
    public Image intensiveLineImage;
    public GameObject skipButton;
    public GameObject allSkipButton;

    /// <summary>
    /// Number of nonzero ids in gachaResultId, counted in Open; the tap handler stops advancing
    /// when currentShowGachaN reaches gachaTimes - 1.
    /// </summary>
    int gachaTimes;

    /// <summary>
    /// True while a reveal is animating; every loop exits and snaps to its final value once this is
    /// false, and the tap handler reads it to choose between skipping and advancing.
    /// </summary>
    bool isPlayingGachaCutin;

    public void Open()
    {
        currentShowGachaN = 0;
        isPlayingGachaCutin = true;
        gachaTimes = 0;

        // Zero ids are not counted, so ten nonzero entries give gachaTimes 10 and indexes 0 to 9.
        for (int i = 0; i < DataManager.Instance.gachaResultId.Length; i++)
        {
            if (DataManager.Instance.gachaResultId[i] != 0)
            {
                gachaTimes++;
            }
        }
        
        gameObject.SetActive(true);
        // The downloading overlay stays up while Open_co loads sprites and is hidden once the last
        // sprite has loaded.
        DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
        StartCoroutine(Open_co());
    }

    IEnumerator Open_co()
    {
        // Hidden for the whole animation and shown again only when PlayGachaCutin finishes, so
        // all-skip can only be pressed between reveals.
        allSkipButton.SetActive(false);

        // Frees assets that are no longer referenced before this round's sprites are loaded.
        Resources.UnloadUnusedAssets();
        
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_gachacutin", bgImage));

        // The result image stays transparent until the fade near the end of PlayGachaCutin.
        gachaResultImage.color = new Color(gachaResultImage.color.r, gachaResultImage.color.g, gachaResultImage.color.b, 0);
        
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_In2", magicCircle_in));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_Out2", magicCircle_out));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_trafficsign1", signImage_Left));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_trafficsign2", signImage_Right));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_building", buildingImage));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_keepout", keepOutImage));
        // The burst loops in PlayGachaCutin also grow these images from 0.5, so the starting scale
        // matches the loop's first value.
        intensiveLightImage.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_intensivelight", intensiveLightImage));
        intensiveLineImage.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 0.5f);
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_intensiveline", intensiveLineImage));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_get", resultGetTextImage));
        // The rarity badge is looked up from the card or item master for the result currently shown.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_gacha_rarity" + (DataManager.Instance.gachaResultType[currentShowGachaN].Contains("card") ? DataManager.Instance.getMaster_Card(DataManager.Instance.gachaResultId[currentShowGachaN]).rarity : DataManager.Instance.getMaster_Item(DataManager.Instance.gachaResultId[currentShowGachaN]).rarity), resultGetRarityImage));

        
        gachaDeviceWeaponImage.gameObject.SetActive(false);

        // These reset the state left by the previous reveal, which hides the circle and keep-out
        // sign, enlarges the sign group, moves the building and shrinks the circle.
        magicCircleObject.SetActive(true);
        keepOutImage.gameObject.SetActive(true);
        resultGetObject.SetActive(false);

        signObject.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        keepOutImage.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
        buildingImage.GetComponent<RectTransform>().localPosition = new Vector2(0.0f, -60f);

        // ShrinkMagicCircle later reads this 1.2 as its starting scale.
        magicCircleObject.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1.2f);
        magicCircle_in.color = new Color(magicCircle_in.color.r, magicCircle_in.color.g, magicCircle_in.color.b, 0);
        magicCircle_out.color = new Color(magicCircle_out.color.r, magicCircle_out.color.g, magicCircle_out.color.b, 0);

        Debug.Log("DataManager.Instance.gachaResultId[currentShowGachaN]: " + DataManager.Instance.gachaResultId[currentShowGachaN]);

        // Any result type that does not contain "card" is treated as an item and laid out as a
        // small icon.
        if (DataManager.Instance.gachaResultType[currentShowGachaN].Contains("card"))
        {
            int cardId = DataManager.Instance.gachaResultId[currentShowGachaN];
            string imageName_fg = "fg_" + DataManager.Instance.getMaster_Card(cardId).filename;

            // The "fg_" prefix fills indexes 0 to 2, so this test is true only when "01" is
            // absent: "fg_abc" gives -1 and the 904x640 layout at scale 1, while "fg_abc01" gives
            // 6 and the 640x902 layout at 0.7.
            if (imageName_fg.IndexOf("01") < 1)	//絵ナシだったら！
            {
                gachaResultImage.rectTransform.sizeDelta = new Vector2(904.0f, 640.0f);
                gachaResultImage.rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            }
            else
            {
                gachaResultImage.rectTransform.sizeDelta = new Vector2(640.0f, 902.0f);
                gachaResultImage.rectTransform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            }
            
            gachaResultImage.rectTransform.localPosition = new Vector2(0.0f, 0.0f);
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_fg, gachaResultImage.GetComponent<Image>()));

        }
        else
        {
            int itemId = DataManager.Instance.gachaResultId[currentShowGachaN];
            string imageName_item = "icon_item_" + DataManager.Instance.getMaster_Item(itemId).filename;

            // A 100x100 icon at scale 3 covers 300x300 on screen.
            gachaResultImage.rectTransform.sizeDelta = new Vector2(100, 100);
            gachaResultImage.rectTransform.localScale = new Vector3(3.0f, 3.0f, 3.0f);

            gachaResultImage.rectTransform.localPosition = new Vector2(0.0f, 0.0f);
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_item, gachaResultImage.GetComponent<Image>()));

        }

        // The sprites are ready here, so the white overlay is cleared on the first reveal. On a
        // later reveal it was set to 1 by the tap handler, and WhiteOut_Reverse fades it from there.
        if (currentShowGachaN == 0)
        {
            whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, 0);
        }

        // All sprites for this result have loaded, so the overlay is hidden and skipping is
        // allowed again.
        DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

        skipButton.GetComponent<Button>().enabled = true;

        // Not awaited, so Open_co ends at once and the animation runs on its own coroutine.
        StartCoroutine(PlayGachaCutin());
        yield return null;
    }

    /// <summary>
    /// Unlike Open, this keeps currentShowGachaN, gachaTimes and the flag as the tap handler left
    /// them.
    /// </summary>
    public void Reload()
    {
        StartCoroutine(Open_co());
    }

    IEnumerator PlayGachaCutin()
    {
        float current_scale = 1.00f;
        float target_scale = 0.8f;
        float diff_scale = Mathf.Abs(current_scale - target_scale);

        float current_alpha = 0f;
        float target_alpha = 1f;
        float diff_alpha = 0f;

        // On the first reveal the overlay alpha is already 0, so this returns without looping.
        yield return StartCoroutine(WhiteOut_Reverse());

        // Not awaited, so the background motion runs during the circle fade-ins.
        StartCoroutine(MoveBg());


        BGMManager.Instance.PlaySE("se_summon_gacha");

        current_alpha = 0f;
        target_alpha = 1f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        // Each step waits about one frame and adds deltaTime times 4, so the loop exits once alpha
        // passes 0.95, roughly 0.24 s; the next line then snaps it to 1.
        while (diff_alpha > 0.05f && isPlayingGachaCutin)
        {
            current_alpha += Time.deltaTime * 4;
            diff_alpha = target_alpha - current_alpha;

            magicCircle_in.color = new Color(magicCircle_in.color.r, magicCircle_in.color.g, magicCircle_in.color.b, current_alpha);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        magicCircle_in.color = new Color(magicCircle_in.color.r, magicCircle_in.color.g, magicCircle_in.color.b, target_alpha);

        current_alpha = 0f;
        target_alpha = 1f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.05f && isPlayingGachaCutin)
        {
            current_alpha += Time.deltaTime * 4;
            diff_alpha = target_alpha - current_alpha;

            magicCircle_out.color = new Color(magicCircle_out.color.r, magicCircle_out.color.g, magicCircle_out.color.b, current_alpha);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        magicCircle_out.color = new Color(magicCircle_out.color.r, magicCircle_out.color.g, magicCircle_out.color.b, target_alpha);


        // Only card results with rarity above 3 get the extra circle effect, sound and pause;
        // rarity 4 qualifies, rarity 3 and all items do not.
        if (DataManager.Instance.gachaResultType[currentShowGachaN].Contains("card") && DataManager.Instance.getMaster_Card(DataManager.Instance.gachaResultId[currentShowGachaN]).rarity > 3)
        {
            //「-490」だと足元にあたる感じがする
            Vector3 gachaEffectPosition = new Vector3(0, 0, -490);

            //魔法陣配置エフェクト++

            GameObject chargeEffect1 = Instantiate(Resources.Load("Effect/Gacha/GachaCircleEffect"), gachaEffectPosition, Quaternion.identity) as GameObject;

            //魔方陣影着地音
            BGMManager.Instance.PlaySE("se_warp");

            // This pause ends early on a skip, as the loops do, so a skipped sequence is over
            // before the next tap can start another.
            for (float waited = 0f; waited < 1.5f && isPlayingGachaCutin; waited += Time.deltaTime) // 1.5f ぐらいが良いかな
            {
                // Up to 1.5 s of frame-by-frame waiting.
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }

        // Awaited, so the background swap below happens only once the screen is fully white.
        yield return StartCoroutine(WhiteOut());

        // The bundle load is not tied to the flag, so it still runs in full after a skip.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_gachacutin2", bgImage));
        // The fade back from white and the circle shrink run in parallel with the light burst
        // below.
        StartCoroutine(WhiteOut_Reverse());
        StartCoroutine(ShrinkMagicCircle());

        //光放出
        current_scale = 0.5f;
        current_alpha = 0.0f;
        target_alpha = 5f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        // Alpha and scale both grow at 6 per second, and the loop exits once alpha reaches 4,
        // about 0.67 s, with scale near 4.5; the lines after it then set alpha 5 and scale 5.
        while (diff_alpha > 1.0f && isPlayingGachaCutin)
        {
            current_scale += Time.deltaTime * 6;
            current_alpha += Time.deltaTime * 6;
            diff_alpha = target_alpha - current_alpha;

            intensiveLineImage.color = new Color(intensiveLineImage.color.r, intensiveLineImage.color.g, intensiveLineImage.color.b, current_alpha);
            intensiveLineImage.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        intensiveLineImage.color = new Color(intensiveLineImage.color.r, intensiveLineImage.color.g, intensiveLineImage.color.b, target_alpha);
        intensiveLineImage.GetComponent<RectTransform>().localScale = new Vector3(5.0f, 5.0f, 5.0f);

        current_scale = 0.5f;
        current_alpha = 0.0f;
        // Same growth rate as the lines, but the loop exits at alpha 3.7, about 0.62 s.
        target_alpha = 4f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.3f && current_alpha >= 0 && isPlayingGachaCutin)
        {
            current_scale += Time.deltaTime * 6;
            current_alpha += Time.deltaTime * 6;
            diff_alpha = target_alpha - current_alpha;

            intensiveLightImage.color = new Color(intensiveLightImage.color.r, intensiveLightImage.color.g, intensiveLightImage.color.b, current_alpha);
            intensiveLightImage.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        intensiveLightImage.color = new Color(intensiveLightImage.color.r, intensiveLightImage.color.g, intensiveLightImage.color.b, target_alpha);
        intensiveLightImage.GetComponent<RectTransform>().localScale = new Vector3(5.0f, 5.0f, 5.0f);

        // The circle and keep-out sign are hidden while the burst covers the screen.
        magicCircleObject.SetActive(false);
        keepOutImage.gameObject.SetActive(false);
        // The fade counts down from 1 whatever alpha the burst ended on, and at 20 per second it
        // exits at 0.1 after about 0.045 s, only a few frames.
        current_alpha = 1f;
        target_alpha = 0.0f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.1f && current_alpha >= 0 && isPlayingGachaCutin)
        {
            current_alpha -= Time.deltaTime * 20;
            diff_alpha = Mathf.Abs(target_alpha - current_alpha);

            intensiveLineImage.color = new Color(intensiveLineImage.color.r, intensiveLineImage.color.g, intensiveLineImage.color.b, current_alpha);
            intensiveLightImage.color = new Color(intensiveLightImage.color.r, intensiveLightImage.color.g, intensiveLightImage.color.b, current_alpha);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        intensiveLineImage.color = new Color(intensiveLineImage.color.r, intensiveLineImage.color.g, intensiveLineImage.color.b, target_alpha);
        intensiveLightImage.color = new Color(intensiveLightImage.color.r, intensiveLightImage.color.g, intensiveLightImage.color.b, target_alpha);

        // Same rarity test as before the flash, here spawning the second effect as the light
        // clears.
        if (DataManager.Instance.gachaResultType[currentShowGachaN].Contains("card") && DataManager.Instance.getMaster_Card(DataManager.Instance.gachaResultId[currentShowGachaN]).rarity > 3)
        {
            //「-490」だと足元にあたる感じがする
            Vector3 gachaEffectPosition = new Vector3(0, 0, -490);

            //魔法陣配置エフェクト++

            GameObject chargeEffect1 = Instantiate(Resources.Load("Effect/Gacha/GachaEffect"), gachaEffectPosition, Quaternion.identity) as GameObject;
        }


        gachaResultImage.gameObject.SetActive(true);
        //絵を表示
        current_alpha = 0.0f;
        target_alpha = 1f;
        diff_alpha = Mathf.Abs(target_alpha - current_alpha);
        while (diff_alpha > 0.05f && isPlayingGachaCutin)
        {
            // At 10 per second the image is visible in about 0.1 s.
            current_alpha += Time.deltaTime * 10;
            diff_alpha = target_alpha - current_alpha;

            gachaResultImage.color = new Color(gachaResultImage.color.r, gachaResultImage.color.g, gachaResultImage.color.b, current_alpha);

            yield return new WaitForSeconds(Time.deltaTime);
        }
        gachaResultImage.color = new Color(gachaResultImage.color.r, gachaResultImage.color.g, gachaResultImage.color.b, target_alpha);

        // This pause does not check the flag, so it also runs after a skip.
        yield return new WaitForSeconds(0.2f);

        // The reveal has finished, so the "get" banner and all-skip appear and the flag is
        // cleared; the next tap then takes the advancing branch of the tap handler.
        resultGetObject.gameObject.SetActive(true);

        BGMManager.Instance.PlaySE("se_summon");
        allSkipButton.SetActive(true);

        isPlayingGachaCutin = false;

        yield return null;
    }

    /// <summary>
    /// Starts from the circle's current scale, 1.2 as set in Open_co, and at 6 per second exits at
    /// 0.35 after about 0.14 s before snapping to 0.3.
    /// </summary>
    public IEnumerator ShrinkMagicCircle()
    {
        float current_scale = magicCircleObject.GetComponent<RectTransform>().localScale.x;
        float target_scale = 0.3f;
        float diff_scale = Mathf.Abs(current_scale - target_scale);
        
        while (diff_scale > 0.05f && isPlayingGachaCutin)
        {
            current_scale -= Time.deltaTime * 6;
            diff_scale = current_scale - target_scale;

            magicCircleObject.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        magicCircleObject.GetComponent<RectTransform>().localScale = new Vector3(target_scale, target_scale, target_scale);
    }

    /// <summary>
    /// Grows the sign group and keep-out image and slides the building down, giving a
    /// forward-moving effect during the circle fade-ins.
    /// </summary>
    public IEnumerator MoveBg()
    {
        
        float current_scale = 1.0f;
        float current_keepOutScale = 1.0f;
        float target_scale = 1.3f;
        float current_alpha = 0f;
        float diff_scale = Mathf.Abs(current_scale - target_scale);

        float current_positionY = 0f;
        while (diff_scale > 0.01f && isPlayingGachaCutin)
        {
            current_scale += Time.deltaTime * 0.3f;  // 矢印は大きい方がかっこいい
            current_keepOutScale += Time.deltaTime * 0.15f;  // 看板は大きくなりすぎると違和感
            current_alpha += Time.deltaTime * 1f;
            // current_positionY becomes more negative each frame and is added to the building's
            // current y, so the building speeds up as it falls; at 60 fps it drops about 85 units
            // over the roughly one-second loop from the -60 set in Open_co.
            current_positionY -= Time.deltaTime * 3f;
            // The loop is driven by the sign scale, which reaches 1.29 after about 0.97 s.
            diff_scale = target_scale - current_scale;

            signObject.GetComponent<RectTransform>().localScale = new Vector3(current_scale, current_scale, current_scale);
            keepOutImage.GetComponent<RectTransform>().localScale = new Vector3(current_keepOutScale, current_keepOutScale, current_keepOutScale);
            
            buildingImage.GetComponent<RectTransform>().localPosition = new Vector2(buildingImage.GetComponent<RectTransform>().localPosition.x, buildingImage.GetComponent<RectTransform>().localPosition.y + current_positionY);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        // Both snap to 1.3, so the keep-out image jumps from about 1.145 to the sign's final
        // scale.
        signObject.GetComponent<RectTransform>().localScale = new Vector3(target_scale, target_scale, target_scale);
        keepOutImage.GetComponent<RectTransform>().localScale = new Vector3(target_scale, target_scale, target_scale);
        buildingImage.GetComponent<RectTransform>().localPosition = new Vector2(buildingImage.GetComponent<RectTransform>().localPosition.x, buildingImage.GetComponent<RectTransform>().localPosition.y);
    }

    /// <summary>
    /// Always starts from 0 and rises 2 per second, exiting at 0.95 after about 0.48 s; after a
    /// skip it still ends fully white.
    /// </summary>
    public IEnumerator WhiteOut()
    {
        float current_alpha = 0.0f;
        float target_alpha = 1f;
        float diff_alpha = Mathf.Abs(target_alpha - current_alpha);

        while (diff_alpha > 0.05f && isPlayingGachaCutin)
        {
            current_alpha += Time.deltaTime * 2f;
            diff_alpha = target_alpha - current_alpha;

            whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, target_alpha);

    }

    /// <summary>
    /// Starts from the overlay's current alpha, so it fades from 1 after a flash or a tap and does
    /// nothing when alpha is already 0; from 1 at 3 per second it takes about 0.32 s.
    /// </summary>
    public IEnumerator WhiteOut_Reverse()
    {
        float current_alpha = whiteOutImage.color.a;
        float target_alpha = 0.0f;
        float diff_alpha = Mathf.Abs(target_alpha - current_alpha);

        while (diff_alpha > 0.05f && isPlayingGachaCutin)
        {
            current_alpha -= Time.deltaTime * 3f;
            diff_alpha = current_alpha - target_alpha;

            whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, current_alpha);
            yield return new WaitForSeconds(Time.deltaTime);
        }
        whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, target_alpha);

    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// All-skip is only visible between reveals, when the flag is false, so this goes straight to
    /// the advancing branch, and with 99 the index test there fails unless gachaTimes exceeds 100,
    /// opening the results screen.
    /// </summary>
    public void OnClickAllSkip()
    {
        currentShowGachaN = 99;
        OnClickGachaResultStart();
    }

    public void OnClickGachaResultStart()
    {
        StartCoroutine(OnClickGachaResultStart_co());
    }

    public IEnumerator OnClickGachaResultStart_co()
    {
        // Disabled for one second after each tap, so taps closer together than that are ignored;
        // Open_co also re-enables it once the next result's sprites have loaded.
        skipButton.GetComponent<Button>().enabled = false;

        if (isPlayingGachaCutin)
        {
            // Clearing the flag makes every running loop exit and snap to its end value, so the
            // reveal jumps to its final frame.
            isPlayingGachaCutin = false;
           
        }
        else 
        {
            // With gachaTimes 10, a tap while index 8 is shown moves to index 9, and a tap on
            // index 9 opens the results screen.
            if (currentShowGachaN < gachaTimes - 1)
            {
                // The screen is turned fully white before reloading, so the next result's sprites
                // load behind it and WhiteOut_Reverse fades from there.
                whiteOutImage.color = new Color(whiteOutImage.color.r, whiteOutImage.color.g, whiteOutImage.color.b, 1.0f);
                currentShowGachaN += 1;

                // Set before Reload so the next reveal's loops run; a tap during loading clears it
                // again, and that reveal then plays straight to its end.
                isPlayingGachaCutin = true;
                
                Reload();
            }
            else
            {
                gachaResultManager.Open();
                Close();
            }
        }

        yield return new WaitForSeconds(1.0f);
        skipButton.GetComponent<Button>().enabled = true;
    }
}
