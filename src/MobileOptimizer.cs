using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using UnityEngine;
using File = System.IO.File;
using Path = System.IO.Path;

/// <summary>
/// Makes a copy of a tour file beside the original, with "_mobile" appended to the name.
/// </summary>
public class MobileOptimizer : MonoBehaviour
{
    
    private string _resultVRXPath = string.Empty;
    private string _origVRXPath = string.Empty;

    public void CreateMobileVRX(VRMediaFile vrxFile)
    {
        if(vrxFile != null)
        {
            _resultVRXPath = Path.Combine(vrxFile.Directory, vrxFile.Filename + "_mobile" + vrxFile.Fileextension);
            // File.Copy with overwrite replaces the target if it already exists.
            File.Copy(vrxFile.FullPath, _resultVRXPath, true);
        }
        
       
    }

    // Update is called once per frame
    void Update () {
		
	}
}
