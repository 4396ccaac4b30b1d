/*
 * Scrolls a UI text object leftward at 150 pixels per second and snaps it back to a start point
 * once it passes an end point. Start picks the end point by scene name and mirrors it for the
 * start, so Update's wrap depends on Start having run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/*
* 紧急告警高速滚屏
*/
public class SystemMessageManager : MonoBehaviour
{
    //高速滚动的物体
    public GameObject scrollText;
    //文字物体的起始锚点
    private Vector2 startAnchoredPosition;
    //文字对象的结局锚点
    private Vector2 endAnchoredPosition;

    // Use this for initialization
    void Start()
    {
        // In any other scene the end stays (0, 0), so the start becomes (0, y) and the text wraps
        // once x drops below 0.
        if (Application.loadedLevelName == "Home")
        {
            endAnchoredPosition = new Vector2(-1136, 0);
        }
        else if (Application.loadedLevelName == "Title")
        {
            endAnchoredPosition = new Vector2(-1250, 0);
        }
        // Start x mirrors the end, e.g. end -1136 gives start 1136, keeping the text's current y.
        startAnchoredPosition = new Vector2(-endAnchoredPosition.x, scrollText.GetComponent<RectTransform>().anchoredPosition.y);
    }

    public IEnumerator ShowImage()
    {
        yield return null;
    }

    // Update is called once per frame
    void Update()
    {
        //屏幕每秒滚动的像素数
        float pixelsPerSecond = 150;

        //每帧滚动的像素数目
        float pixels = pixelsPerSecond * Time.deltaTime;
        scrollText.GetComponent<RectTransform>().anchoredPosition = new Vector2
        (
            scrollText.GetComponent<RectTransform>().anchoredPosition.x - pixels,
            scrollText.GetComponent<RectTransform>().anchoredPosition.y
        );
        //滚动文字已经经过了结束锚点，那么将锚点设置在起始位置
        if (scrollText.GetComponent<RectTransform>().anchoredPosition.x < endAnchoredPosition.x)
        {
            // Resets exactly to the start point, dropping whatever distance the last frame
            // overshot past the end.
            scrollText.GetComponent<RectTransform>().anchoredPosition = startAnchoredPosition;
        }
    }
}
