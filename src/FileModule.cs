/*
 * Wraps System.IO for text files under Application.persistentDataPath. FilePath turns a relative
 * path into a full one, and the static methods write, read, delete, test for and list files at
 * such paths. AutoLoadModule uses save and read for its key/value files.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class FileModule {

    public enum BackupScope {
        NoAction                = 0,
        DisableBackupFile       = 1,
        DisableBackupDirectory  = 2,
        EnableBackupFile        = 3,
        EnableBackupDirectory   = 4
    }

    public class FilePath {
        public string path = string.Empty;

        public FilePath(string path) {
            this.path = path;
        }
        public string getFullPath() {
            // With or without a leading "/", exactly one separator ends up between the base folder
            // and the path: "Data/Config" and "/Data/Config" give the same full path.
            if (path.IndexOf("/") != 0) {
                return Application.persistentDataPath + "/" + path;
            } else {
                return Application.persistentDataPath + path;
            }
        }
        public override string ToString() {
            return path;
        }
    }

    // return 成否
    public static bool save(FilePath path, string value) {
        return save(path, value, BackupScope.NoAction);
    }
    /// <summary>
    /// Creates any missing directories, deletes the old file, then writes value as a new file. The
    /// result is true whenever no exception escapes, since nothing here catches one.
    /// </summary>
    public static bool save(FilePath path, string value, BackupScope backupScope) {
        FileInfo fi = new FileInfo(path.getFullPath());

        // 無ければディレクトリを作る
        fi.Directory.Create();

        // 削除
        fi.Delete();
        // 新規作成
        using (FileStream fw = fi.OpenWrite()) {
            using (StreamWriter sw = new StreamWriter(fw)) {
                sw.Write(value);
                sw.Close();
            }
        }
        fi = null;

        return true;
    }

    /// <summary>
    /// A file that does not exist counts as success; false comes only from a thrown exception.
    /// </summary>
    public static bool delete(FilePath path) {
        try {
            FileInfo info = new FileInfo(path.getFullPath());
            if (info.Exists) {
                info.Delete();
            }
        } catch {
            return false;
        }
        return true;
    }

    public static bool exist(FilePath path) {
        FileInfo info = new FileInfo(path.getFullPath());
        return info.Exists;
    }

    /// <summary>
    /// Returns null for a missing file, which AutoLoadModule.load treats as an empty store;
    /// exceptions while reading are rethrown to the caller.
    /// </summary>
    public static string read(FilePath path) {
        FileInfo fi = new FileInfo(path.getFullPath());
        string value = null;

        try {
            if (fi.Exists == false) {
                return null;
            }
            using (StreamReader sr = fi.OpenText()) {
                value = sr.ReadToEnd();
                sr.Close();
            }
        } catch (System.Exception e) {
            throw e;
        }

        return value;
    }

    /// <summary>
    /// Yields only file names, without their directory, for files directly inside the directory,
    /// and nothing if it does not exist. Being an iterator, it runs the existence check on first
    /// enumeration, not on the call.
    /// </summary>
    public static IEnumerable<string> getDirFiles(FilePath dir_path) {
        string dirName = dir_path.getFullPath() + "/";
        DirectoryInfo di = new DirectoryInfo(dirName);
        if (di.Exists == false) {
            yield break;
        }
        foreach (FileInfo fi in di.GetFiles()) {
            yield return fi.Name;
        }
    }
}
