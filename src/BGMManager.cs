/*
 * Owns one persistent object with four audio sources: a one-shot intro source and a looping source
 * for background music, plus one source for sound effects and one for voice. Awake creates the
 * sources and reads their volumes from ConfigModule, and the volume setters write them back.
 * PlayIntroAndLoop records the requested names, then a coroutine loads the clips through
 * DataManager, waits on the download callbacks and schedules both parts on the DSP clock. The
 * static NowLoading and NowLoadingIntro remember which clip names each source already holds, so a
 * repeated request skips the download.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class BGMManager : MonoBehaviour {

	public int version_bgm;

	[HideInInspector] public static string NowPlaying;
	public static string NowPlayingIntro;
	public static string NowLoading;
	public static string NowLoadingIntro;

	[HideInInspector] public static BGMManager Instance = null;

	public AudioSource onceAudio;
	public AudioSource loopAudio;
	public AudioSource seAudio;
	public AudioSource voiceAudio;

	public void Awake() {
		makeThisSingleton();
		onceAudio = gameObject.AddComponent<AudioSource>();

		onceAudio.loop = false;
		onceAudio.playOnAwake = false;
		onceAudio.reverbZoneMix = 0;
		float bgmvol;
		// A stored value that fails to parse falls back to the same 0.2 used as the default, and
		// the intro and loop sources share this one volume.
		if (!float.TryParse(ConfigModule.get("bgmvolume", "0.2"), out bgmvol))
		{
			bgmvol = 0.2f;
		}
		onceAudio.volume = bgmvol;

		loopAudio = gameObject.AddComponent<AudioSource>();


		loopAudio.loop = true;
		loopAudio.playOnAwake = false;
		loopAudio.reverbZoneMix = 0;
		loopAudio.volume = bgmvol;


		seAudio = gameObject.AddComponent<AudioSource>();

		seAudio.loop = false;
		seAudio.playOnAwake = false;
		seAudio.reverbZoneMix = 0;
		float sevol;
		if (!float.TryParse(ConfigModule.get("sevolume", "0.5"), out sevol))
		{
			sevol = 0.5f;
		}
		seAudio.volume = sevol;


		voiceAudio = gameObject.AddComponent<AudioSource>();

		voiceAudio.loop = false;
		voiceAudio.playOnAwake = false;
		voiceAudio.reverbZoneMix = 0;
		float voicevol;
		if (!float.TryParse(ConfigModule.get("voicevolume", "1.0"), out voicevol))
		{
			voicevol = 1.0f;
		}
		voiceAudio.volume = voicevol;
	}

	public void PlayLoop(AudioClip loopPart) {
		Stop();

		loopAudio.clip = loopPart;
		// The loop source no longer holds the last loop loaded by name.
		NowLoading = null;

		double time = AudioSettings.dspTime;
		loopAudio.PlayScheduled(time);
	}

	public void PlayIntroAndLoop(string inputIntroPartAudioClipName, string inputLoopPartAudioClipName) {
		//既に読み込みが終わっている場合は何もしない
		if (NowPlayingIntro == inputIntroPartAudioClipName  && NowPlaying == inputLoopPartAudioClipName) {
			// A repeated call with the pair already requested does nothing, so the music is not
			// restarted.
			return;
		}

		//一応新しい値を設定する
		NowPlayingIntro = inputIntroPartAudioClipName;
		// The names are set before loading starts, so an identical call made while the coroutine
		// is still waiting also returns early.
		NowPlaying = inputLoopPartAudioClipName;

		StartCoroutine(PlayIntroAndLoop_Coroutine(inputIntroPartAudioClipName, inputLoopPartAudioClipName));
	}

	private IEnumerator PlayIntroAndLoop_Coroutine(string introAudioClipName, string loopAudioClipName) {
		bool AudioIntroDownloaded = false;
		bool AudioDownloaded = false;

		// The name "none" means no intro. The download is also skipped when NowLoadingIntro shows
		// that onceAudio still holds this clip.
		if (introAudioClipName != "none" && NowLoadingIntro != introAudioClipName) {
			AudioIntroDownloaded = false;
			StartCoroutine(DataManager.Instance.GetAudioClipOnAudioSourceFromBundle(introAudioClipName, onceAudio, DataManager.BundleLoadType.AudioSourceIntro, delegate(DataManager.DownloadProcess type, WWW www)
			{
				if (type == DataManager.DownloadProcess.DownloadCompleted) {
					//同じ場合
					if (introAudioClipName == loopAudioClipName) {
						// When intro and loop name one clip, either completed download sets both
						// flags and both loaded names.
						AudioDownloaded = true;
						NowLoading = introAudioClipName;
					}

					AudioIntroDownloaded = true;
					NowLoadingIntro = introAudioClipName;
				}
				// The callback returns true for every process type, and only DownloadCompleted
				// changes state.
				return true;
			}
			));
		}
		else {
            AudioIntroDownloaded = true;
		}

		//別ださないといけないので
		if (NowLoading != loopAudioClipName) {
			AudioDownloaded = false;
			StartCoroutine(DataManager.Instance.GetAudioClipOnAudioSourceFromBundle(loopAudioClipName, loopAudio, DataManager.BundleLoadType.AudioSourceLoop, delegate(DataManager.DownloadProcess type, WWW www)
			{
				if (type == DataManager.DownloadProcess.DownloadCompleted) {
					//同じ場合
					if (introAudioClipName == loopAudioClipName) {
						AudioIntroDownloaded = true;
						NowLoadingIntro = loopAudioClipName;
					}

					AudioDownloaded = true;
					NowLoading = loopAudioClipName;
				}
				return true;
			}
			));
		}
		else {
			AudioDownloaded = true;
		}

		// The flags are captured locals that the callbacks set. This polls once per frame until
		// both are true, and a download that never reports completion keeps it waiting.
		while (!AudioDownloaded || !AudioIntroDownloaded) {
			yield return null;
		}

		do {
			yield return null;
		} while (introAudioClipName != "none" && (onceAudio.clip == null && loopAudio.clip == null));

		// Stops the old music but keeps NowPlaying and NowPlayingIntro, which already hold the new
		// names.
		Stop(false);

		//とりあえず前のは切れたと思って良い
		double dspTimeNow = AudioSettings.dspTime;

		if (introAudioClipName != "none") {
			onceAudio.PlayScheduled(dspTimeNow);
			// The loop is queued for when the intro ends. A 12.5 s intro started at dspTime 100.0
			// has the loop begin at 112.5, independent of frame timing.
			loopAudio.PlayScheduled(dspTimeNow + onceAudio.clip.length);
		}
		else {
			loopAudio.PlayScheduled(dspTimeNow);
		}
	}

	public void PlayVoice(string inputVoiceAudioClipName) {
		StartCoroutine(PlayVoice_Coroutine(inputVoiceAudioClipName));
	}

	private IEnumerator PlayVoice_Coroutine(string voiceAudioClipName) {
		// Waits until the clip is placed on voiceAudio before playing it; a later call replaces
		// the clip on this shared source.
		yield return StartCoroutine(DataManager.Instance.GetAudioClipOnAudioSourceFromBundle(voiceAudioClipName, voiceAudio, DataManager.BundleLoadType.AudioSourceVoice));
		voiceAudio.Play();

		yield return null;
	}

	public void PlaySE(string inputSEAudioClipName) {
		StartCoroutine(PlaySE_Coroutine(inputSEAudioClipName));
	}

	private IEnumerator PlaySE_Coroutine(string SEAudioClipName) {
		yield return StartCoroutine(DataManager.Instance.GetAudioClipOnAudioSourceFromBundle(SEAudioClipName, seAudio, DataManager.BundleLoadType.AudioSourceSE));
		seAudio.Play();

		yield return null;
	}

	/// <summary>
	/// Clearing the names lets a later PlayIntroAndLoop with the same pair play again. NowLoading
	/// and NowLoadingIntro are kept, so the clips are not fetched again.
	/// </summary>
	public void Stop() {
		Stop(true);
	}

	public void Stop(bool resetPlaying) {
		if (onceAudio.isPlaying) {
			onceAudio.Stop();
		}

		if (loopAudio.isPlaying) {
			loopAudio.Stop();
		}

		if (resetPlaying) {
			NowPlaying = null;
			NowPlayingIntro = null;
		}
	}

	public void StopVoice() {
		if (voiceAudio.isPlaying) {
			voiceAudio.Stop();
		}
	}

	public void Pause() {
		if (onceAudio.isPlaying) {
			onceAudio.Pause();
		}
		if (loopAudio.isPlaying) {
			loopAudio.Pause();
		}
	}
 
	public void Replay() {
		loopAudio.Play();
	}

	public void ChangeBGMVolume(float scale) {
		onceAudio.volume = scale;
		loopAudio.volume = scale;
		// The value is stored with two decimals, so 0.456 is saved as "0.46" while the sources
		// keep 0.456 until the next Awake reads it.
		ConfigModule.set("bgmvolume", string.Format("{0:0.00}", scale));
	}

	public void ChangeSEVolume(float scale)
	{
		seAudio.volume = scale;
		ConfigModule.set("sevolume", string.Format("{0:0.00}", scale));
	}

	public void ChangeVoiceVolume(float scale) {
		voiceAudio.volume = scale;
		ConfigModule.set("voicevolume", string.Format("{0:0.00}", scale));
	}

	//以下EditorWindow用
	public float GetBGMVolume() {
		// onceAudio stands for both music sources because ChangeBGMVolume sets them together.
		return onceAudio.volume;
	}

	public float GetSEVolume()
	{
		return seAudio.volume;
	}

	public float GetVoiceVolume() {
		return voiceAudio.volume;
	}

	/// <summary>
	/// The first instance becomes Instance, and any later one destroys its own object.
	/// DontDestroyOnLoad runs in both cases and keeps the survivor across scene loads.
	/// </summary>
	void makeThisSingleton() {
		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);
	}
}
