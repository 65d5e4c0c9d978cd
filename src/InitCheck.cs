using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
#if (UNITY_ANDROID || UNITY_IPHONE)
#endif




public class InitCheck : MonoBehaviour
{

	private const string _autoPlayFileName = "autoplay.vrx";
    private const string _oculusMobileAppId = "YOUR_OCULUS_MOBILE_APP_ID"; // cant be set here, needs to be injected into AndroidManifest with name: com.oculus.ovrplatformsample.VrPlatformActivity
    private const string _oculusWindowsAppId = "YOUR_OCULUS_WINDOWS_APP_ID";
	[SerializeField] string Host;
	// Use this for initialization
	void Start () {
		
	}

    private static string ExtractSubjectName(X509Certificate parentCertificate)
    {
        string ret = String.Empty;
        try
        {
            // The subject name is a comma separated list of key=value pairs, e.g.:
            // CN=..., OU=..., O=..., L=..., S=..., C=...
            string[] nameParts = parentCertificate.Subject.Split(new char[] { ',' });
            foreach (string namePart in nameParts)
            {
                string[] nameValue = namePart.Split(new char[] { '=' });
                if (nameValue[0].Trim() == "CN")
                {
                    ret = nameValue[1];
                }
            }
        }
        catch (Exception)
        {
            
        }
        return ret;
    }

    private static string GenerateMD5(string filename)
    {
        using (MD5 md5 = MD5.Create())
        {
            using (FileStream stream = File.OpenRead(filename))
            {
                byte[] hash = md5.ComputeHash(stream);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    private static bool HasMd5(string filename, string hash)
    {
        string myhash = GenerateMD5(filename);
        StringComparer comp = StringComparer.OrdinalIgnoreCase;
        if (comp.Compare(myhash, hash) == 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private string GetParentProcessPath()
    {
        string parentFullPath = string.Empty;
        try
        {
            parentFullPath = ProcessHelpers.ParentProcess.FullPath;
        } catch
        {
            parentFullPath = string.Empty;
        }
        return parentFullPath;
    }


    private bool IsValidStarted()
    {
        if (Host == "Create")
        {
            string parentFullPath = GetParentProcessPath();

            if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.photostoryvr)
            {
                // if parent is not a file -> invalid (return false)
                if (String.IsNullOrEmpty(parentFullPath))
                {
                    return false;
                } else
                {
                    X509Certificate parentCertificate = null;
                    try
                    {
                        parentCertificate = X509Certificate.CreateFromSignedFile(parentFullPath);
                        if (parentCertificate == null)
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, this);

                        // if parent is not signed -> invalid (return false)
                        // run in a valid case without starter
                        string installteFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(parentFullPath), "install.cfg");
                        if (System.IO.File.Exists(installteFileName))
                        {
                            string mxrestartFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(parentFullPath), "MxRestart.exe");
                            if (System.IO.File.Exists(mxrestartFilename))
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                    
                    // if parent is not my signature -> invalid (return false)
                    string parentCertificateSubject = ExtractSubjectName(parentCertificate);
                    bool compare = parentCertificateSubject == "BELRINOR Software GmbH";

                    return compare;
                }
            }
            else if (BuildProductInfo.ProductType == BuildProductInfo.eProductType.vrstudio)
            {
                bool isValid = false;
                X509Certificate parentCertificate = null;

                try
                {
                    parentCertificate = X509Certificate.CreateFromSignedFile(parentFullPath);
                    if(parentCertificate != null)
                    {
                        string parentCertificateSubject = ExtractSubjectName(parentCertificate);
                        isValid = parentCertificateSubject == "BELRINOR Software GmbH";
                    }
                } catch(Exception)
                {
                    isValid = false;
                    
                }

                // try start starter manually, if this process runs in some faked context !!!
                if (!isValid)
                {
                    TryToStartStarter();
                }

                return isValid;
            }

        }
        
        return true;
    }
    private void TryToStartStarter()
    {
        string starterFilename = Application.dataPath + "/../starter.exe";
        if (System.IO.File.Exists(starterFilename))
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = starterFilename,
                WorkingDirectory = Path.GetDirectoryName(starterFilename),
                UseShellExecute = true,
                Verb = "runas"
            });
        }
    }


    private bool IsAutoPlay()
	{
		bool retval = false;

        // check if autoplay file exists or it is a web path independent of url, example:
        // autoplay=http://video-host.example/path/to/record/file.mp4
        // autoplay=http://video-host.example/path/to/root.vrs

        string autoPlayUrl = System.IO.Path.Combine(Application.streamingAssetsPath, _autoPlayFileName);
		Debug.Log ("IsAutoPlay::StreamingAssetsPath=" + autoPlayUrl);
        if (System.IO.File.Exists(autoPlayUrl) || Experience.IsWebPath(autoPlayUrl))
        {
			retval = true;
			Debug.Log ("Enable Autoplay");
		} else {
			Debug.Log ("Disable Autoplay ");
		}

		SettingsManager.Instance.SetSetting ("Start", "Autoplay", "" + retval);
		return retval;
	}

	private void LoadNextScene()
	{
        Debug.Log ("LoadNextScene::StreamingAssetPath=" + Application.streamingAssetsPath);
	
		if (IsAutoPlay ()) {
            ImportManager.Instance.VRMediaFile = new VRMediaFile ();

            ImportManager.Instance.VRMediaFile.FullPath = Experience.CombinePath_hybrid(Application.streamingAssetsPath, _autoPlayFileName);

            Debug.Log("Autoplaypath=" + ImportManager.Instance.VRMediaFile.FullPath );

            ImportManager.Instance.VRMediaFile.Name =  _autoPlayFileName;
			ImportManager.Instance.VRMediaFile.SetTypeFromExt ("vrx");
			ImportManager.Instance.VRMediaFile.CreationTime = System.DateTime.Now;
			LevelManager.LoadPlayerPlayScene ();
		} else {
			LevelManager.LoadPlayerWelcomeScene ();

		}
	}

	// Update is called once per frame
	void Update () {
        if (IsValidStarted())
        {
            if (AutoUpdater.Instance.IsDone && FindObjectOfType<LevelManager>().isActiveAndEnabled && LocalizationManager.Instance.IsInitialized())
            {
                if (gameObject.name == "InitChecker")
                {
                    LevelManager.LoadWelcomeScene();
                }
                else if (gameObject.name == "PlayerInitChecker")
                {
                    LoadNextScene();
                }
            }
           
        }
        else
        {
            Application.Quit();
        }
	}

    // set the targetFrameRate to 60 otherwise the fps are limited by vertical sync on some devices //
    private void SetTargetFPS()
    {
        Application.targetFrameRate = 60;
    }

    private void Awake()
    {
        SetTargetFPS();
    }
}
