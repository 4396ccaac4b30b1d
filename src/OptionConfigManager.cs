/*
 * Volume settings panel. Open copies the three current volumes from BGMManager into the sliders
 * and labels. Each slider handler pushes its value back to BGMManager and refreshes its label.
 * Close saves through ConfigModule before returning to the option menu.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;


public class OptionConfigManager : MonoBehaviour
{

    public OptionManager optionManager;

    private GameObject bgmManagerObject;

    public Slider bgmVolumeSlider, seVolumeSlider, voiceVolumeSlider;
    public Text bgmVolumeText, seVolumeText, voiceVolumeText;

    public void Open()
    {

        gameObject.SetActive(true);

        bgmVolumeSlider.value = BGMManager.Instance.GetBGMVolume();
        seVolumeSlider.value = BGMManager.Instance.GetSEVolume();
        voiceVolumeSlider.value = BGMManager.Instance.GetVoiceVolume();

        // Labels show the slider value times 100, rounded down, so a value of 0.755 shows as 75.
        bgmVolumeText.text = Mathf.FloorToInt(bgmVolumeSlider.value * 100).ToString();
        seVolumeText.text = Mathf.FloorToInt(seVolumeSlider.value * 100).ToString();
        voiceVolumeText.text = Mathf.FloorToInt(voiceVolumeSlider.value * 100).ToString();

    }

    public void Close()
    {
        // The configuration is saved before the option menu reopens and this panel hides.
        ConfigModule.save();
        optionManager.Open();
        gameObject.SetActive(false);
    }

    public void ChangeBGMVolume()
    {

        BGMManager.Instance.ChangeBGMVolume(bgmVolumeSlider.value);
        bgmVolumeText.text = Mathf.FloorToInt(bgmVolumeSlider.value * 100).ToString();
    }

    public void ChangeSEVolume()
    {
        BGMManager.Instance.ChangeSEVolume(seVolumeSlider.value);
        seVolumeText.text = Mathf.FloorToInt(seVolumeSlider.value * 100).ToString();
    }

    public void ChangeVoiceVolume()
    {

        BGMManager.Instance.ChangeVoiceVolume(voiceVolumeSlider.value);
        voiceVolumeText.text = Mathf.FloorToInt(voiceVolumeSlider.value * 100).ToString();
    }

    public void PlaySampleSE()
    {
        BGMManager.Instance.PlaySE("se_ping");
    }

    public void PlaySampleVoice()
    {
        // The sample clip name includes the player's voice type, so voiceType 3 plays
        // voice_player3_turn.
        BGMManager.Instance.PlayVoice("voice_player" + DataManager.Instance.user_Player.voiceType + "_turn");
    }
}
