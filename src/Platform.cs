using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The platform the game runs on: its start-up, the user's language, where saves and other files
/// are kept, and the player's stats. Saves are local files in the save folder under
/// Application.persistentDataPath; a store platform keeps them in its own storage instead. The
/// platform hands on the LocalizationManager that start-up made.
/// </summary>
public abstract class Platform : MonoBehaviour
{
	public static Platform Instance;
	public static bool isOfflineMode;

	public LocalizationManager localizationManager { get; private set; }

	public bool IsReady { get; protected set; }

	private Dictionary<StatType, int> stats = new Dictionary<StatType, int>();

	void Awake()
	{
		Instance = this;
		localizationManager = LocalizationManager.Instance;
	}

	/// <summary>
	/// False when the platform could not start; IsReady turns true once it has.
	/// </summary>
	public abstract bool Init();

	public virtual UserLanguage GetUserLanguage()
	{
		return UserLanguage.DefaultEnglish;
	}

	public virtual FileSource GetFileSource()
	{
		return FileSource.ApplicationPersistentData;
	}

	#region Files

	public virtual void WriteString(string fileName, string contents)
	{
		WriteStringToLocalData(fileName, contents);
	}

	public virtual LoadResult TryLoad(string fileName)
	{
		return TryLoadFromLocalData(fileName);
	}

	/// <summary>
	/// The saves the player can load: JSON saves, and XML saves from before, moved here by
	/// FileManager.MigrateOldFiles.
	/// </summary>
	public virtual List<FileMetadata> PlatformFiles()
	{
		List<FileMetadata> files = new List<FileMetadata>();
		DirectoryInfo directory = new DirectoryInfo(FileManager.SaveGamesDirectory());
		foreach (FileInfo fileInfo in directory.GetFiles("*" + FileManager.SaveFileExtension))
		{
			files.Add(new FileMetadata(fileInfo, FileSource.ApplicationPersistentData));
		}
		foreach (FileInfo fileInfo in directory.GetFiles("*.xml"))
		{
			files.Add(new FileMetadata(fileInfo, FileSource.LegacyTowerFolder));
		}
		return files;
	}

	public void WriteStringToLocalData(string fileName, string contents)
	{
		File.WriteAllText(Path.Combine(FileManager.SaveGamesDirectory(), fileName), contents);
	}

	/// <summary>
	/// Loads the JSON save of that name into the game. A failure keeps its text in the game
	/// manager's loadErrorMessage.
	/// </summary>
	public LoadResult TryLoadFromLocalData(string fileName)
	{
		string path = FileManager.FullPathForSaveFile(fileName, FileSource.ApplicationPersistentData);
		if (!File.Exists(path))
		{
			Debug.Log("No save file found: " + path);
			return LoadResult.NoSaveFileFound;
		}
		try
		{
			return GameSaveFileJson.TryProcessFileContents(File.ReadAllText(path));
		}
		catch (Exception e)
		{
			Debug.LogError("UNABLE TO LOAD " + path + ": " + e);
			GameManager.Instance.loadErrorMessage = e.ToString();
			return LoadResult.Error;
		}
	}

	#endregion

	#region Stats

	public virtual void SetStat(StatType stat, int value)
	{
		stats[stat] = value;
	}

	public virtual void AddStat(StatType stat, int amount)
	{
		int value;
		stats.TryGetValue(stat, out value);
		stats[stat] = value + amount;
	}

	public virtual void ResetStats(bool achievementsToo)
	{
		stats.Clear();
	}

	#endregion

	/// <summary>
	/// The engine stand-in draws nothing, so there is no picture to write; the folder and name a
	/// screenshot would get are logged.
	/// </summary>
	public static void TakeScreenshot()
	{
		string directory = Path.Combine(Application.persistentDataPath, "Screenshots");
		Directory.CreateDirectory(directory);
		string path = Path.Combine(directory, "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".png");
		Debug.Log("Screenshot: " + path);
	}
}
