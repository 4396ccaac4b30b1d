/*
 * Keeps a string key/value store in memory and persists it as one "key:value" line per entry in a
 * file, through FileModule. The file is read lazily on the first set, get or flush, and every
 * change stays in memory until save writes the whole dictionary back.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class AutoLoadModule {
    protected readonly string FILE_PATH;
    /// <summary>
    /// Null means the file has not been read yet; autoload tests this, and load is the only place
    /// that assigns it.
    /// </summary>
    protected Dictionary<string, string> values = null;

    public AutoLoadModule(string filepath) {
        FILE_PATH = filepath;
    }

    ~AutoLoadModule() {
    }

    /// <summary>
    /// Keys holding ':' or a newline are refused with false because load could not parse them back;
    /// a key "a:b" would return on reload as key "a". Values are not checked.
    /// </summary>
    public bool set(string key, string value) {
        if (key.IndexOf(':') >= 0 || key.IndexOf('\n') >= 0) {
            return false;
        }
        autoload();
        if (values.ContainsKey(key) && values[key] == value) {
            return true;
        }
        values[key] = value;
        return true;
    }

    public string get(string key) {
        return get(key, null);
    }
    public string get(string key, string default_value) {
        autoload();
        if (!values.ContainsKey(key)) {
            return default_value;
        }
        return values[key];
    }

    /// <summary>
    /// Empties only the in-memory dictionary; the file keeps its old content until the next save,
    /// which then writes an empty file.
    /// </summary>
    public void flush() {
        autoload();
        if (values.Count > 0) {
            values.Clear();
        }
    }

    public void save() {
        // Before any load nothing is written, so a store that was never touched cannot overwrite
        // the file.
        if (null == values) {
            return;
        }
        string save_data = string.Empty;
        foreach (KeyValuePair<string, string> data in values) {
            save_data += string.Format("{0}:{1}\n", data.Key, data.Value);
        }
        FileModule.save(new FileModule.FilePath(FILE_PATH), save_data);
    }

    private void autoload() {
        if (null == values) {
            load();
        }
    }

    /// <summary>
    /// A missing file leaves an empty dictionary. Each line is split at its first ':' only, and
    /// both sides are trimmed of spaces, so "name : a:b" yields key "name" and value "a:b". Empty
    /// lines and lines without ':' are skipped, and a later duplicate key overwrites the earlier
    /// one.
    /// </summary>
    private void load() {
        values = new Dictionary<string, string>();
        string file_text = FileModule.read(new FileModule.FilePath(FILE_PATH));
        if (file_text == null) {
            return;
        }
        file_text = file_text.Replace("\r\n", "\n");
        using (StringReader r = new StringReader(file_text)) {
            while (r.Peek() > -1) {
                string line = r.ReadLine();
                if (line == string.Empty) {
                    continue;
                }
                string[] param_set = line.Split(new char[] { ':' }, 2);
                if (param_set.Length >= 2) {
                    string key = param_set[0].Trim(new char[] { ' ' });
                    string value = param_set[1].Trim(new char[] { ' ' });
                    values[key] = value;
                }
            }
            r.Close();
        }
    }
}
