/*
 * Checks a remote service for a newer build of the running executable, downloads the offered
 * installer into the persistent data folder, and starts it elevated before quitting. A check runs
 * only if none was recorded within the last ten days. Update drives every step from the frame
 * loop: it runs Init once, starts the CheckForUpdate coroutine once a request URL can be built,
 * and calls Install when the coroutine flags a finished download. The flags _initialized,
 * _skipCheck, _checkedForUpdate and _startInstallation pass state between these steps and together
 * decide IsDone.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class AutoUpdater : Singleton<AutoUpdater>
{
	private bool _skipCheck = false;
	private bool _initialized = false;
	private bool _startInstallation = false;
	/// <summary>
	/// Holds the started check coroutine; once it is non-null, Update never starts a second one.
	/// </summary>
	private Coroutine _checkForUpdate = null;
	/// <summary>
	/// Set when the coroutine reaches its end, whether or not an update was found or downloaded.
	/// </summary>
	private bool _checkedForUpdate = false; 

	[SerializeField]
	private string _ShortName = string.Empty;
	[SerializeField]
	private string _UpdateUrl = "https://updates.example/service/autoupdate/api";
	private string _url = string.Empty;
	private string _updateFilePath = string.Empty;

	/// <summary>
	/// True once Init has chosen to skip the check, or once the check has finished with no install
	/// pending; it stays false while _startInstallation is set.
	/// </summary>
	public bool IsDone
	{
		get
		{
			if (_skipCheck && _initialized)
			{
				return true;
			}

			if (_checkedForUpdate && !_startInstallation)
			{
				return true;
			}

			return false;
		}
	}

	private void Init()
	{
		_updateFilePath = Application.persistentDataPath + "/update.exe";

		DateTime lastCheck = new DateTime(0);
		// Reads back the short date stored below; an absent or unparsable value leaves _skipCheck
		// false, so a check runs. For example, a date three days old gives TotalDays of about 3,
		// below 10, so the check is skipped.
		if (DateTime.TryParse(Singleton<SettingsManager>.Instance.GetSetting("update", "lastcheck"), out lastCheck))
		{
			TimeSpan timeSinceLastCheck = DateTime.Now - lastCheck;
			if (timeSinceLastCheck.TotalDays < 10)
			{
				_skipCheck = true;
				UnityEngine.Debug.Log("Skip Update-Check, last check only " + timeSinceLastCheck.TotalDays + " days before today");
			}
		}

		if (!_skipCheck)
		{
			// The date is stamped before the check runs, so a check that finds nothing or fails
			// still postpones the next one by ten days.
			Singleton<SettingsManager>.Instance.SetSetting("update", "lastcheck", DateTime.Now.ToShortDateString());
		}

		_initialized = true;
	}

	private void Install()
	{
		if (File.Exists(_updateFilePath))
		{
			// Reports the version of the downloaded installer, not of the running program.
			FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(_updateFilePath);
			Singleton<UATracker>.Instance.Track_AutoUpdate_Install(fileInfo.FileVersion);

			Singleton<SettingsManager>.Instance.SetSetting("update", "lastupdate", DateTime.Now.ToShortDateString());

			ProcessStartInfo processInfo = new ProcessStartInfo();
			processInfo.FileName = _updateFilePath;
			processInfo.WorkingDirectory = Path.GetDirectoryName(_updateFilePath);
			processInfo.UseShellExecute = true;
			// With UseShellExecute, the runas verb asks Windows to start the installer elevated;
			// the application quits right after the start call without waiting for the process.
			processInfo.Verb = "runas";

			Process.Start(processInfo);
			Application.Quit();
		}
	}

	/// <summary>
	/// Falls back to BuildProductInfo.PatchId when no short name is serialized; if both are empty
	/// it returns false and leaves _url unchanged, so Update tries again on every frame.
	/// </summary>
	private bool BuildURL(string ShortName)
	{
		if (String.IsNullOrEmpty(ShortName))
		{
			ShortName = BuildProductInfo.PatchId;
		}

		if (!string.IsNullOrEmpty(ShortName))
		{
			string filepath = Process.GetCurrentProcess().MainModule.FileName;
			FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(filepath);
			string version = fileInfo.FileVersion; 

			// The query carries the program name and the running executable's file version, and
			// the language is fixed to en_II.
			_url = _UpdateUrl + "?program=" + ShortName + "&program_version=" + version + "&program_language=en_II";
			UnityEngine.Debug.Log("Update-URL:" + _url);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Accepts only absolute URIs with the https scheme; relative or malformed strings fail
	/// TryCreate and are rejected.
	/// </summary>
	private bool IsTrustedUpdateUrl(string url)
	{
		Uri target;
		return Uri.TryCreate(url, UriKind.Absolute, out target) && target.Scheme == Uri.UriSchemeHttps;
	}

	private IEnumerator CheckForUpdate(string url, string localPath)
	{
		UnityEngine.Debug.Log("CheckForUpdate - URL: " + url + " - localPath: " + localPath);

		string updateUrl = string.Empty;
		WWW checkForUpdateRequest = new WWW(url);
		yield return checkForUpdateRequest;

		if (string.IsNullOrEmpty(checkForUpdateRequest.error))
		{
			string resp = checkForUpdateRequest.text;
			UnityEngine.Debug.Log("CheckForUpdate - Response: " + resp);

			// Takes the text between url=" and the next double quote in the response; the +5 skips
			// the five characters of url=".
			int urlStart = resp.IndexOf("url=\"");
			if (urlStart > 0)
			{
				urlStart += 5;
				int urlEnd = resp.IndexOf("\"", urlStart);
				if (urlEnd > 0 && urlEnd > urlStart)
				{
					updateUrl = resp.Substring(urlStart, urlEnd - urlStart);
					if (!IsTrustedUpdateUrl(updateUrl))
					{
						UnityEngine.Debug.Log("CheckForUpdate - Download URL rejected: " + updateUrl);
						updateUrl = string.Empty;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty(updateUrl))
		{
			// The localized wait state covers only the download and is cleared below whether the
			// download succeeds or fails.
			Singleton<InputManager>.Instance.ActivateWaitState(true, Singleton<LocalizationManager>.Instance.GetString("CUR_STAT_UPDATE"), false);

			UnityEngine.Debug.Log("CheckForUpdate - Download URL: " + updateUrl);

			WWW downloadUpdate = new WWW(updateUrl);
			yield return downloadUpdate;

			if (string.IsNullOrEmpty(downloadUpdate.error))
			{
				// When the target path names no file, the last segment of the download URL is
				// appended as the file name.
				if (Path.GetFileNameWithoutExtension(localPath).Length == 0)
				{
					localPath += Path.GetFileName(downloadUpdate.url);
				}

				if (Path.GetFileNameWithoutExtension(localPath).Length > 0)
				{
					if (File.Exists(localPath))
					{
						// An installer left at the same path is deleted first, then replaced with
						// the downloaded bytes.
						File.Delete(localPath);
					}

					File.WriteAllBytes(localPath, downloadUpdate.bytes);
					// Install is started by the next Update call, not from inside the coroutine.
					_startInstallation = true;
				}
			}
			else
			{
				UnityEngine.Debug.Log("CheckForUpdate - Download Error: " + downloadUpdate.error);
			}

			Singleton<InputManager>.Instance.ActivateWaitState(false, string.Empty, false);
		}

		_checkedForUpdate = true;
	}

	private void Update()
	{
		if (!_initialized)
		{
			Init();
		}

		// Once _checkForUpdate is set, the condition fails before BuildURL is reached, so the URL
		// is built only until the first check starts.
		if (!_skipCheck && _checkForUpdate == null && _initialized && BuildURL(_ShortName))
		{
			_checkForUpdate = StartCoroutine(CheckForUpdate(_url, _updateFilePath));
		}

		if (_startInstallation)
		{
			// Cleared before Install runs, so each finished download leads to a single install
			// attempt.
			_startInstallation = false;
			Install();
		}
			
	}
}
