/*
 * Tracks the player's age bracket and paid purchase total. The age lives only in a static field,
 * while the paid amount and its expiration month are text entries in an AutoLoadModule store for
 * "/Data/PaidAmount", written to disk only by save. GetBuyStoneAmountLimit turns the age bracket
 * into a purchase cap.
 */
using System;

public class PaidAmountModule {

    public static readonly string INPUT_AGE_KEY = "age";  // 年齢
	public static readonly string PAID_AMOUNT_KEY = "paidamount";  // 有料購入金額
    public static readonly string EXPIRATION_KEY = "expiration";  // 有料購入金額受け渡し期限

    private static AutoLoadModule loadMod = new AutoLoadModule("/Data/PaidAmount");

	// 年齢
	private static int _age = 0;

    public static void setAge(int age) {
        _age = age;
    }
    public static void setExpiration(string expiration) {
        PaidAmountModule.set(PaidAmountModule.EXPIRATION_KEY, expiration);
    }
    public static void clearPaidAmount() {
        PaidAmountModule.set(PaidAmountModule.PAID_AMOUNT_KEY, "0");
    }
    public static void addPaidAmount(int paidAmount) {
        // Reads the current total, which is 0 when missing or not a number, and stores the sum as
        // text: 3000 plus 500 is stored as "3500".
        PaidAmountModule.set(PaidAmountModule.PAID_AMOUNT_KEY, string.Format("{0}", PaidAmountModule.getPaidAmount() + paidAmount));
    }

	public static int getAge() {
    	return _age;
    }
    public static string getExpiration() {
    	return PaidAmountModule.get(PaidAmountModule.EXPIRATION_KEY, string.Empty);
    }
    public static int getPaidAmount() {
    	return PaidAmountModule.getNum(PaidAmountModule.PAID_AMOUNT_KEY, 0);
    }

    /// <summary>
    /// Returns true even when the store refuses the key because it holds ':' or a newline.
    /// </summary>
    public static bool set(string key, string value) {
        loadMod.set(key,value);
        return true;
    }
    public static string get(string key) {
        return PaidAmountModule.get(key,null);
    }
    public static string get(string key, string default_value) {
        return loadMod.get(key, default_value);
    }
    public static int getNum(string key, int default_value) {
        int value = 0;
        string strValue = PaidAmountModule.get(key);
        if (strValue == null) {
            return default_value;
        }
        if (int.TryParse(strValue, out value)) {
            return value;
        }
        return default_value;
    }
    public static void save() {
        loadMod.save();
    }

    public static string getNowExpirationValue() {
        DateTime dt = TimeLib.getNowDateTime();
        // Formats the current year and a zero-padded month joined by "-", so month 3 ends in
        // "-03".
        return string.Format("{0:###0}-{1:00}", dt.Year, dt.Month);
    }

    // 購入金額リミットの取得
    public static int GetBuyStoneAmountLimit(){
    	switch(getAge()){
    	case 1: // PaidAmount_Limit.AGE.LT20:
    		return 5000;
    	case 2: // PaidAmount_Limit.AGE.GE20:
    		return 20000;
        case 3: // PaidAmount_Limit.AGE.GENERAL:
    		return 999999999;
    	default:
    		break;
    	}
    	return 0;
    }
}
