/*
 * Makes the Image on this object blink by stepping its alpha up and down forever, starting in
 * Start.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 画像を点滅させる簡単なスクリプト
/// </summary>
public class ChangeColorManager : MonoBehaviour
{

    private void Start()
    {
        StartCoroutine(Start_co());
    }
    private IEnumerator Start_co()
    {
        float increment = 0.00005f;
        int direction = -1;
        while (true)
        {
            float r = 1f;
            float g = 1f;
            float b = 1f;
            // Alpha follows increment, which moves by 0.1 per step and turns around at 0 and 1.
            // When alpha drops below 0, blue is set to 0.
            float a = 0f + increment;

            if (a > 1) { b = 1.0f; }
            if (a < 0) { b = 0.0f; }

            this.GetComponent<UnityEngine.UI.Image>().color = new Color(r, g, b, a);

            increment += direction * 0.1f;
            if (increment >= 1.0f)
            {
                direction = -1;
            }
            else if (increment <= 0.0f)
            {
                direction = 1;
            }
            // Waits five times the last frame's duration between steps.
            yield return new WaitForSeconds(Time.deltaTime * 5f);
        }
    }
}
