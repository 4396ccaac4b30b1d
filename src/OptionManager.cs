/*
 * Hub of the option screen. Open shows it with the back-to-stage button and a prompt, finds the
 * web view manager by tag and loads the background. Most menu handlers hide the menu and the
 * sub-panels through closeAllOption, switch to the back-to-menu button, set a hint and open one
 * sub-panel. Each of those sub-panels calls this manager's Open from its Close, so closing them
 * also resets the back buttons and the note.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class OptionManager : MonoBehaviour
{
    public Image bgImage;

    public MyWebViewManager myWebViewManager;

    // ステージ画面で生成されているのでアサインが必要
    public StageSelectManager stage;
    public GameObject optionMenu;
    public OptionItemManager optionItemManager;
    public OptionMemoryManager optionMemoryManager;
    public OptionNameManager optionNameManager;
    public OptionIdPassManager optionIdPassManager;
    public OptionConfigManager optionConfigManager;
    public OptionClearCacheManager optionClearCacheManager;
    public GameObject backButtonToStage;
    public GameObject backButtonToOptionMenu;
    public Text noteText;

    public void Open()
    {
        gameObject.SetActive(true);
        backButtonToStage.SetActive(true);
        backButtonToOptionMenu.SetActive(false);
        noteText.text = "オプション項目を\n選択して下さい";
        // An object tagged MyWebView that carries a MyWebViewManager must exist in the scene. The
        // lookup runs again on every Open.
        myWebViewManager = GameObject.FindGameObjectWithTag("MyWebView").GetComponent<MyWebViewManager>();
        StartCoroutine(ShowImage());
    }

    private IEnumerator ShowImage()
    {
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

        yield return null;
    }

    public void Close()
    {
        // Each sub-panel's Close reactivates this object through Open. Deactivation comes last, so
        // the screen still ends hidden, with the option menu re-enabled for the next visit.
        closeAllOption();
        optionMenu.SetActive(true);
        gameObject.SetActive(false);
    }

    public void OnClickBackToStage()
    {
        Close();
        stage.Open();
    }

    public void OnClickBackToOptionMenu()
    {
        closeAllOption();
        optionMenu.SetActive(true);
    }

    public void OnClickOptionShowPlayerInfo()
    {
        DataManager.Instance.ShowPlayerInfoObjects();
    }

    public void OnClickOptionItem()
    {
        closeAllOption();
        // These settings must follow closeAllOption. Each sub-panel's Close calls Open, which
        // switches back to the back-to-stage button and the default note.
        backButtonToStage.SetActive(false);
        backButtonToOptionMenu.SetActive(true);
        noteText.text = "アイテムの所持数を表示します";
        optionItemManager.Open();
    }

    public void OnClickOptionMemory()
    {
        closeAllOption();
        backButtonToStage.SetActive(false);
        backButtonToOptionMenu.SetActive(true);
        noteText.text = "回想するシナリオを選択して下さい";
        optionMemoryManager.Open();
    }

    public void OnClickOptionName()
    {
        closeAllOption();
        backButtonToStage.SetActive(false);
        backButtonToOptionMenu.SetActive(true);
        noteText.text = "プレイヤー設定を変更できます";
        optionNameManager.Open();
    }

    /// <summary>
    /// Download and clear-cache skip closeAllOption, so the menu, the back buttons and the note
    /// stay as they are.
    /// </summary>
    public void OnClickOptionDownload()
    {
        DataManager.Instance.ShowDownloadAllBundlesObjects();
    }

    public void OnClickOptionClearCache()
    {
        optionClearCacheManager.Open();
    }

    public void OnClickOptionIdPass()
    {
        closeAllOption();
        backButtonToStage.SetActive(false);
        backButtonToOptionMenu.SetActive(true);
        noteText.text = "引継ぎ設定を実行可能です";
        optionIdPassManager.Open();
    }

    public void OnClickOptionConfig()
    {
        closeAllOption();
        backButtonToStage.SetActive(false);
        backButtonToOptionMenu.SetActive(true);
        noteText.text = "バーをスライドさせ、最適な音量を\n設定して下さい";
        optionConfigManager.Open();
    }

    public void OnClickOptionWebsite()
    {
        Application.OpenURL("http://www.game-site.example");
    }
    
    /// <summary>
    /// Closes the five sub-panels whether or not they are showing. The clear-cache panel is not
    /// among them.
    /// </summary>
    void closeAllOption()
    {
        optionMenu.SetActive(false);
        optionItemManager.Close();
        optionMemoryManager.Close();
        optionNameManager.Close();
        optionIdPassManager.Close();
        optionConfigManager.Close();
    }

    public void OnClickOpenUrl(string openUrl)
    {
        // Uses the manager stored by Open, or the one assigned to the field.
        myWebViewManager.ClickOnWebOpen(openUrl);
    }
}
