/*
 * Routes static set, get and integer reads to one shared AutoLoadModule for "/Data/Config";
 * nothing reaches disk until save is called.
 */
using UnityEngine;

public class ConfigModule {

    private static AutoLoadModule loadMod = new AutoLoadModule("/Data/Config");

    public static bool set(string key, string value) {
        return loadMod.set(key, value);
    }
    public static string get(string key, string default_value) {
        return loadMod.get(key,default_value);
    }
    /// <summary>
    /// A missing key or text that is not a whole int returns the default: "12" gives 12, while
    /// "12.5" gives default_value.
    /// </summary>
    public static int getNum(string key, int default_value) {
        int value = 0;
        string strValue = loadMod.get(key);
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
}
