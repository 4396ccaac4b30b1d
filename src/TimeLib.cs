using UnityEngine;
using System;

public static class TimeLib {
	static readonly DateTime UNIX_EPOCH =
		new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static bool isDayPassed( DateTime source ) {
		return TimeLib.isDayPassed( TimeLib.getNowDateTime(), source );
	}

	public static bool isDayPassed( DateTime now, DateTime source ) {
		return TimeLib.isDayPassed(now, source, 0);
	}

	public static bool isDayPassed( DateTime now, DateTime source,int borderHour ) {
		DateTime border = source.AddHours(-borderHour).AddDays(1);
		DateTime rebornDateTime = new DateTime( border.Year, border.Month, border.Day, borderHour, 0, 0, DateTimeKind.Utc );
		if ( rebornDateTime < now ) {
			return true;
		}
		return false;
	}

	// 出来るだけ、任意のタイミングで現在時刻を取得したい場合はこのメソッドを使うこと。
	// JSTで返す
	public static DateTime getNowDateTime() {
		return DateTime.UtcNow.AddHours(9.0f);
	}

	// unix time (ミリ秒以下切り落とし必要)
	public static DateTime UnixtimeToDateTime(this long unixtime)
	{
		return UNIX_EPOCH.AddSeconds(unixtime).AddHours(9.0f); // 日本人用！
	}

	// YYYY-MM-DD hh:mm:ss
	public static DateTime? StringToDateTime(this string strDate)
	{
		if (strDate == "0000-00-00 00:00:00" || strDate == null) return null;

		DateTime? dateTime = null;
		try {
			dateTime = DateTime.ParseExact(strDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo , System.Globalization.DateTimeStyles.AdjustToUniversal);
		} catch (System.Exception e){ 
			//変換できない文字列のときは当然ここにはいる
			#if UNITY_EDITOR
			Debug.Log(string.Format("{0}という文字列は変換できません", strDate));  
			#endif
		}
		return dateTime;
	}
}
