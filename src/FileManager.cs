/*
 * Locates, lists, saves and loads game files. QuickSave, AutoSave and direct calls all go through
 * SaveAs. It raises the shared isSaving flag, serialises the game state to a string and writes it
 * through the Platform. On success it records the source, the stale flag and the LastSavedGame
 * preference. TryLoad picks a loader by FileSource and stores the file name and source on
 * GameManager, where the next SaveAs reads them. The directory helpers create their folders under
 * Application.persistentDataPath on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class FileManager {

    /// <summary>
    /// True only while SaveAs runs. Each change to it is followed by
    /// Menu.Instance.AssessMenuPauseState so the menu sees the new state, and every exit path of
    /// SaveAs clears it.
    /// </summary>
    public static bool isSaving = false;

    /// <summary>
    /// Copies the platform's file list, then returns a new sorted list for the two sort methods;
    /// any other method returns the entries in the order the platform gave them.
    /// </summary>
    public static List<FileMetadata> FileNames(FileSortMethod sortMethod) {
        List<FileMetadata> fileNames = new List<FileMetadata>();

        // PLATFORM CALLS
        foreach (FileMetadata fileInfo in Platform.Instance.PlatformFiles()) {
            fileNames.Add(fileInfo);
        }

        if(sortMethod == FileSortMethod.AlphabeticalAscending) {
            return fileNames.OrderBy(x => x.name).ToList();

        } else if(sortMethod == FileSortMethod.ModifiedDescending){
            return fileNames.OrderByDescending(x => x.dateLastWritten).ToList();

        } else {
            return fileNames;
        }
    }

    public static bool useJsonSaving = true;
    public static bool useBinarySaving = false;
    public static string TempFileName = "_temp";
    public static string SaveFileExtension = ".sav";
    public static string BiomeExtensionInternal = ".json";
    public static string BiomeExtension = ".bio";

    public static string BackupDirectory() {
        string path = Path.Combine(Application.persistentDataPath, "Backup Saved Games");

        DirectoryInfo dir = new DirectoryInfo(path);
        if(dir.Exists == false) {
            Debug.Log("Creating save game directory: " + path);
            Directory.CreateDirectory(path);
        }
        return path;
    }

    public static string SaveGamesDirectory() {
        string path = Path.Combine(Application.persistentDataPath, "Saved Games");

        DirectoryInfo dir = new DirectoryInfo(path);
        if(dir.Exists == false) {
            Debug.Log("Creating save game directory: " + path);
            Directory.CreateDirectory(path);
        }
        return path;
    }

    
    /// <summary>
    /// Moves every .xml file from DefaultCompany/Tower, three directory levels above the saved
    /// games folder, into the saved games folder. Nothing happens if that folder is absent.
    /// File.Move throws if the destination already has a file of the same name, which ends the
    /// loop.
    /// </summary>
    public static void MigrateOldFiles() {
        string loadDirectory = SaveGamesDirectory();

        DirectoryInfo loadDirInfo = new DirectoryInfo(loadDirectory);

        if (loadDirInfo == null) {
            Debug.LogWarning("No directory info at current path " + loadDirectory);
            return;
        }

        DirectoryInfo oldFilesDirInfo = new DirectoryInfo(Path.Combine(Path.Combine(loadDirInfo.Parent.Parent.Parent.FullName, "DefaultCompany"), "Tower"));

        if(oldFilesDirInfo.Exists == false) { 
            return;
        }

        FileInfo[] oldFileInfos = oldFilesDirInfo.GetFiles("*.xml");

        Debug.Log("Legacy files to move: " + oldFileInfos.Length);

        foreach(FileInfo fileInfo in oldFileInfos) {
            Debug.Log(" moving legacy file: " + fileInfo.Name);
            File.Move(fileInfo.FullName, Path.Combine(loadDirectory, fileInfo.Name));
        }
    }

    /// <summary>
    /// The path is always in the saved games folder; only the extension depends on the source. For
    /// example, "farm" from LegacyTowerFolder gives Saved Games/farm.xml, and from any other source
    /// Saved Games/farm.sav.
    /// </summary>
    public static String FullPathForSaveFile(string saveFileName, FileSource fileSource) {
        string extension = (fileSource == FileSource.LegacyTowerFolder) ? ".xml" : SaveFileExtension;

		return Path.Combine(SaveGamesDirectory(), saveFileName + extension);
	}

    public static void QuickSave() {

        if (GameManager.Instance.currentFileName == null) {
            Debug.LogError("Should pop up save menu");
            return;
        }

        SaveAs(GameManager.Instance.currentFileName, false);  
    }

    public static void AutoSave() {
        Debug.Log("AUTOSAVING");
        SaveAs(Data.AutosaveName, true);
    }

    ///<returns> true on SUCCESS </returns>
    public static bool SaveAs(string fileName, bool useAutosaveProcess) {

        isSaving = true;
        Menu.Instance.AssessMenuPauseState();
        
        Debug.Log("Saving as: " + fileName);

        Menu.ShowPlayerMessage("Saving as " + fileName);

        // Don't update our current file name if we are doing an autosave
        if (useAutosaveProcess == false) {
            // The name is set before anything is written, so it stays set even if the save below
            // fails.
            GameManager.Instance.currentFileName = fileName;
        }

        FileSource oldSource = GameManager.Instance.currentFileSource;
        FileSource currentSource = Platform.Instance.GetFileSource();

        // Migration is needed when the file was last loaded or saved from a different source than
        // the platform now reports; an oldSource of None never triggers it.
        bool hadToMigrateFiles = (oldSource != FileSource.None) && (oldSource != currentSource);

        string gameStateAsString = GameSaveFileJson.GameStateAsString(useAutosaveProcess);

        // A null state string aborts the save before anything is written, clearing isSaving and
        // reassessing the pause state just as the normal exit does.
        if(gameStateAsString == null) {
            isSaving = false;
            Menu.Instance.AssessMenuPauseState();
            return false;
        }

        bool success = false;

        try {
            if(currentSource == FileSource.ApplicationPersistentData) {
                Platform.Instance.WriteStringToLocalData((fileName + SaveFileExtension), gameStateAsString);

            } else {
                Platform.Instance.WriteString(fileName + SaveFileExtension, gameStateAsString);
            }

            Debug.Log("Save Complete. current, for Quicksave:" + GameManager.Instance.currentFileName);
            // Recorded for autosaves too, unlike currentFileName.
            PlayerPrefs.SetString("LastSavedGame", fileName);

            // Moves the old-source copy into the backup folder with " (backup)" added and its
            // extension kept; for example, legacy "farm" becomes Backup Saved Games/farm
            // (backup).xml. An exception here is caught below, so the new file is already written
            // but SaveAs returns false.
            if (hadToMigrateFiles) {
                string path = FullPathForSaveFile(fileName, oldSource);
                
                Debug.Log(" Looking to migrate: " + path);

                if (File.Exists(path)) {
                    string extension = Path.GetExtension(path);

                    File.Move(path, Path.Combine(BackupDirectory(), fileName + " (backup)" + extension));
                }
            }

            // Update so that the rest of the game knows where we saved the game
            GameManager.Instance.currentFileSource = currentSource;

            if(useAutosaveProcess == false) {
                GameManager.Instance.isSaveFileStale = false;
            }

            success = true;

            // The autosave timer restarts after any successful save, including manual ones.
            TimeManager.timeSinceAutosave = 0;            
            Menu.ShowTimedMessage(TextDisplay.FormattedString("FormattedSaveMessage", fileName));

        } catch(Exception ex) {
            Debug.Log("Failure " + ex.ToString());
            Menu.ShowTimedMessage(TextDisplay.FormattedString("SaveMessageError", ex.ToString()));
        }

        isSaving = false;
        Menu.Instance.AssessMenuPauseState();

        return success;
    }

    public static LoadResult TryLoad(string fileName, FileSource fileSource) {
        // Cleared first so that an error message from an earlier load does not outlive this
        // attempt.
        GameManager.Instance.loadErrorMessage = null;

		Debug.Log("Try load " + fileName + " from source " + fileSource);

        LoadResult result;

        FileSource sourceForFutureLoad = fileSource;

        if (fileSource == FileSource.LegacyTowerFolder) {
            result = GameSaveFileXml.Load(fileName);

        } else if(fileSource == FileSource.ApplicationPersistentData) {
            result = Platform.Instance.TryLoadFromLocalData(fileName);

        } else if(fileSource == FileSource.PlatformStorage) {
            result = Platform.Instance.TryLoad(fileName);
            // Platform storage files are remembered under the source the platform currently
            // reports. A later SaveAs then finds no source mismatch unless the platform's source
            // changes.
            sourceForFutureLoad = Platform.Instance.GetFileSource();

        } else {
            Debug.LogError("Invalid file source: " + fileSource);
            return LoadResult.Error;
        }

        
        if (GameManager.Instance.currentFileName == null
            // autosave is already loaded into currentFileName
            // if there was no "currentFileName" pre autosave load, we should not set it as such
            // and should allow them to save over the same file name
            && !GameManager.Instance.isRestoredFromAutosave) {

            GameManager.Instance.currentFileName = fileName;
        }

        // Set whatever the load result, including errors, and the same holds for the LastSavedGame
        // preference below.
        GameManager.Instance.currentFileSource = sourceForFutureLoad;

        PlayerPrefs.SetString("LastSavedGame", GameManager.Instance.currentFileName);
        

        return result;
    }

	/// <summary>
	/// Logs the exception and, if present, only its direct inner exception; deeper nested
	/// exceptions are not logged.
	/// </summary>
	public static void DumpException(Exception ex) {
        Debug.Log("---- ERROR WRITING BINARY ----");

        Debug.Log("Outer Exception Data:");
        WriteExceptionInfo(ex);

        Exception inner = ex.InnerException;
        if (inner != null) {
            Debug.Log("Inner Exception Data:");
            WriteExceptionInfo(inner);
        }

        Debug.Log("---- END XML ERROR OUTPUT ----");
    }

    public static void WriteExceptionInfo(Exception ex) {
        Debug.Log("Message: " + ex.Message);
        Debug.Log("Exception Type: " + ex.GetType().FullName);
        Debug.Log("Source: " + ex.Source);
        Debug.Log("StrackTrace: " + ex.StackTrace);
        Debug.Log("TargetSite: " + ex.TargetSite);                            
    }
}
