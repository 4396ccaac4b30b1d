/*
 * Makes a UI element bounce in place two seconds after it wakes; two seconds later the element
 * starts shrinking while the bouncing goes on.
 */
using UnityEngine;
using System.Collections;

public class HoppingManager : MonoBehaviour {

    private float hoppingDelay = 2.0f;
    private float blowOffDelay = 2.0f;

    void Awake()
    {
        StartCoroutine(Awake_co());
    }

    private IEnumerator Awake_co()
    {
        yield return new WaitForSeconds(hoppingDelay);
        StartCoroutine(Hopping());
        yield return new WaitForSeconds(blowOffDelay);
        StartCoroutine(BlowingOff());
    }

    private IEnumerator Hopping() {
		double original_Y = GetComponent<RectTransform> ().localPosition.y;
        //初速度
		double initialVelocity = 30.0f;
        //減衰率  
        double AttenuationRate = 0.8f;
        //重力加速度
        double g = -9.8f;

        //下に落ちるまだ跳ねる
		while (initialVelocity > 0.5){
			double target_Y = GetComponent<RectTransform> ().localPosition.y;
			// Starts just above the rest height so the inner loop runs at least once.
			double current_Y = target_Y + 0.001f;
            double totalTime = 0;
			// Each bounce follows y = v t - 4.9 t² above the rest height, with t advancing ten
			// times faster than real time, and ends once y drops back to or below that height.
			// With v = 30 the peak is about 46 units up at t ≈ 3.1.
			while (current_Y > target_Y){
				//時間の更新
				totalTime += Time.deltaTime * 10.0f;
				//位置の更新
				current_Y = (initialVelocity * (float)totalTime) + (0.5 * g * Mathf.Pow((float)totalTime, 2)) + target_Y;
				GetComponent<RectTransform> ().localPosition = new Vector2(GetComponent<RectTransform> ().localPosition.x, (float)current_Y);
				yield return new WaitForSeconds(Time.deltaTime * 2.0f);
			}
			// The last step fell below the start: it lands back on it.
			GetComponent<RectTransform> ().localPosition = new Vector2(GetComponent<RectTransform> ().localPosition.x, (float)original_Y);
            // initialVelocity goes 30, 24, 19.2, and so on. 30*0.8^n drops below 0.5 at n=19, so there are 19
            // bounces.
            initialVelocity = initialVelocity * AttenuationRate;
		}
        yield return null;
    }

    private IEnumerator BlowingOff()
    {
        // Lowers the scale by one unit per second of frame time, never below 0.01, and applies it
        // to all three axes.
        float scale = GetComponent<RectTransform>().localScale.x;
        while ( scale < 10 )
        {
            float increment = 1 * Time.deltaTime;
            scale -= increment;
            if (scale < 0.01f)
            {
                scale = 0.01f;
            }
            GetComponent<RectTransform>().localScale = new Vector3(scale, scale, scale);
            yield return new WaitForSeconds(Time.deltaTime * 2.0f);
        }
        yield return null;
    }
}
